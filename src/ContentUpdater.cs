/*
 * Downloads content updates for a WPF app into a staging subfolder under the roaming
 * application-data folder, then copies the staged config files into place. StartUpdate fetches the
 * remote catalog into staging and downloads each patch listed after the local catalog's latest
 * version. If the remote version is newer, it queues HandlerForList on the dispatcher.
 * HandlerForList downloads one file per idle callback and re-queues itself until its enumerator is
 * exhausted, then MoveUpdateFiles copies the staged .cfg files over the app-data folder and
 * deletes staging. Logging and message boxes go through the dispatcher that StartUpdate stores, so
 * StartUpdate must run before DownloadFile or HandlerForList. All downloads share one HttpClient.
 */
using System;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static FC_Easy.Common.Log;

#pragma warning disable S3220, S6002, CS4014
/// <summary>
/// Class ContentUpdater
/// </summary>
public sealed class ContentUpdater
{
    #region Fields

    /// <summary>
    /// The Dispatcher
    /// </summary>
    private Dispatcher _CurrentDispatcher = null;

    /// <summary>
    /// The HttpClient
    /// </summary>
    private readonly HttpClient HttpClient = new HttpClient();

    /// <summary>
    /// The folder name under the app data folder
    /// </summary>
    private readonly string FolderName = null;

    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ContentUpdater"/> class.
    /// </summary>
    /// <param name="folderName">The folder name under the app data folder.</param>
    public ContentUpdater(string folderName) => FolderName = folderName;

    #endregion
    #region Delegates

    /// <summary>
    /// Handler for the file list.
    /// </summary>
    /// <param name="enumerator">The enumerator.</param>
    /// <param name="sourceDirectory">The source directory.</param>
    private delegate void CopyFilesHandler(IEnumerator enumerator, string sourceDirectory);

    #endregion
    #region Methods

    /// <summary>
    /// Checks the internet availability.
    /// </summary>
    /// <returns>True if Internet connection is available.</returns>
    public static bool IsNetworkAvailable() => NetworkInterface.GetIsNetworkAvailable();

    /// <summary>
    /// Gets the folder name under the app data folder.
    /// </summary>
    public string GetFolderName() => FolderName;

    /// <summary>
    /// Gets the temporary folder name.
    /// </summary>
    public static string GetUpdateFolderName() => "C55081C7-C733-4AC3-AD3A-C96C86CE0975";

