namespace EvraDex.Common
{
    /// <summary>
    /// State of the main window kept by App.AppCommands.
    /// </summary>
    public class WindowStatus
    {
    }
}
