#region Using Directives

using System;
using System.ComponentModel;
using System.Windows.Forms;
using LanteDex.WordFrame.Install.UI.Controls;

#endregion

namespace LanteDex.WordFrame.Install.UI
{
    /// <summary>
    /// Provides a GUI based wizard to install the WordFrame Integra platform.
    /// </summary>
    internal partial class InstallerForm
    {
        #region Private Fields

        /// <summary>
        /// When true, every close attempt is cancelled in InstallerFormClosing, whatever the value
        /// of completed.
        /// </summary>
        private bool disableActions;
        private InstallerButton btnCancel;
        private InstallerButton btnBack;
        private InstallerButton btnNext;
        private InstallerButton btnFinish;
        private InstallerButton btnExit;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the underlying installer.
        /// </summary>
        public Installer Installer { get; set; }

        #endregion

        #region Public Members

        /// <summary>
        /// Raised when user clicks on the next button.
        /// </summary>
        public event ButtonClickDelegate NextButtonClick;

        /// <summary>
        /// Raised when user clicks on the back button.
        /// </summary>
        public event ButtonClickDelegate BackButtonClick;
    
        /// <summary>
        /// Raised when user clicks on the cancel button.
        /// </summary>
        public event ButtonClickDelegate CancelButtonClick;

        /// <summary>
        /// Raised when user clicks on the finish button.
        /// </summary>
        public event ButtonClickDelegate FinishButtonClick;

        /// <summary>
        /// Raised when user clicks on the exit button.
        /// </summary>
        public event ButtonClickDelegate ExitButtonClick;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs the GUI.
        /// </summary>
        public InstallerForm()
        {
            // InitializeComponent must run first. CreateButtons adds to pnlBottom, which is
            // created there, and reads Width, which is set there through ClientSize.
            InitializeComponent();
            
            // The buttons are placed from the form's outer Width, which is 658 client pixels plus
            // the border.
            CreateButtons();
            Closing += InstallerFormClosing;
        }
        #endregion

        protected override void OnShown(EventArgs e)
        {
            // Installer stays null until the form is first shown. Steps read Form.Installer when
            // saving, so a step cannot be activated before this point.
            Installer = new Installer();

            Installer.Initialize(this);
            // This appends to the designer title. For example, " WordFrame Integra platform
            // installer" becomes " WordFrame Integra platform installer v1.0.9".
            Text += string.Format(" v{0}.{1}.{2}", Installer.INSTALLER_MAJOR_VERSION, Installer.INSTALLER_MINOR_VERSION, Installer.INSTALLER_RELEASE_VERSION);
            
            base.OnShown(e);
        }
        #region UI Helper Functions

        /// <summary>
        /// Sets a new control for the step panel of the form and invokes its initialization method.
        /// Method execution is forwarded to the main thread for execution purposes.
        /// </summary>
        public void SetActiveStepControl(StepControl stepControl, InstallWorkflowAction workflowAction)
        {
            // Steps may be switched from a worker thread. Invoke is synchronous, so the caller
            // resumes only after the new step has been initialized on the UI thread.
            if (this.InvokeRequired)
            {
                Invoke(new SetActiveStepControlDelegate(SetActiveStepControlInternal), stepControl, workflowAction);
                return;
            }

            SetActiveStepControlInternal(stepControl, workflowAction);
        }

        /// <summary>
        /// Sets a new control for the step panel of the form and invokes its initialization method.
        /// </summary>
        public void SetActiveStepControlInternal(StepControl stepControl, InstallWorkflowAction workflowAction)
        {
            // Clear only detaches the previous step from the panel. It is not disposed here.
            pnlStepControls.Controls.Clear();
            // The step is parented before Initialize runs, because its Initialize calls back into
            // this form to show and enable buttons.
            pnlStepControls.Controls.Add(stepControl);
            stepControl.Initialize(this, workflowAction);
        }

        /// <summary>
        /// Defines a delegate for SetActiveStepControl method.
        /// </summary>
        /// <param name="stepControl">Control to set.</param>
        /// <param name="workflowAction">Workflow action that resulted with returning this control.</param>
        public delegate void SetActiveStepControlDelegate(StepControl stepControl, InstallWorkflowAction workflowAction);

