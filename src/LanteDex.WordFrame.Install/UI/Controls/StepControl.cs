/*
 * Base control for one installer step. Initialize records the owning form and the direction of
 * navigation, runs the layout method and sets isInitialized. By default a step accepts any input,
 * saves nothing and shows errors in a warning message box.
 */
using LanteDex.WordFrame.Install.UI.Steps;
using System.Windows.Forms;

namespace LanteDex.WordFrame.Install.UI.Controls
{
    internal class StepControl : UserControl
    {
        /// <summary>
        /// Set only at the end of Initialize, and stays true on later calls.
        /// </summary>
        protected bool isInitialized = false;

        public InstallWorkflowAction WorkflowAction { get; set; }
        public InstallerForm Form { get; set; }

        public virtual void Initialize(InstallerForm form, InstallWorkflowAction workflowAction)
        {
            this.Form = form;
            this.WorkflowAction = workflowAction;
            InitializeComponent();
            isInitialized = true;
        }

        public virtual void SaveInstallData(InstallWorkflowAction workflowAction)
        {
        }

        public virtual bool ValidateInstallData(InstallWorkflowAction workflowAction)
        {
            return true;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Name = "StepControl";
            this.Size = new System.Drawing.Size(658, 322);
            this.ResumeLayout(false);
        }

        public virtual void ShowValidationError(string errorMessage)
        {
            MessageBox.Show(this, errorMessage, "Validation failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
