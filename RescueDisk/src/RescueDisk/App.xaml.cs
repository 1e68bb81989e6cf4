using System.Windows;
using MahApps.Metro;

namespace RescueDisk
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // the starting skin that MainWindow assumes: accent Blue, theme Dark
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Blue"), ThemeManager.GetAppTheme("BaseDark"));
            base.OnStartup(e);
        }
    }
}