    /// <summary>
    /// Gets the cache folder path.
    /// </summary>
    public string GetAppDataFolder() => Path
        .Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), GetFolderName());

    /// <summary>
    /// Gets the repository URL.
    /// </summary>
    public static string GetBaseUrl() => "https://downloads.example/cdn/archive/refs/heads/";

    /// <summary>
    /// Gets the culture.
    /// </summary>
    public string GetCultureName() => CultureInfo.CurrentCulture.Name;

    /// <summary>
    /// Gets the general lang.
    /// </summary>
    public string GetParentCultureName() => CultureInfo.CurrentCulture.Parent.Name;

    /// <summary>
    /// Starts the update.
    /// </summary>
    /// <param name="sourceDirectory">The source directory.</param>
    /// <param name="dispatcher">The current dispatcher.</param>
    public async void StartUpdate(string sourceDirectory, Dispatcher dispatcher)
    {
        try
        {
            // Stored here because DownloadFile and HandlerForList run later and marshal their
            // logging and message boxes through this field.
            this._CurrentDispatcher = dispatcher;
            // When no network is reported, no folders are created or removed; only the offline
            // message is shown.
            if (IsNetworkAvailable())
            {
                var directoryInfo = new DirectoryInfo(this.GetAppDataFolder());

                if (!Directory.Exists(this.GetAppDataFolder()) && directoryInfo.Exists)
                {
                    directoryInfo.CreateSubdirectory(GetUpdateFolderName());
                }

                // The local catalog is versions.cfg directly in the app-data folder, while the
                // remote copy is saved under the same name in the staging folder, so the two can
                // be compared.
                var localCatalog = new PackageCatalog(Path.Combine(this.GetAppDataFolder(), "versions.cfg"));
                var stringBuilder = new StringBuilder();
                // The remote catalog URL is base URL + display name + "/" + version +
                // "/versions.cfg", the same form GetCatalogUrl returns.
                stringBuilder.Append(GetBaseUrl());
                stringBuilder.Append(PackageCatalog.GetDisplayName());
                stringBuilder.Append('/');
                stringBuilder.Append(PackageCatalog.GetVersion());
                stringBuilder.Append('/');
                stringBuilder.Append("versions.cfg");
                string remoteFile = stringBuilder.ToString();
                stringBuilder.Clear();

                string updateFolder = Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName());
                string localFile = Path.Combine(updateFolder, "versions.cfg");
                // Awaiting the DispatcherOperation waits until the log call has run on the
                // dispatcher's thread.
                await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(localFile)));

                if (!Directory.Exists(updateFolder))
                {
                    Directory.CreateDirectory(updateFolder);
                }

                try
                {
                    await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(remoteFile)));
                    await HttpClientExtensions.DownloadToFileAsync(HttpClient, new Uri(remoteFile), localFile);
                }
                catch (WebException exception)
                {
                    // If the catalog download throws a WebException, the staging folder is deleted
                    // and the method returns without telling the user.
                    if (Directory.Exists(Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName())))
                    {
                        Directory.Delete(Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName()), true);
                    }

                    await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(exception)));
                    return;
                }

                var remoteCatalog = new PackageCatalog(localFile);
                // Each patch name after the local latest version goes through DownloadFile, which
                // rethrows on failure. A failed patch therefore leaves this loop for the outer
                // catch, which only logs, and the staging folder stays.
                var listOfRemoteFiles = remoteCatalog.CollectPatchesAfter(localCatalog.GetLatestVersion());
                foreach (string patchFile in listOfRemoteFiles)
                {
                    // The network is checked before each patch. If it drops partway, the user is
                    // told and staging is deleted, discarding patches already fetched.
                    if (IsNetworkAvailable())
                    {
                        await DownloadFile(patchFile);
                        continue;
                    }

                    await _CurrentDispatcher.BeginInvoke(new Action(() => MessageBox
                    .Show("Unable to update to latest version! Your Internet connection appears offline")));
                    Directory.Delete(Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName()), true);
                    return;
                }

                // A negative CompareTo means the local version is older than the remote one; only
                // then are files fetched.
                if (localCatalog.GetLatestVersion().CompareTo(remoteCatalog.GetLatestVersion()) < 0)
                {
                    // When the remote catalog reports an applicable update for the local one, only
                    // *.cfg files under sourceDirectory are fetched; otherwise every file is.
                    string searchPattern = remoteCatalog.HasApplicableUpdate(localCatalog)
                    ? "*.cfg" : "*.*";

                    // The enumerator yields full paths from all subdirectories. It is handed to
                    // HandlerForList with sourceDirectory, and each callback advances it one step.
                    IEnumerator fileEnumerator = Directory
                    .GetFiles(sourceDirectory, searchPattern, SearchOption.AllDirectories).GetEnumerator();

                    // ApplicationIdle priority lets each download step run only when the UI is
                    // idle. Because HandlerForList is async void, this await completes when the
                    // handler reaches its first await, not when all files are done.
                    await _CurrentDispatcher.BeginInvoke(new CopyFilesHandler(HandlerForList),
                    DispatcherPriority.ApplicationIdle, new object[] { fileEnumerator, sourceDirectory });
                }
                else
                {
                    // Already up to date: the message is shown and staging, including the
                    // downloaded catalog and patches, is deleted.
                    await _CurrentDispatcher.BeginInvoke(new Action(UpdateForm));
                    Directory.Delete(Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName()), true);
                }
            }
            else
            {
                await _CurrentDispatcher.BeginInvoke(new Action(OfflineForm));
            }
        }
        catch (Exception exception)
        {
            _ = dispatcher.BeginInvoke(new Action(() => ToLog(exception)));
        }
    }

    /// <summary>
    /// Deploys the version.
    /// </summary>
    internal void MoveUpdateFiles()
    {
        // Only .cfg files in staging are moved; other staged files are removed with the folder at
        // the end.
        foreach (var file in Directory.GetFiles(Path.Combine(GetAppDataFolder(), GetUpdateFolderName()), "*.cfg", SearchOption.AllDirectories))
        {
            // The relative path comes from removing the staging folder name and the app-data path
            // from the full path, then trimming backslashes. Example:
            // "<appdata>\<staging>\data\a.cfg" becomes "<appdata>\\data\a.cfg", then
            // "\\data\a.cfg", then "data\a.cfg". Replace removes every occurrence of either
            // string.
            string path = file.Replace(GetUpdateFolderName(), string.Empty).Replace(GetAppDataFolder(), string.Empty).Trim('\\');

            string destinationFile = Path.Combine(GetAppDataFolder(), path);

            if (!Directory.Exists(Path.GetDirectoryName(destinationFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
            }

            // Existing files at the destination are overwritten.
            File.Copy(file, destinationFile, true);
        }

        // If any copy throws, this deletion is not reached and staging keeps its files.
        Directory.Delete(Path.Combine(GetAppDataFolder(), GetUpdateFolderName()), true);
    }

    /// <summary>
    /// Gets the URL of the remote catalog.
    /// </summary>
    private string GetCatalogUrl()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append(GetBaseUrl());
        stringBuilder.Append(PackageCatalog.GetDisplayName());
        stringBuilder.Append('/');
        stringBuilder.Append(PackageCatalog.GetVersion());
        stringBuilder.Append('/');
        stringBuilder.Append("versions.cfg");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Tells the user that the content is already up to date.
    /// </summary>
    private void UpdateForm() => MessageBox.Show("SELSALIO Easy Guide is already up to date.");

    /// <summary>
    /// Tells the user that nothing was updated, since there is no connection.
    /// </summary>
    private void OfflineForm() => MessageBox.Show("No Internet connection was found, so SELSALIO Easy Guide was not updated.");

    /// <summary>
    /// Tells the user that new content was downloaded and is being put in place.
    /// </summary>
    private void AcquireForm() => MessageBox.Show("New content for SELSALIO Easy Guide was downloaded and is being installed.");

    /// <summary>
    /// Downloads the file.
    /// </summary>
    /// <param name="fileName">The file name from the catalog.</param>
    private async Task DownloadFile(string fileName)
    {
        try
        {
            await _CurrentDispatcher.BeginInvoke(new Action(() => Console.WriteLine("Downloading: " + fileName)));

            // Stripping "versions.cfg" leaves the directory URL ending in "/", which patch names
            // are appended to.
            string repositoryURL = GetCatalogUrl().Replace("versions.cfg", string.Empty);

            // Leading and trailing backslashes, slashes and dots are trimmed, e.g. "./data/a.cfg"
            // becomes "data/a.cfg".
            string relativePath = fileName.Trim('\\', '/', '.');

            string updateFolder = Path.GetFullPath(Path.Combine(GetAppDataFolder(), GetUpdateFolderName()));

            string targetFile = Path.GetFullPath(Path.Combine(updateFolder, relativePath));

            // After resolving the full path, the target must start with the staging folder plus a
            // separator, compared case-insensitively. Entries whose ".." segments resolve
            // elsewhere throw instead.
            if (!targetFile.StartsWith(updateFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("File name points outside the update folder: " + fileName);
            }

            if (!Directory.Exists(Path.GetDirectoryName(targetFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
            }

            // The URL uses the trimmed name as-is, so forward slashes in catalog entries stay URL
            // separators.
            await HttpClientExtensions.DownloadToFileAsync(HttpClient, new Uri(repositoryURL + relativePath), targetFile);
        }
        catch (Exception exception)
        {
            // The error is logged with the untrimmed name, then rethrown so StartUpdate's patch
            // loop stops.
            await _CurrentDispatcher.BeginInvoke(new Action(() => Console.WriteLine(exception.Message + " " + GetCatalogUrl().Replace("versions.cfg", string.Empty) + fileName)));
            throw;
        }
    }

    /// <summary>
    /// Handlers for file list.
    /// </summary>
    /// <param name="enumerator">The enumerator.</param>
    /// <param name="sourceDirectory">The source directory.</param>
    private async void HandlerForList(IEnumerator enumerator, string sourceDirectory)
    {
        try
        {
            // Each call handles at most one file; a false MoveNext means the enumeration has
            // finished.
            if (enumerator.MoveNext())
            {
                string sourceFile = enumerator.Current as string;

                // The source path is mapped to a download URL by swapping the source-directory
                // prefix for base URL/display name/version and turning backslashes into slashes.
                // For example, sourceDirectory + "\data\a.cfg" becomes base + name + "/" + version +
                // "/data/a.cfg".
                string sourceUrl = sourceFile.Replace(sourceDirectory, Path.Combine(GetBaseUrl(), PackageCatalog.GetDisplayName(), PackageCatalog.GetVersion())).Replace('\\', '/');

                // Removing the sourceDirectory prefix gives a path such as "data\a.cfg", mirrored
                // under the staging folder.
                string relativePath = sourceFile.Replace(sourceDirectory, string.Empty).Trim('\\');

                string destinationFile = Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName(), relativePath);

                if (!Directory.Exists(Path.GetDirectoryName(destinationFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                }

                try
                {
                    await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(sourceUrl)));
                    await HttpClientExtensions.DownloadToFileAsync(HttpClient, new Uri(sourceUrl), destinationFile);
                    // After a successful download, the handler queues itself again with the same
                    // enumerator, so the chain continues one file per idle callback.
                    await _CurrentDispatcher.BeginInvoke(new CopyFilesHandler(HandlerForList), DispatcherPriority.ApplicationIdle, new object[] { enumerator, sourceDirectory });
                }
                catch (WebException exception)
                {
                    // A WebException with this message text skips the file and continues the
                    // chain. Any other WebException is logged and ends the chain, with no move and
                    // no cleanup.
                    if (exception.Message.Contains("Packet will exceed"))
                    {
                        await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(sourceUrl)));
                        await _CurrentDispatcher.BeginInvoke(new CopyFilesHandler(HandlerForList), DispatcherPriority.ApplicationIdle, new object[] { enumerator, sourceDirectory });
                    }
                    else
                    {
                        await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(exception)));
                    }
                }
                catch (Exception exception)
                {
                    // Any other failure is logged with its URL and also ends the chain, leaving
                    // staging in place.
                    await _CurrentDispatcher.BeginInvoke(new Action(() => ToLog(exception, sourceUrl)));
                }
            }
            else if (IsNetworkAvailable())
            {
                // Once every file is fetched and the network is still up, the user is told, then
                // the staged .cfg files are copied into place.
                await _CurrentDispatcher.BeginInvoke(new Action(AcquireForm));
                MoveUpdateFiles();
            }
            else
            {
                // Offline at the end: nothing is applied and the staged files are deleted.
                await _CurrentDispatcher.BeginInvoke(new Action(OfflineForm));
                Directory.Delete(Path.Combine(this.GetAppDataFolder(), GetUpdateFolderName()), true);
            }
        }
        catch (Exception exception)
        {
            // The returned operation is discarded, so the handler does not wait for the message to
            // be written.
            _ = _CurrentDispatcher.BeginInvoke(new Action(() => Console.WriteLine(exception.Message)));
        }
    }

    #endregion
}

#pragma warning restore  S3220, S6002, CS4014
