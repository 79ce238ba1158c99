/*
 * Drives the guide window: on load it builds the content updater, then opens an existing localized
 * guide from the per-user data folder, or first copies the bundled setup files there one per idle
 * dispatcher pass while a loading panel animates. Guide choice falls through culture-and-region,
 * parent-culture-and-region, culture, parent culture, default and global paths. The chosen file
 * opens in WebView2 with caching disabled, and only after that navigation completes does a
 * background thread start the content update. Window theming follows the user's light or dark
 * setting.
 */
namespace Spinner
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    using System.Xml;
    using Microsoft.Web.WebView2.Core;
    using Microsoft.Web.WebView2.Wpf;
    using Microsoft.Win32;

    using Path = System.IO.Path;

    public sealed partial class MainWindow : Window
    {
	    private const int DwmwaUseImmersiveDarkMode = 20;

	    /// <summary>
	    /// Created in the Loaded handler before any guide path is built, because the culture-based
	    /// sub-paths ask it for culture names; it is also used from the update thread.
	    /// </summary>
	    private ContentUpdater contentUpdater;

	    [DllImport("dwmapi.dll")]
	    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

	    [DllImport("kernel32.dll")]
	    static extern int GetGeoInfo(int GeoId, int GeoType, StringBuilder lpGeoData, int cchData, int LangId);

	    /// <summary>
	    /// Runs on close; clears the cookies when the browser has been created, and otherwise just
	    /// closes.
	    /// </summary>
	    private void MainWindow_Closing(object sender, CancelEventArgs e) {
		    webView.CoreWebView2?.CookieManager.DeleteAllCookies();
	    }

	    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Subscribed before any browser exists, so the settings below take effect once
			// ShowGuide triggers initialization.
			webView.CoreWebView2InitializationCompleted += Webview2_CoreWebView2InitializationCompleted;

			// Must come before checkForPremadeConfig, whose path helpers call into this updater.
			contentUpdater = new ContentUpdater(GetDataPathFromConfig());

			checkForPremadeConfig();
        }

        private void StartContentUpdate()
        {
	        // Runs on the thread started after navigation, handing over the setup folder and this
	        // window's Dispatcher.
	        contentUpdater.StartUpdate(GetMonitorSetupFolder(), Dispatcher);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e) {

			// Scales the page to the window width, clamped at 1: a 516-pixel-wide window gives
			// (516 - 4) / 1024 = 0.5, while any width of 1028 or more stays at 1.
			double zoomFactor = (this.ActualWidth - 4) / 1024;
			if (zoomFactor > 1)
			{
				zoomFactor = 1;
			}

			//set the zoom factor
			webView.ZoomFactor = zoomFactor;
        }

        private async void ShowGuide(string guidePath)
		{
			// Creates the CoreWebView2 first; without it the DevTools call and Navigate below
			// would find CoreWebView2 null.
			await EnsureBrowser(webView);

			// Disable caching
			await webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Network.setCacheDisabled", "{ \"cacheDisabled\": true  }");
			// Attached on each call and detached by the handler itself, so each navigation starts
			// one content update thread.
			webView.NavigationCompleted += Webview2_NavigationCompleted;
			webView.CoreWebView2.Navigate(guidePath);
		}

		void Webview2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e) {
			webView.NavigationCompleted -= Webview2_NavigationCompleted;
            // The update runs off the UI thread so the displayed guide stays responsive while it
            // works.
            Thread updateThread = new Thread(this.StartContentUpdate);
            updateThread.Start();
        }

		void Webview2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e) {
			// On failure the default browser settings stay in effect and nothing is reported.
			if (e.IsSuccess)
			{
				Console.WriteLine("Success");

				//Disable all right click context menu
				webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

				//Disable opening devtools by f12
				webView.CoreWebView2.Settings.AreDevToolsEnabled = false;

				//disable status bar
				webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
			}
		}

        private async Task EnsureBrowser(WebView2 webview2)
		{
			var option = new CoreWebView2EnvironmentOptions();
			
			await Console.Out.WriteLineAsync(Path.GetTempPath());
			// Places the WebView2 user data folder under the temp directory, the same path echoed
			// to the console above.
			var env = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath(), option);
			await webview2.EnsureCoreWebView2Async(env);
		}

        /// <summary>
        /// Returns the text of the root's RelaunchCommand child, or an empty string when the file
        /// or that element is missing; GetDataPathFromConfig uses the result as the data folder
        /// name.
        /// </summary>
        public string ReadConfigValue(string path)
        {
            if (File.Exists(path))
            {
                var doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(path);
                if (doc.DocumentElement["RelaunchCommand"] != null)
                {
                    return doc.DocumentElement["RelaunchCommand"].InnerText;
                }

                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any one of the four localized guides already present skips the copy; otherwise the setup
        /// files are copied before a guide is picked. Errors are shown in a message box and leave
        /// the window open.
        /// </summary>
        private void checkForPremadeConfig()
        {
	        try
	        {
		        if (File.Exists(Path.Combine(GetDataPath(), GetCultureRegionGuideSubPath())) ||
		            File.Exists(Path.Combine(GetDataPath(), GetParentCultureRegionGuideSubPath())) ||
		            File.Exists(Path.Combine(GetDataPath(), GetCultureGuideSubPath())) ||
		            File.Exists(Path.Combine(GetDataPath(), GetParentCultureGuideSubPath())))
		        {
			        SelectGuide();
		        }
		        else
		        {
			        loadingGrid.Visibility = Visibility.Visible;
			        loadingPanelControl.Start();

			        // Lists every file under the setup folder, subfolders included, and the
			        // enumerator is then carried between dispatcher callbacks.
			        IEnumerator enumerator = Directory.GetFiles(GetMonitorSetupFolder(), "*.*", SearchOption.AllDirectories).GetEnumerator();
			        
			        // Queued at ApplicationIdle so each copy step runs only when the UI is idle,
			        // letting the loading animation keep drawing.
			        Dispatcher.BeginInvoke(new Action<IEnumerator>(DirectoryCopy), System.Windows.Threading.DispatcherPriority.ApplicationIdle, enumerator);
		        }
	        }
	        catch (Exception exception)
	        {
		        MessageBox.Show(exception.ToString());
	        }
        }
        
        /// <summary>
        /// Copies one file per call and requeues itself, spreading the whole copy over many idle
        /// callbacks; when the enumerator runs out it selects the guide.
        /// </summary>
        private void DirectoryCopy(IEnumerator enumerator)
        {
	        if (enumerator.MoveNext())
	        {
		        string sourceFileName = enumerator.Current as string;
		        
		        // Strips the setup folder prefix and the leading separator, since Path.Combine
		        // would treat a rooted remainder as absolute and drop the data path; for example
		        // <setup>\en\index.html becomes en\index.html under the data path.
		        var relativePath = sourceFileName.Replace(GetMonitorSetupFolder(), string.Empty).Trim('\\');
		        var destinationFilePath = Path.Combine(GetDataPath(), relativePath);
		        
		        var destinationDir = Path.GetDirectoryName(destinationFilePath);
		        if (!Directory.Exists(destinationDir))
		        {
			        Directory.CreateDirectory(destinationDir);
		        }
		        // Overwrites existing files so a rerun refreshes earlier copies.
		        File.Copy(sourceFileName, destinationFilePath, true);
		        
		        Dispatcher.BeginInvoke(new Action<IEnumerator>(DirectoryCopy), System.Windows.Threading.DispatcherPriority.ApplicationIdle, enumerator);
	        }
	        else
	        {
				SelectGuide();
	        }
        }

        /// <summary>
        /// Takes the first existing candidate, most specific first; the default and global paths
        /// are absolute, the others are relative to the data path.
        /// </summary>
        private void SelectGuide()
        {
			string guideFile = string.Empty;
			Console.WriteLine(GetDataPath());
			if (File.Exists(Path.Combine(GetDataPath(), GetCultureRegionGuideSubPath())))
			{
				guideFile = Path.Combine(GetDataPath(), GetCultureRegionGuideSubPath());
			}
			else if (File.Exists(Path.Combine(GetDataPath(), GetParentCultureRegionGuideSubPath())))
			{
				guideFile = Path.Combine(GetDataPath(), GetParentCultureRegionGuideSubPath());
			}
			else if (File.Exists(Path.Combine(GetDataPath(), GetCultureGuideSubPath())))
			{
				guideFile = Path.Combine(GetDataPath(), GetCultureGuideSubPath());
			}
			else if (File.Exists(Path.Combine(GetDataPath(), GetParentCultureGuideSubPath())))
			{
				guideFile = Path.Combine(GetDataPath(), GetParentCultureGuideSubPath());
			}
			else if (File.Exists(GetDefaultGuidePath()))
			{
				guideFile = GetDefaultGuidePath();
			}
			else if (File.Exists(GetGlobalGuidePath()))
			{
				guideFile = GetGlobalGuidePath();
			}
			else
			{
				// No candidate exists: the user sees the culture, parent-culture, default and
				// global paths that were checked and the window closes; returning skips hiding the
				// loader and opening a guide.
				MessageBox.Show("SELSALIO Easy Guide is unsupported on your monitor. You can still use the SELSALIO Monitor website." + Environment.NewLine + Path.Combine(GetDataPath(), GetCultureGuideSubPath()) + Environment.NewLine + Path.Combine(GetDataPath(), GetParentCultureGuideSubPath()) + Environment.NewLine + GetDefaultGuidePath() + Environment.NewLine + GetGlobalGuidePath(), "SELSALIO Easy Guide Monitor Not Supported");
				this.Close();
				return;
			}

			// The loading panel is visible only when files were copied first.
			loadingGrid.Visibility = Visibility.Collapsed;
			loadingPanelControl.Stop();
	        ShowGuide(guideFile);
        }
        
        /// <summary>
        /// Bundled setup content lives under the resources folder beside the executable.
        /// </summary>
        private string GetMonitorSetupFolder()
        {
	        return Path.Combine(GetResourcesFolder(), GetAssetRelativePath());
        }

        private string GetDataPath()
        {
            // Joins the roaming application data folder with the folder name read from the setup
            // config.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), GetDataPathFromConfig());
        }

        private string GetDataPathFromConfig()
        {
            return ReadConfigValue(Path.Combine(GetMonitorSetupFolder(), GetStorageXmlSubPath()));
        }

        private string GetResourcesFolder()
        {
	        return Path.Combine(GetInstallFolder(), GetResourceSubDirectory());
        }

        private string GetInstallFolder()
        {
	        // Uses the entry assembly location, so it resolves to the launched executable's
	        // folder.
	        return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        private string GetCultureRegionGuideSubPath()
        {
            // Most specific candidate: the culture name, flag values and region code are joined
            // into one folder name before the manual config file name is appended.
            return Path.Combine(GetMonitorSubDirectory(), contentUpdater.GetCultureName() + GetBuild5Flag() + GetRegionCode() + GetManual1Flag(), GetManualConfigFileName());
        }
        
        private string GetParentCultureRegionGuideSubPath()
        {
            return Path.Combine(GetMonitorSubDirectory(), contentUpdater.GetParentCultureName() + GetManual2Flag() + GetRegionCode(), GetManualConfigFileName());
        }

        private string GetCultureGuideSubPath()
        {
            return Path.Combine(GetMonitorSubDirectory(), contentUpdater.GetCultureName(), GetManualConfigFileName());
        }

        private string GetParentCultureGuideSubPath()
        {
            return Path.Combine(GetMonitorSubDirectory(), contentUpdater.GetParentCultureName(), GetManualConfigFileName());
        }

        private string GetDefaultGuidePath()
        {
            return Path.Combine(GetDataPath(), GetMonitorSubDirectory(), GetDefaultGuideFolderName(), GetManualConfigFileName());
        }
        
        private string GetGlobalGuidePath()
        {
	        return Path.Combine(GetDataPath(), GetMonitorSubDirectory(), GetGlobalGuideFolderName(), GetManualConfigFileName());
        }
        
        private string GetStorageXmlSubPath()
        {
            return Path.Combine(GetManualConfigFolderName(), GetConfigDirectory(), GetManualConfigFileName());
        }

        private string GetRegionCode()
        {
	        try
	        {
		        // Reads the user's geo id from the registry and asks GetGeoInfo for its text in a
		        // 50-character buffer; a missing key or any exception yields an empty string,
		        // which leaves the region part out of the joined folder names.
		        using (RegistryKey geoKey = Registry.CurrentUser.OpenSubKey(GetGeoRegistryPath()))
		        {
			        if (geoKey != null)
			        {
				        int geoId = Convert.ToInt32(geoKey.GetValue(GetGeoIdValueName(), null));
				        StringBuilder geoData = new StringBuilder(50);
				        GetGeoInfo(geoId, 4, geoData, geoData.Capacity, 4);
				        return geoData.ToString();
			        }
		        }
	        }
	        catch { }
	        return string.Empty;
        }

        /// <summary>
        /// A missing key or a non-integer value returns false, so the window then gets a dark title
        /// bar.
        /// </summary>
        private static bool UseLightMode()
        {
	        object value;
	        using (RegistryKey themeKey = Registry.CurrentUser.OpenSubKey(GetPersonalizeRegistryPath()))
	        {
		        value = themeKey?.GetValue(GetAppThemeSettingKey());
	        }

	        if (value is int themeMode)
	        {
		        return themeMode > 0; // 1 == Light Mode, 0 == Dark Mode
	        }

	        return false;
        }
        
        protected override void OnSourceInitialized(EventArgs e)
        {
	        base.OnSourceInitialized(e);

	        // The window handle first exists here, so the title bar theme and the message hook are
	        // applied now rather than in the constructor.
	        var handle = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
	        SetDarkMode(handle, !UseLightMode());

	        HwndSource source = HwndSource.FromHwnd(handle);
	        source.AddHook(WndProc);
        }

        /// <summary>
        /// Returns true only when DwmSetWindowAttribute reports success with zero; exceptions from
        /// the native call are swallowed and give false.
        /// </summary>
        private static bool SetDarkMode(IntPtr hwnd, bool useDarkMode)
        {
	        try
	        {
		        int darkModeOn = useDarkMode ? 1 : 0;

		        if (DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref darkModeOn, sizeof(int)) == 0)
		        {
			        return true;
		        }
	        }
	        catch { }
	        return false;
        }
    }
}
