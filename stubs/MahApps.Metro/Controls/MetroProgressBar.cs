// Stand-in for MahApps.Metro's MetroProgressBar: a ProgressBar in the accent colour,
// running while work goes on.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
        public MetroProgressBar()
        {
            IsIndeterminate = true;
            SetResourceReference(ForegroundProperty, ThemeManager.ACCENT_BRUSH);
        }
    }
}