        /// <summary>
        /// Initializes the buttons of the form.
        /// </summary>
        private void CreateButtons()
        {
            btnCancel = new InstallerButton();
            btnBack = new InstallerButton();
            btnNext = new InstallerButton();
            btnFinish = new InstallerButton();
            btnExit = new InstallerButton();
            
            btnCancel.ImageType = InstallerButtonType.Cancel;
            btnCancel.Location = new System.Drawing.Point(10, 10);
            btnCancel.Size = new System.Drawing.Size(100, 30);
            btnCancel.TabIndex = 1;
            btnCancel.Click += CancelButtonClicked;

            btnNext.ImageType = InstallerButtonType.Next;
            // Next, Finish and Exit share this location and TabIndex 0. At most one of them should
            // be passed to ShowButtons at a time, or they overlap.
            btnNext.Location = new System.Drawing.Point(Width - 120, 10);
            btnNext.Size = new System.Drawing.Size(100, 30);
            btnNext.TabIndex = 0;
            btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnNext.Click += NextButtonClicked;

            btnFinish.ImageType = InstallerButtonType.Finish;
            btnFinish.Location = new System.Drawing.Point(Width - 120, 10);
            btnFinish.Size = new System.Drawing.Size(100, 30);
            btnFinish.TabIndex = 0;
            btnFinish.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnFinish.Click += FinishButtonClicked;

            btnExit.ImageType = InstallerButtonType.Exit;
            btnExit.Location = new System.Drawing.Point(Width - 120, 10);
            btnExit.Size = new System.Drawing.Size(100, 30);
            btnExit.TabIndex = 0;
            btnExit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnExit.Click += ExitButtonClicked;
            
            btnBack.ImageType = InstallerButtonType.Back;
            // This is 110 pixels left of Next. With a width of 100 it leaves a 10 pixel gap, and
            // the Right anchor keeps that spacing if the form resizes.
            btnBack.Location = new System.Drawing.Point(Width - 230, 10);
            btnBack.Size = new System.Drawing.Size(100, 30);
            btnBack.TabIndex = 2;
            btnBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnBack.Click += BackButtonClicked;

            pnlBottom.Controls.AddRange(new Control[] { btnCancel, btnNext, btnFinish, btnBack, btnExit });
        }

