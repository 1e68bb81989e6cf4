namespace ThermalConsole
{
    /// <summary>
    /// The views that MainWindow shows in its detail frame.
    /// </summary>
    public enum AppFeatures
    {
        Unknown,
        CreateDrive,
        ProgressBarRobot
    }
}
