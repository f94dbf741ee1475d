namespace LanteDex.WordFrame.Install.UI.Controls
{
    /// <summary>
    /// The kind of an installer button: its value indexes InstallerButton's texts and the button images.
    /// None has no button.
    /// </summary>
    public enum InstallerButtonType
    {
        None = -1,
        Cancel = 0,
        Finish = 1,
        Next = 2,
        Back = 3,
        Browse = 4,
        Exit = 5
    }
}
