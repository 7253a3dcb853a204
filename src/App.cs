/*
 * Updates the updater itself and then the app it serves, using release lists fetched for a
 * channel. OnStartup turns command-line flags into fields, then calls SelfUpdateCheck and
 * GarsatraUpdateCheck in that order, and those fields steer every later step, including the flags
 * passed on to a new updater. Each release item has an action code, a file name relative to the
 * data folder, a URL and an MD5 hash. DoAction, NeedRestart and WriteLocalHashes compare local
 * files against those hashes. Several paths start another process and then kill the current one,
 * so nothing after that call runs, and errors are reported through LogManager rather than shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Updater.Helpers;
using Updater.Helpers.Exceptions;
using Requests = Updater.Helpers.Requests;

namespace Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Both folders sit under GarsatraFolder, which is declared further down. Static fields are
        /// set before any instance initializer runs, so it is already filled here.
        /// </summary>
        private readonly string _updaterPath = Path.Combine(GarsatraFolder, "Updater");
        private readonly string _appPath = Path.Combine(GarsatraFolder, "App");
        /// <summary>
        /// Name that an outdated updater executable is moved to inside _updaterPath.
        /// </summary>
        private const string BackupName = "Updater.exe.bak";
        /// <summary>
        /// Fields from here through _noAutoStart are set only by flags in OnStartup and read by the
        /// update steps. _channel stays "stable" unless /channel or -c gives a value.
        /// </summary>
        private string _channel = "stable";
        private string _accessToken;
        private bool _forceUpdate;
        private bool _useIgnoreList;
        private bool _quiet;
        private bool _fromInstaller;
        private bool _noAutoStart;
        /// <summary>
        /// Paths relative to the data folder, matched exactly against item file names. DoAction
        /// applies this list only when /ignore was given, while NeedRestart and WriteLocalHashes
        /// always apply it.
        /// </summary>
        private readonly string[] _ignoreList = new[] { "App/Garsatra.exe.config" };

        protected override async void OnStartup(StartupEventArgs e)
        {
            // Subscribed before any work starts, so exceptions that reach the dispatcher are still
            // reported.
            DispatcherUnhandledException += Handle_UnhandledException;

            try
            {
                if (e.Args.Length > 0)
                {
                    // Flags are applied left to right, so a later flag wins: "/updategui -q" ends
                    // quiet, while "-q /updategui" ends not quiet. Unknown arguments are ignored.
                    for (var i = 0; i < e.Args.Length; i++)
                    {
                        switch (e.Args[i])
                        {
                            case "-c":
                            case "/channel":
                                // The value after the flag is read but not skipped, so the next
                                // pass also matches it against the cases. For example, "/channel
                                // beta" sets _channel to "beta", and "beta" then falls to default.
                                // A flag in last place with no value leaves the field unchanged.
                                if (e.Args.Length > i + 1)
                                {
                                    _channel = e.Args[i + 1];
                                }

                                break;
                            case "-a":
                            case "/access_token":
                                if (e.Args.Length > i + 1)
                                {
                                    _accessToken = e.Args[i + 1];
                                }

                                break;
                            case "/updategui":
                                _quiet = false;
                                _forceUpdate = true;
                                break;
                            case "-q":
                            case "/quiet":
                                _quiet = true;
                                break;
                            case "-f":
                            case "/forceupdate":
                                _forceUpdate = true;
                                break;
                            case "/ignore":
                                _useIgnoreList = true;
                                break;
                            case "/fromInstaller":
                                _fromInstaller = true;
                                break;
                            case "/noautostart":
                                _noAutoStart = true;
                                break;
                            default:
                                break;
                        }
                    }
                }

                try
                {
                    // The self-update runs first because DownloadUpdater may start a newer updater
                    // and end this process. In that case the app check below does not run in this
                    // process.
                    await SelfUpdateCheck(_accessToken);
                    await GarsatraUpdateCheck(_forceUpdate, _accessToken);
                }
                catch (Exception ex)
                {
                    LogManager.SendError(ex);

                }

            }
            catch (Exception err)
            {
                LogManager.SendError(err);
            }

            // Reached only if no step ended the process; it closes the application once the checks
            // finish or fail.
            Shutdown();
        }

        private void Handle_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Tags the event as unhandled. If reporting itself throws, the exception is
                // written to the console so the handler does not throw.
                LogManager.SendError(e, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Per-user roaming data folder that holds the updater, app and temp subfolders; every item
        /// file name is resolved against it.
        /// </summary>
        private static readonly string GarsatraFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Garsatra");

        /// <summary>
        /// Resolves a server-supplied relative path and refuses one that leaves baseFolder,
        /// comparing without regard to case. The base gets exactly one trailing separator, so a
        /// sibling such as "Garsatra2" fails the prefix test. For example, base "C:\Data\Garsatra"
        /// with "..\x.dll" resolves to "C:\Data\x.dll", which does not start with
        /// "C:\Data\Garsatra\", so it throws. An absolute name makes Path.Combine return that name,
        /// and it is rejected the same way.
        /// </summary>
        private static string CombineInside(string baseFolder, string relativePath)
        {
            var combined = Path.Combine(baseFolder, relativePath);
            var basePath = Path.GetFullPath(baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(combined).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("File path is outside of " + baseFolder);
            }

            return combined;
        }
        private static void KillGarsatra()
        {
            // Kills only the first process with that name, if there is one.
            var process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName == "Garsatra");
            process?.Kill();
        }

        private void RunGarsatra(bool runAfterUpdate)
        {
            var runInformation = new ProcessStartInfo(Path.Combine(_appPath, "Garsatra.exe")) { UseShellExecute = true };
            // With runAfterUpdate false, the app is started with "/updateready". Either way this
            // process is killed right after the start, so the caller's following statements never
            // run.
            if (!runAfterUpdate)
            {
                runInformation.Arguments = "/updateready";
            }

            Process.Start(runInformation);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Open an e-mail to support
        /// </summary>
        private void ContactSupport()
        {
            Process.Start("mailto:support@vendor.example");
        }

        /// <summary>
        /// Remove backup copy of the updater
        /// </summary>
        private void DeleteBackup()
        {
            var filePath = Path.Combine(_updaterPath, BackupName);
            if (File.Exists(filePath))
            {
                // A failed delete is only logged. A backup left behind makes the File.Move in
                // DownloadUpdater throw, which is also only logged.
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                }
            }
        }

        /// <summary>
        /// Download new version of the updater and run it
        /// </summary>
        /// <param name="updater">File that need to download and run</param>
        private void DownloadUpdater(UpdaterItem updater)
        {
            // Clears the backup name first so a mismatched updater below can be moved to it.
            DeleteBackup();

            // Builds arguments that pass this run's options on to the new updater, for example '
            // /quiet /channel "beta"'. _fromInstaller and /updategui are not passed on. The
            // channel always is, and both it and the access token are wrapped in quotes.
            var arguments = string.Empty;
            if (!string.IsNullOrWhiteSpace(_accessToken))
            {
                arguments = "/access_token \"" + _accessToken + "\"";
            }

            if (_useIgnoreList)
            {
                arguments += " /ignore";
            }

            if (_quiet)
            {
                arguments += " /quiet";
            }

            if (_noAutoStart)
            {
                arguments += " /noautostart";
            }

            if (_forceUpdate)
            {
                arguments += " /forceupdate";
            }

            arguments += " /channel \"" + _channel + "\"";

            // Throws if the server file name points outside the updater folder.
            var filePath = CombineInside(_updaterPath, updater.Filename);
            // A local file with the expected hash is already the new updater: it is launched
            // directly and this process ends. A file with a different hash is moved aside so the
            // download can take its name.
            if (File.Exists(filePath))
            {
                var hash = CryptoHelper.CalculateMD5(filePath);
                if (hash != updater.Hash)
                {
                    try
                    {
                        File.Move(filePath, Path.Combine(_updaterPath, BackupName));
                    }
                    catch (Exception e)
                    {
                        LogManager.SendError(e);
                    }
                }
                else
                {
                    Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true, Arguments = arguments });
                    Process.GetCurrentProcess().Kill();
                }
            }

            // Creates any subfolders the file name includes before the download writes to the
            // path.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var wc = new WebClient())
            {
                wc.DownloadFile(updater.Url, filePath);
            }

            // When started by an installer, the new updater runs hidden and this process waits for
            // it to exit. The installer therefore sees completion only after the new updater
            // finishes. Otherwise the new updater is launched through the shell without waiting.
            if (_fromInstaller)
            {
                var process = Process.Start(new ProcessStartInfo(filePath) { CreateNoWindow = true, UseShellExecute = false, Arguments = arguments });
                if (process == null)
                {
                    // If no process was started, control returns to SelfUpdateCheck and the run
                    // continues with this updater.
                    return;
                }

                process.WaitForExit();
                process.Close();
            }
            else
            {
                Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true, Arguments = arguments });
            }

            // Ends this updater so only the new one carries on.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Download new version of .NET framework
        /// </summary>
        /// <param name="item">File that need to download and run</param>
        /// <returns>true if that was success</returns>
        private bool DownloadFramework(UpdaterItem item)
        {
            // Returns true only when an installer was started and has exited. The item's Filename
            // is read as the target version, for example "4.8". If that version is not newer than
            // the installed framework, nothing is done and the method returns false.
            try
            {
                var current = SystemHelper.GetFrameworkVersion();
                Version.TryParse(item.Filename, out var newVersion);
                if (current < newVersion)
                {
                    var tempPath = Path.Combine(GarsatraFolder, "Temp");
                    // For example, Filename "4.8" gives Temp\4.8.exe under the data folder.
                    var filePath = Path.Combine(tempPath, item.Filename + ".exe");

                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }

                    // Downloads again when the file is missing or its MD5 differs; an intact
                    // earlier download is reused.
                    if (!File.Exists(filePath) || CryptoHelper.CalculateMD5(filePath) != item.Hash)
                    {
                        //Download missing or outdated file
                        try
                        {
                            File.Delete(filePath);
                            using (var wc = new WebClient())
                            {
                                var dir = Path.GetDirectoryName(filePath) ??
                                          throw new InvalidOperationException();
                                if (!Directory.Exists(dir))
                                {
                                    Directory.CreateDirectory(dir);
                                }

                                wc.DownloadFile(item.Url, filePath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed download is only logged. The launch below then uses
                            // whatever file exists, and if none does, Process.Start throws and the
                            // outer catch returns false.
                            LogManager.SendError(ex);
                        }
                    }

                    // Shell execution with the "runas" verb asks for elevation, and "/q
                    // /norestart" are passed to the installer. Because of the wait, later items
                    // are handled only after the installer finishes.
                    var process = Process.Start(new ProcessStartInfo(filePath)
                    {
                        UseShellExecute = true,
                        Arguments = "/q /norestart",
                        Verb = "runas"
                    });

                    if (process == null)
                    {
                        return false;
                    }

                    process.WaitForExit();
                    process.Close();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.SendError(e);

                return false;
            }

            return false;
        }

        private void PrepareForUpdate()
        {
            // The window is shown only when not quiet. The app is then killed so its files can be
            // replaced.
            if (!_quiet)
            {
                new UpdateWindow().Show();
            }

            KillGarsatra();
        }

        private void SendNotification()
        {
            // The flag is written before the app starts so it is in place when the app launches.
            // RunGarsatra ends this process, and with _forceUpdate false it passes "/updateready".
            WriteForceFlag();
            RunGarsatra(_forceUpdate);
        }

        private void WriteForceFlag()
        {
            // Sets "forceupdate" to true in settings.json and keeps all other properties. A
            // missing file is created with the stable channel and the flag. The cast throws if the
            // root is not a JSON object.
            var settingsPath = Path.Combine(_updaterPath, "settings.json");
            if (File.Exists(settingsPath))
            {
                JObject o;
                using (StreamReader file = File.OpenText(settingsPath))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    o = (JObject)JToken.ReadFrom(reader);
                    if (o.TryGetValue("forceupdate", out JToken _))
                    {
                        o["forceupdate"] = true;
                    }
                    else
                    {
                        o.Add("forceupdate", true);
                    }
                }
                // The readers are disposed before this point, so the file is closed when it is
                // rewritten.
                File.WriteAllText(settingsPath, o.ToString());
            }
            else
            {
                var obj = new JObject(new JProperty("channel", "stable"), new JProperty("forceupdate", true));
                File.WriteAllText(settingsPath, obj.ToString());
            }
        }

        private void RemoveForceUpdateFlag()
        {
            var settingsPath = Path.Combine(_updaterPath, "settings.json");
            if (File.Exists(settingsPath))
            {
                JObject o;
                // The file is rewritten only if the flag was present. A missing file is created
                // holding only the stable channel.
                var shouldRewrite = false;
                using (StreamReader file = File.OpenText(settingsPath))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    o = (JObject)JToken.ReadFrom(reader);
                    if (o.TryGetValue("forceupdate", out JToken _))
                    {
                        o.Property("forceupdate").Remove();
                        shouldRewrite = true;
                    }
                }
                if (shouldRewrite)
                {
                    File.WriteAllText(settingsPath, o.ToString());
                }
            }
            else
            {
                var obj = new JObject(new JProperty("channel", "stable"));
                File.WriteAllText(settingsPath, obj.ToString());
            }
        }

        private UpdaterActions GetAction(string action)
        {
            // Maps an item's one-character action code. Null, blank or unrecognised codes give
            // Unknown: "+" is AddFile, while "x" is Unknown.
            if (string.IsNullOrWhiteSpace(action))
            {
                return UpdaterActions.Unknown;
            }

            switch (action)
            {
                case "+":
                    return UpdaterActions.AddFile;
                case "-":
                    return UpdaterActions.RemoveFile;
                case "f":
                    return UpdaterActions.UpdateFramework;
                case "i":
                    return UpdaterActions.RunMsi;
                case "e":
                    return UpdaterActions.RunExe;
                default:
                    return UpdaterActions.Unknown;
            }
        }

        private void DoAction(UpdaterItem item, IEnumerable<string> ignoreList)
        {
            // Only one branch can match, since each tests the same action. For AddFile, a file
            // with the matching hash is kept, and one with another hash is kept only when /ignore
            // is on and it is listed. Otherwise the file is deleted and downloaded again, and a
            // missing file is simply downloaded.
            if (GetAction(item.Action) == UpdaterActions.AddFile)
            {
                var filePath = CombineInside(GarsatraFolder, item.Filename);

                var dir = Path.GetDirectoryName(filePath);
                if (dir == null)
                {
                    throw new InvalidOperationException();
                }

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                if (File.Exists(filePath))
                {
                    var hash = CryptoHelper.CalculateMD5(filePath);
                    if (hash != item.Hash)
                    {
                        if (_useIgnoreList)
                        {
                            if (ignoreList.Contains(item.Filename))
                            {
                                return;
                            }
                        }

                        //Update outdated file
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception e)
                        {
                            // If deletion fails it is logged, and the download below still writes
                            // to the same path.
                            LogManager.SendError(e);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                using (var wc = new WebClient())
                {
                    wc.DownloadFile(item.Url, filePath);
                }
            }

            if (GetAction(item.Action) == UpdaterActions.RemoveFile)
            {
                var filePath = CombineInside(GarsatraFolder, item.Filename);
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        LogManager.SendError(e);
                    }
                }
            }

            if (GetAction(item.Action) == UpdaterActions.UpdateFramework)
            {
                // The result is discarded; the installer runs and is waited on as a side effect.
                DownloadFramework(item);
            }
        }

        private bool NeedRestart(UpdaterItem item, IEnumerable<string> ignoreList)
        {
            // This check also changes the disk. For AddFile it creates folders and downloads a
            // missing file, and for UpdateFramework it may run the installer. It returns true for
            // a missing or hash-mismatched file, a RemoveFile target that still exists, or a
            // framework install that ran.
            if (GetAction(item.Action) == UpdaterActions.AddFile)
            {
                var filePath = CombineInside(GarsatraFolder, item.Filename);

                var dir = Path.GetDirectoryName(filePath);
                if (dir == null)
                {
                    throw new InvalidOperationException();
                }

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                if (File.Exists(filePath))
                {
                    // A listed file counts as unchanged whatever its hash, whether or not /ignore
                    // was given.
                    if (ignoreList.Contains(item.Filename))
                    {
                        return false;
                    }

                    var hash = CryptoHelper.CalculateMD5(filePath);
                    return (hash != item.Hash);
                }

                using (var wc = new WebClient())
                {
                    wc.DownloadFile(item.Url, filePath);
                }

                return true;

            }

            if (GetAction(item.Action) == UpdaterActions.RemoveFile)
            {
                var filePath = CombineInside(GarsatraFolder, item.Filename);

                if (File.Exists(filePath))
                {
                    return true;
                }

            }
            if (GetAction(item.Action) == UpdaterActions.UpdateFramework)
            {
                return DownloadFramework(item);
            }

            return false;
        }

        private void WriteLocalHashes(IEnumerable<UpdaterItem> items, IEnumerable<string> ignoreList)
        {
            // Records the expected hash of every AddFile item not on the ignore list, keyed by its
            // full path. For example, "App/a.dll" becomes the data folder joined with "App/a.dll".
            // Two items with the same file name make ToDictionary throw, which the caller logs.
            var hashes = items
                .Where(item => GetAction(item.Action) == UpdaterActions.AddFile)
                .Where(item => !ignoreList.Contains(item.Filename))
                .ToDictionary(item => Path.Combine(GarsatraFolder, item.Filename), item => item.Hash);
            File.WriteAllText(Path.Combine(_updaterPath, "files.json"), JsonConvert.SerializeObject(hashes));
        }

        private async Task DownloadBuild(bool forceUpdate, string accessToken = null)
        {
            // Asks for the channel's full release with a null build, then applies every item.
            var json = await Requests.GetFullReleaseRequest.Send(_channel, null, accessToken);
            var response = JsonConvert.DeserializeObject<UpdaterResponse>(json);
            if (!Directory.Exists(_appPath))
            {
                try
                {
                    Directory.CreateDirectory(_appPath);
                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                }
            }

            var shouldWriteForceFlag = false;
            var shouldRunGarsatra = false;
            // When items exist, a forced update shows the window and kills the app. Otherwise
            // SendNotification starts the app with "/updateready" and ends this process, so the
            // loop below does not run in that branch.
            if (response.Items.Count > 0)
            {
                if (forceUpdate)
                {
                    PrepareForUpdate();
                    shouldWriteForceFlag = true;
                }
                else
                {
                    SendNotification();
                }

                if (!_noAutoStart)
                {
                    shouldRunGarsatra = true;
                }
            }

            foreach (var item in response.Items)
            {
                try
                {
                    DoAction(item, _ignoreList);
                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                    // Any failed item keeps the force flag in settings.json, so an incomplete
                    // forced update is not marked as done.
                    shouldWriteForceFlag = false;
                }
            }

            // Clears the flag only when every item applied without error.
            if (shouldWriteForceFlag)
            {
                RemoveForceUpdateFlag();
            }

            if (shouldRunGarsatra)
            {
                RunGarsatra(true);
            }
        }

        /// <summary>
        /// Compares the installed build with the server's file list for that build and repairs any
        /// differences.
        /// </summary>
        private async Task IntegrityCheck(bool forceUpdate, string build, string accessToken = null)
        {
            UpdaterResponse response = null;
            try
            {
                var result = await Requests.GetFullReleaseRequest.Send(_channel, build, accessToken);
                response = JsonConvert.DeserializeObject<UpdaterResponse>(result);
            }
            catch (Exception e)
            {
                // Only a TransportException whose message reports NotFound falls back to a full
                // download of the channel. Any other transport error leaves response null, and the
                // method returns after ensuring the app folder. Every other exception is rethrown
                // to GarsatraUpdateCheck.
                if (e is TransportException exception)
                {
                    if (exception.Message.Contains("Received exception with HTTP status code: NotFound"))
                    {
                        await DownloadBuild(forceUpdate, accessToken);
                        return;
                    }
                }
                else
                {
                    throw;
                }

            }
            if (!Directory.Exists(_appPath))
            {
                try
                {
                    Directory.CreateDirectory(_appPath);

                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                }
            }

            var applyBuild = false;
            if (response == null)
            {
                return;
            }
            // Stops at the first item that needs work, but items before it may already have been
            // downloaded by NeedRestart. An item that throws is logged and keeps the previous
            // result, which is false because the loop breaks on true.
            foreach (var item in response.Items)
            {
                try
                {
                    applyBuild = NeedRestart(item, _ignoreList);
                    if (applyBuild)
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                }
            }

            try
            {
                // files.json is written on every successful fetch, whether or not repairs follow.
                WriteLocalHashes(response.Items, _ignoreList);
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
            }

            if (applyBuild)
            {
                // The app is killed before any file is replaced. Then every item is applied and
                // the app is restarted, which ends this process.
                KillGarsatra();
                foreach (var item in response.Items)
                {
                    try
                    {
                        DoAction(item, _ignoreList);
                    }
                    catch (Exception e)
                    {
                        LogManager.SendError(e);
                    }
                }

                RunGarsatra(true);
            }
        }

        private async Task SelfUpdateCheck(string accessToken = null)
        {
            // Clears any backup left by an earlier self-update.
            DeleteBackup();
            var json = await Requests.SelfUpdateRequest.Send(accessToken);
            var response = JsonConvert.DeserializeObject<UpdaterResponse>(json);
            // The first item describes the updater. When this executable runs from _updaterPath
            // and that file exists, it is replaced only if its hash differs. When it runs from
            // anywhere else, the updater is always downloaded into _updaterPath. DownloadUpdater
            // ends this process whenever it starts a new updater.
            if (response.Items.Count > 0)
            {
                var serverUpdater = response.Items.FirstOrDefault();
                if (serverUpdater == null)
                {
                    LogManager.SendError(new Exception("Can't get updater from response.Items"));
                    return;
                }

                var updaterFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (updaterFolder == _updaterPath &&
                    File.Exists(Path.Combine(_updaterPath, serverUpdater.Filename)))
                {
                    var localUpdaterHash = CryptoHelper.CalculateMD5(Path.Combine(_updaterPath, serverUpdater.Filename));
                    if (localUpdaterHash != serverUpdater.Hash)
                        DownloadUpdater(serverUpdater);

                }
                else
                {
                    DownloadUpdater(serverUpdater);
                }
            }
            else
            {
                LogManager.SendError(new Exception("Can't find updater in SelfUpdateRequest"));
            }
        }

        private async Task GarsatraUpdateCheck(bool forceUpdate, string accessToken = null)
        {
            // Only subfolders are counted, so an app folder holding files but no subfolders is
            // treated as having no install.
            if (Directory.Exists(_appPath) && Directory.GetDirectories(_appPath).Length > 0)
            {
                //There was previous version of the app
                var path = Path.Combine(_appPath, "Garsatra.Library.dll");
                if (File.Exists(path))
                {
                    var build = FileVersionInfo.GetVersionInfo(path).FileVersion;
                    try
                    {
                        // Repairs the current build first, then asks for the changes since that
                        // build. Those changes are handled as in DownloadBuild, including
                        // SendNotification ending this process when the update is not forced.
                        await IntegrityCheck(forceUpdate, build, accessToken);
                        var json = await Requests.GetDiffUpdateRequest.Send(build, accessToken);
                        try
                        {
                            var response = JsonConvert.DeserializeObject<UpdaterResponse>(json);
                            var shouldWriteForceFlag = false;
                            var shouldRunGarsatra = false;
                            if (response.Items.Count > 0)
                            {
                                if (forceUpdate)
                                {
                                    PrepareForUpdate();
                                    shouldWriteForceFlag = true;
                                }
                                else
                                {
                                    SendNotification();
                                }

                                shouldRunGarsatra = !_noAutoStart;
                            }

                            foreach (var item in response.Items)
                            {
                                try
                                {
                                    DoAction(item, _ignoreList);
                                }
                                catch (Exception e)
                                {
                                    LogManager.SendError(e);
                                    shouldWriteForceFlag = false;
                                }
                            }
                            if (shouldWriteForceFlag)
                            {
                                RemoveForceUpdateFlag();
                            }

                            if (shouldRunGarsatra)
                            {
                                RunGarsatra(true);
                            }
                        }
                        catch (Exception e)
                        {
                            LogManager.SendError(e);
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.SendError(e);
                    }
                }
                else
                {
                    //Strange situation
                    await DownloadBuild(true, accessToken);
                }
            }
            else
            {
                // With no earlier install, the full build is downloaded with forceUpdate true. The
                // update window is therefore shown unless quiet, and the app is not started with
                // "/updateready".
                await DownloadBuild(true, accessToken);
            }
        }

    }
}
