using System;
using System.Windows;

namespace Spinner
{
    /// <summary>
    /// The names that build the window's folder, file and registry paths, and the window message
    /// hook.
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Sent to all top-level windows when a system setting, such as the app theme, changes.
        /// </summary>
        private const int WmSettingChange = 0x001A;

        /// <summary>
        /// The folder beside the executable that holds the bundled resources.
        /// </summary>
        private string GetResourceSubDirectory()
        {
            return "Resources";
        }

        /// <summary>
        /// The bundled setup folder under the resources folder; it has no trailing separator.
        /// </summary>
        private string GetAssetRelativePath()
        {
            return "MonitorSetup";
        }

        private string GetMonitorSubDirectory()
        {
            return "Monitor";
        }

        private string GetManualConfigFolderName()
        {
            return "Manual";
        }

        private string GetConfigDirectory()
        {
            return "Config";
        }

        /// <summary>
        /// The file name of the guide pages and of the storage config.
        /// </summary>
        private string GetManualConfigFileName()
        {
            return "index.html";
        }

        private string GetDefaultGuideFolderName()
        {
            return "default";
        }

        private string GetGlobalGuideFolderName()
        {
            return "global";
        }

        private string GetBuild5Flag()
        {
            return "_build5_";
        }

        private string GetManual1Flag()
        {
            return "_manual1";
        }

        private string GetManual2Flag()
        {
            return "_manual2_";
        }

        /// <summary>
        /// The key under HKEY_CURRENT_USER that holds the user's geo ID.
        /// </summary>
        private string GetGeoRegistryPath()
        {
            return @"Control Panel\International\Geo";
        }

        private string GetGeoIdValueName()
        {
            return "Nation";
        }

        /// <summary>
        /// The personalisation key under HKEY_CURRENT_USER.
        /// </summary>
        private static string GetPersonalizeRegistryPath()
        {
            return @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        }

        /// <summary>
        /// The value that is 1 when apps use the light theme and 0 when they use the dark one.
        /// </summary>
        private static string GetAppThemeSettingKey()
        {
            return "AppsUseLightTheme";
        }

        /// <summary>
        /// Applies the title bar theme again when Windows reports a changed setting; every message
        /// passes on unhandled.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmSettingChange)
            {
                SetDarkMode(hwnd, !UseLightMode());
            }

            return IntPtr.Zero;
        }
    }
}
