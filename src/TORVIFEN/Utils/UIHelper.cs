/*
 * Returns the desktop main window, or null without a current Application or a classic desktop
 * lifetime.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace TORVIFEN.Utils
{
    public static class UIHelper
    {
        public static Window GetMainWindow()
        {
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                return desktop.MainWindow;
            }
            return null;
        }
    }
}
