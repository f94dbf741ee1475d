namespace LanteDex.WordFrame.Install
{
    /// <summary>
    /// The direction the wizard moves in when a step is left or entered.
    /// </summary>
    public enum InstallWorkflowAction
    {
        MoveForward,
        MoveBackward
    }
}