        /// <summary>
        /// Calls NextButtonClick delegate if one is provided.
        /// </summary>
        private void NextButtonClicked(object sender, EventArgs e)
        {
            // The event is null when nothing has subscribed. A click then does nothing.
            if (NextButtonClick != null)
            {
                NextButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Calls BackButtonClick delegate if one is provided.
        /// </summary>
        private void BackButtonClicked(object sender, EventArgs e)
        {
            if (BackButtonClick != null)
            {
                BackButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Calls CancelButtonClick delegate if one is provided.
        /// </summary>
        private void CancelButtonClicked(object sender, EventArgs e)
        {
            if (CancelButtonClick != null)
            {
                CancelButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Calls FinishButtonClick delegate if one is provided.
        /// </summary>
        private void FinishButtonClicked(object sender, EventArgs e)
        {
            if (FinishButtonClick != null)
            {
                FinishButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Calls ExitButtonClick delegate if one is provided.
        /// </summary>
        private void ExitButtonClicked(object sender, EventArgs e)
        {
            if (ExitButtonClick != null)
            {
                ExitButtonClick.Invoke();
            }
        }
        
        /// <summary>
        /// Enables buttons of the form.
        /// </summary>
        public void EnableButtons(params InstallerButtonType[] buttons)
        {
            // Every button is disabled first, then only the listed ones are re-enabled. A button
            // left out of the call always ends up disabled, and an empty call disables all five.
            if (this.InvokeRequired)
            {
                // Each Invoke is a separate synchronous round trip to the UI thread.
                Invoke(new SetButtonStateDelegate(SetButtonState), btnNext, false);
                Invoke(new SetButtonStateDelegate(SetButtonState), btnBack, false);
                Invoke(new SetButtonStateDelegate(SetButtonState), btnCancel, false);
                Invoke(new SetButtonStateDelegate(SetButtonState), btnFinish, false);
                Invoke(new SetButtonStateDelegate(SetButtonState), btnExit, false);
            }
            else
            {
                btnNext.Enabled = false;
                btnBack.Enabled = false;
                btnCancel.Enabled = false;
                btnFinish.Enabled = false;
                btnExit.Enabled = false;
            }

            // Listing the same type twice just enables it twice. Types without a case are ignored.
            foreach (var button in buttons)
            {
                switch (button)
                {
                    case InstallerButtonType.Back:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonStateDelegate(SetButtonState), btnBack, true);
                        }
                        else
                        {
                            btnBack.Enabled = true;
                        }
                        break;
                    case InstallerButtonType.Cancel:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonStateDelegate(SetButtonState), btnCancel, true);
                        }
                        else
                        {
                            btnCancel.Enabled = true;
                        }
                        break;

                    case InstallerButtonType.Exit:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonStateDelegate(SetButtonState), btnExit, true);
                        }
                        else
                        {
                            btnExit.Enabled = true;
                        }
                        break;
                    
                    case InstallerButtonType.Finish:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonStateDelegate(SetButtonState), btnFinish, true);
                        }
                        else
                        {
                            btnFinish.Enabled = true;
                        }
                        break;

                    
                    case InstallerButtonType.Next:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonStateDelegate(SetButtonState), btnNext, true);
                        }
                        else
                        {
                            btnNext.Enabled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Makes buttons visible.
        /// </summary>
        public void ShowButtons(params InstallerButtonType[] buttons)
        {
            // Same reset-then-apply rule as EnableButtons. Only the listed buttons remain visible,
            // and an empty call hides all five.
            if (InvokeRequired)
            {
                Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnNext, false);
                Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnBack, false);
                Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnCancel, false);
                Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnFinish, false);
                Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnExit, false);
            }
            else
            {
                btnNext.Visible = false;
                btnBack.Visible = false;
                btnCancel.Visible = false;
                btnFinish.Visible = false;
                btnExit.Visible = false;
            }

            // Visibility and enabled state are independent. A step normally calls both ShowButtons
            // and EnableButtons with the same list.
            foreach (var button in buttons)
            {
                switch (button)
                {
                    case InstallerButtonType.Back:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnBack, true);
                        }
                        else
                        {
                            btnBack.Visible = true;
                        }
                        break;
                    case InstallerButtonType.Cancel:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnCancel, true);
                        }
                        else
                        {
                            btnCancel.Visible = true;
                        }
                        break;

                    case InstallerButtonType.Exit:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnExit, true);
                        }
                        else
                        {
                            btnExit.Visible = true;
                        }
                        break;

                    case InstallerButtonType.Finish:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnFinish, true);
                        }
                        else
                        {
                            btnFinish.Visible = true;
                        }
                        break;

                    case InstallerButtonType.Next:
                        if (this.InvokeRequired)
                        {
                            Invoke(new SetButtonVisibilityDelegate(SetButtonVisibility), btnNext, true);
                        }
                        else
                        {
                            btnNext.Visible = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Defines a delegate for SetButtonState method.
        /// </summary>
        /// <param name="button">Button to change state.</param>
        /// <param name="enabled">Sets state of the button to enabled or disabled.</param>
        private delegate void SetButtonStateDelegate(InstallerButton button, bool enabled);
        
        /// <summary>
        /// Sets button state.
        /// </summary>
        /// <param name="button">Button to set state.</param>
        /// <param name="enabled">Sets state of the button to enabled or disabled.</param>
        private static void SetButtonState(InstallerButton button, bool enabled)
        {
            button.Enabled = enabled;
        }

        /// <summary>
        /// Defines a delegate for SetButtonVisibility method.
        /// </summary>
        /// <param name="button">Button to change visibility.</param>
        /// <param name="visible">Sets visibility of the button to visible or invisible.</param>
        private delegate void SetButtonVisibilityDelegate(InstallerButton button, bool visible);

        /// <summary>
        /// Sets button visibility.
        /// </summary>
        /// <param name="button">Button to set state.</param>
        /// <param name="visible">Sets visibility of the button to visible or invisible.</param>
        private static void SetButtonVisibility(InstallerButton button, bool visible)
        {
            button.Visible = visible;
        }

        /// <summary>
        /// Prevents user from exiting the GUI.
        /// </summary>
        public void LockFormActions()
        {
            // While locked, the closing handler cancels every close, including the Close issued by
            // CompleteInternal.
            disableActions = true;
        }

        /// <summary>
        /// Allows user to exit the GUI.
        /// </summary>
        public void UnlockFormActions()
        {
            disableActions = false;
        }

        /// <summary>
        /// Signals UI its completion.
        /// Method execution is forwarded to the main thread for execution purposes.
        /// </summary>
        public void Complete(string errorMessage)
        {
            // Complete may be called from a worker thread. Invoke blocks that thread until the
            // error box is dismissed and Close has run.
            if (this.InvokeRequired)
            {
                Invoke(new CompleteDelegate(CompleteInternal), errorMessage);
                return;
            }

            CompleteInternal(errorMessage);
        }

        /// <summary>
        /// Signals UI its completion.
        /// </summary>
        private void CompleteInternal(string errorMessage)
        {
            // A null or empty message means success, so no box is shown and the form closes
            // directly.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Tracer.WriteLine("Exiting with error: " + errorMessage);

                // The form is the owner, so the box stays modal over the wizard.
                MessageBox.Show(this, errorMessage, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            // This must be set before Close so the closing handler skips the exit confirmation.
            completed = true;
            Close();
        }
        
        private delegate void CompleteDelegate(string errorMessage);

        #endregion

        #region UI Events

        /// <summary>
        /// Ask user to confirm its intention to exit the setup process.
        /// </summary>
        private void InstallerFormClosing(object sender, CancelEventArgs e)
        {
            // The lock takes precedence over completion, so a locked form cannot be closed even
            // after Complete.
            if (disableActions)
            {
                e.Cancel = true;
            }
            else if (!completed)
            {
                // Any answer other than Yes keeps the wizard open. This covers the title bar close
                // box as well as Cancel or Exit handlers that call Close.
                e.Cancel = MessageBox.Show(this, "Are you sure, you want to exit WordFrame Integra platform setup ?", "Confirmation",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
            }
            else
            {
                e.Cancel = false;
            }

            Tracer.WriteLine("Exiting platform installer.");
        }
        #endregion

        /// <summary>
        /// Defines a delegate for ThrowException method.
        /// </summary>
        /// <param name="e">Exception to throw.</param>
        public delegate void ThrowException(Exception e);

        /// <summary>
        /// Defines a delegate for ButtonClick methods.
        /// </summary>
        public delegate void ButtonClickDelegate();
       

        /// <summary>
        /// This is set only by CompleteInternal. Once true, closing proceeds without asking unless
        /// actions are locked.
        /// </summary>
        public bool completed;
    }
}
