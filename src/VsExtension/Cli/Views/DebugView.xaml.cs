/*
 * Runs a locally launched debug session of a Director engine job from a window that lists the
 * deployed tracks and lets the user pick a business object, event or item set. LoadDataAsync must
 * run first: it stores the engine deployment, binds the view model and starts a hub subscription
 * that keeps each track's process state current. Start then runs three steps in order, each
 * writing into shared fields that the next one reads. RetrieveRuntime fills _runTimeFolder and
 * _exeFile, CreateJob fills _jobInstanceId, and LaunchJob starts the executable with those values.
 * After a successful launch the whole application shuts down.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using SelvaVex.Director;
using SelvaVex.Director.JobParameters;
using SelvaVex.Migration.Shared.DTO.Director;
using SelvaVex.Migration.Shared.DTO.Director.Admin;
using SelvaVex.Migration.Shared.DTO.Director.Track;
using SelvaVex.Migration.Shared.DTO.Director.Track.Execution;
using SelvaVex.Migration.Shared.DTO.Director.VS;
using SelvaVex.Portal.DTO.Director;
using SelvaVex.SignalR;
using SelvaVex.Utilities;
using SelvaVex.VsExtension.Cli.Services;
using SelvaVex.VsExtension.Cli.ViewModels;

namespace SelvaVex.VsExtension.Cli.Views
{
    public partial class DebugView
    {
        private readonly ILogger<DebugView> _logger;
        private readonly ApiClient _apiClient;
        private readonly FileApiClient _fileApiClient;
        private readonly RetryingHubConnection _hubConnection;
        private readonly AuthenticationService _authenticationService;
        private readonly LaunchOptions _launchOptions;

        /// <summary>
        /// Replaced on every Start; its token reaches the runtime query and the job creation calls,
        /// and Cancel signals it while a run is in progress.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Per-run temporary folder that holds the build output, the runtime and the edited config;
        /// it is also the launched process's working directory.
        /// </summary>
        private string _runTimeFolder;
        private string _exeFile;
        /// <summary>
        /// Set by LoadDataAsync and read later by RetrieveRuntime for the load library and
        /// connection settings, so Start depends on LoadDataAsync having completed.
        /// </summary>
        private EngineDeployment _engineDeployment;
        /// <summary>
        /// Id returned by the server for the debug job; it is passed on the launched process's
        /// command line.
        /// </summary>
        private int _jobInstanceId;

        public ViewModelEngineDebug ViewModel { get; }

        public DebugView(
            ILogger<DebugView> logger,
            ViewModelEngineDebug viewModel,
            LaunchOptions launchOptions,
            ApiClient apiClient,
            FileApiClient fileApiClient,
            RetryingHubConnection hubConnection,
            AuthenticationService authenticationService)
        {
            _launchOptions = launchOptions;
            InitializeComponent();
            _logger = logger;
            ViewModel = viewModel;
            _apiClient = apiClient;
            _fileApiClient = fileApiClient;
            _hubConnection = hubConnection;
            _authenticationService = authenticationService;

            _btnStart.Click += Start;
            _btnCancel.Click += Cancel;
        }

        /// <summary>
        /// Engine code falls back to Source when the deployment has no Engine. DataContext is
        /// assigned only after Tracks is filled, and the hub subscription starts last, so the pulse
        /// handler iterates a populated collection.
        /// </summary>
        public async Task LoadDataAsync()
        {
            _engineDeployment = await _apiClient.GetDeployedInstancesAsync(_launchOptions.EngineID);

            ViewModel.EngineCode = _engineDeployment.Engine?.Code ?? EngineCode.Source;
            ViewModel.Tracks = new ObservableCollection<ViewModelTrack>(_engineDeployment.Tracks.Select(track => new ViewModelTrack(track)));
            DataContext = ViewModel;

            await InitializeHubsAsync();
         }

        private async Task InitializeHubsAsync()
        {
            await _hubConnection.OnInitializedAsync<DirectorMasterPulse>(new Uri(_launchOptions.ConnectionOptions.PortalUrl, "hubs/directorpulse"), "SetMasterPulse",
                masterPulse =>
                {
                    // Matches each pulse entry by TrackID; a track absent from the pulse keeps its
                    // previous ProcessState.
                    foreach (var vmTrack in ViewModel.Tracks)
                    {
                        var track = masterPulse.Tracks.FirstOrDefault(t => t.TrackID == vmTrack.TrackID);
                        if (track == null) continue;

                        vmTrack.ProcessState = track.ProcessState;
                    }
                }, ()=> Task.FromResult(_authenticationService.GetAccessToken()));
        }

        /// <summary>
        /// Clears any earlier mode and selection before loading, so a stale item set or event mode
        /// cannot leak into the job built later; requires a selected track.
        /// </summary>
        private async void BusinessObject_OnChecked(object sender, RoutedEventArgs e)
        {
            ResetSelectionMode();
            var entities = await _apiClient.GetExportEntityList(ViewModel.SelectedTrack.TrackID);
            ViewModel.BusinessObjects = new ObservableCollection<ViewModelBusinessObject>(
                entities.Select(entity => new ViewModelBusinessObject(entity)));
        }

        private void BusinessObjectSelection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ??= only supplies Any when no mode is set, so an Event or Specific mode already
            // chosen is kept.
            if (ViewModel.SelectedBusinessObject != null)
                ViewModel.BusinessObjectMode ??= BusinessObjectMode.Any;
        }

        private async void Event_OnChecked(object sender, RoutedEventArgs e)
        {
            // Unlike the other two handlers this one does not call ResetSelectionMode, so the
            // selected business object survives and the export or import job takes its event
            // branch.
            ViewModel.BusinessObjectMode = BusinessObjectMode.Event;
            var events = await _apiClient.GetEventsList(ViewModel.SelectedTrack.TrackID, ViewModel.EngineCode == EngineCode.Source);
            ViewModel.Events = new ObservableCollection<ViewModelEvent>(events.Select(ev => new ViewModelEvent(ev)));
        }

        private async void ItemSet_OnChecked(object sender, RoutedEventArgs e)
        {
            ResetSelectionMode();
            var itemSets = await _apiClient.GetItemSetList(ViewModel.SelectedTrack.TrackID);
            ViewModel.ItemSets = new ObservableCollection<ViewModelItemSet>(itemSets.Select(itemSet => new ViewModelItemSet(itemSet)));
        }

        /// <summary>
        /// Clearing SelectedBusinessObject is what routes CreateExportJob and CreateImportJob into
        /// their item-set branch.
        /// </summary>
        private void ResetSelectionMode()
        {
            ViewModel.BusinessObjectMode = null;
            ViewModel.SelectedBusinessObject = null;
            ViewModel.SelectedItemSet = null;
        }

        /// <summary>
        /// Cancels any typed text that does not parse as an int, for example "7" passes while "a"
        /// or "-" is blocked.
        /// </summary>
        private void Limit_OnPreviewTextInput(object sender, TextCompositionEventArgs e) => 
            e.Handled = !int.TryParse(e.Text, out _);

        /// <summary>
        /// Each step reports its own failure through Status and returns false, which stops the
        /// chain without shutting down; only a launched process leads to the one-second pause and
        /// application shutdown.
        /// </summary>
        private async void Start(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsIdle false makes Cancel ask for confirmation instead of closing the
                // application.
                _cts = new CancellationTokenSource();
                ViewModel.IsIdle = false;

                if (!await RetrieveRuntime()) return;
                if (!await CreateJob()) return;
                if (await LaunchJob())
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    Application.Current.Shutdown();
                }
            }
            catch (TaskCanceledException)
            {
                // Reached when a token-aware awaited call observes cancellation; track status text
                // is cleared here, whereas the general error path below only resets InProgress.
                ViewModel.Status = "Local debug was cancelled";
                foreach (var track in ViewModel.Tracks)
                {
                    track.TrackStatus = string.Empty;
                    track.InProgress = false;
                }
            }
            catch (Exception ex)
            {
                var errorMessage = "An error occurred during local debug";
                _logger.LogError(ex, errorMessage);
                ViewModel.Status = errorMessage;
                foreach (var track in ViewModel.Tracks)
                    track.InProgress = false;
            }
            finally
            {
                // Restored on every path, so a later Cancel click closes the application.
                ViewModel.IsIdle = true;
            }
        }

        private async Task<bool> RetrieveRuntime()
        {
            // The folder name is the local time to the second; two runs in the same second share a
            // folder, since CreateDirectory does not fail on an existing one.
            _runTimeFolder = Path.Combine(Path.GetTempPath(), "SelvaVex", "Debug", DateTime.Now.ToString("yyyyMMdd HHmmss"));
            Directory.CreateDirectory(_runTimeFolder);

            ViewModel.Status = "Querying Director Runtime";
            string? version = null;
            // The FileVersion of the cached JobLibrary DLL is the cache version; with no cache,
            // null is sent. The code then treats a null reply as failure, an empty RuntimeID as
            // "cache is current" and anything else as a runtime to download.
            var runtimeCacheFolder = Path.Combine(ApplicationDataFolder.GetFolder(), "RuntimeCache");
            var markerFile = Path.Combine(runtimeCacheFolder, "SelvaVex.Director.JobLibrary.dll");
            if (File.Exists(markerFile))
            {
                version = FileVersionInfo.GetVersionInfo(markerFile).FileVersion!;
            }
            var runtimeDownloadInfo = await _apiClient.RetrieveRuntimeAsync(version, _cts.Token);
            if (runtimeDownloadInfo == null)
            {
                ViewModel.Status = "Error retrieving Director Runtime libraries";
                return false;
            }

            if (string.IsNullOrEmpty(runtimeDownloadInfo.RuntimeID))
            {
                ViewModel.Status = $"Cached Director Runtime matches Master version {version}, skipping transfer";
            }
            else
            {
                // The zip sits in the run folder under the file name part of RuntimeID. The
                // finally block deletes it even when the download or extraction throws.
                var localZip = Path.Combine(_runTimeFolder, Path.GetFileName(runtimeDownloadInfo.RuntimeID));
                try
                {
                    if (version == null)
                        ViewModel.Status = "No cached Director Runtime found, retrieving from Master Server";
                    else
                        ViewModel.Status = $"Cached Director Runtime version {version} is obsolete, retrieving updated Director Runtime from Master Server";
                    await _fileApiClient.DownloadZipFileAsync(localZip, runtimeDownloadInfo.DownloadUrl!);

                    ViewModel.Status = "Unzipping archive";
                    // The old cache is removed first because ExtractToDirectory without an
                    // overwrite flag throws IOException when a target file already exists.
                    if (Directory.Exists(runtimeCacheFolder))
                    {
                        Directory.Delete(runtimeCacheFolder, true);
                    }
                    ZipFile.ExtractToDirectory(localZip, runtimeCacheFolder);
                }
                finally
                {
                    if (File.Exists(localZip))
                        File.Delete(localZip);
                }
            }

            ViewModel.Status = "Copying Engine build output to temporary debug folder";
            // Build output is copied before the runtime, and DeepCopyDirectory overwrites, so on a
            // name clash the runtime's file wins.
            DeepCopyDirectory(_launchOptions.BuildOutput, _runTimeFolder);
            Console.WriteLine("RunTimeFolder:" + _runTimeFolder);

            ViewModel.Status = "Copying Director Runtime to temporary debug folder";
            DeepCopyDirectory(runtimeCacheFolder, _runTimeFolder);

            ViewModel.Status = "Configuring local debug session";
            _exeFile = Path.Combine(_runTimeFolder, "SelvaVex.Debug.exe");
            // The renamed executable is the file LaunchJob starts.
            File.Move(Path.Combine(_runTimeFolder, "SelvaVex.Track.exe"), _exeFile);
            var configFile = Path.Combine(_runTimeFolder, "SelvaVex.Track.dll.config");
            var config = XDocument.Load(configFile);
            var root = config.Root!;
            var connectionStrings = root.Element("connectionStrings")!;
            // Updates the existing "MigMaster" entry or appends a new one, so the config ends with
            // the server-supplied master connection string either way.
            var masterCsElement = connectionStrings.Elements().FirstOrDefault(e => string.Equals(e.Attribute("name")?.Value, "MigMaster"));
            if (masterCsElement == null)
            {
                masterCsElement = new XElement("add", new XAttribute("name", "MigMaster"));
                connectionStrings.Add(masterCsElement);
            }
            masterCsElement.SetAttributeValue("connectionString", runtimeDownloadInfo.MasterConnectionString);
            var cn = new SqlConnectionStringBuilder(runtimeDownloadInfo.MasterConnectionString);
            // The log line shows the connection string with any password replaced by "(masked)";
            // the builder throws ArgumentException if the string is malformed.
            if (!string.IsNullOrEmpty(cn.Password)) cn.Password = "(masked)";
            _logger.LogInformation("Using Master connection: " + cn.ConnectionString);
                        
            var appSettings = root.Element("appSettings");
            // Every existing app setting is dropped. The file then holds one engine library key,
            // chosen by engine code with an empty value when Engine is null, plus one entry per
            // Connection-type deployment setting.
            appSettings.RemoveAll();
            var key = ViewModel.EngineCode == EngineCode.Source ? "Engine.Source.ProjectDLL" : "Engine.Target.FactoryDll";
            appSettings.Add(new XElement("add",
                new XAttribute("key", key),
                new XAttribute("value", _engineDeployment.Engine?.LoadLibrary ?? string.Empty)));
            foreach (var row in _engineDeployment.Settings.Where(s => s.Type == SettingType.Connection))
            {
                appSettings.Add(new XElement("add",
                    new XAttribute("key", row.Name),
                    new XAttribute("value", row.Value!)));
            }
            config.Save(configFile);

            return true;
        }

        /// <summary>
        /// Recursive copy that overwrites same-named files and creates missing subfolders; the
        /// destination root itself must already exist.
        /// </summary>
        private void DeepCopyDirectory(string source, string destination)
        {
            foreach(string srcFile in Directory.EnumerateFiles(source))
            {
                File.Copy(srcFile, Path.Combine(destination, Path.GetFileName(srcFile)), true);
            }

            foreach (string srcDirectory in Directory.GetDirectories(source))
            {
                string dstDirectory = Path.Combine(destination, Path.GetFileName(srcDirectory));
                if (!Directory.Exists(dstDirectory))
                {
                    Directory.CreateDirectory(dstDirectory);
                }
                DeepCopyDirectory(srcDirectory, dstDirectory);
            }
        }

        /// <summary>
        /// Source engines build an export job and all other engine codes build an import job; both
        /// return true once the server call completes, and errors surface as exceptions handled in
        /// Start.
        /// </summary>
        private async Task<bool> CreateJob() =>
            ViewModel.EngineCode == EngineCode.Source
                ? await CreateExportJob()
                : await CreateImportJob();

        private async Task<bool> CreateExportJob()
        {
            var entity = ViewModel.SelectedBusinessObject;
            var entityName = entity?.Name;
            ExportEntityExport jobParameters;
            string header;
            if (entity != null)
            {
                header = $"{entityName} [debug]";
                // Only Any and Specific take the by-entity branch; any other mode, including null,
                // takes the event branch and reads SelectedEvent. An empty SelectedKey becomes the
                // "%" key.
                if (ViewModel.BusinessObjectMode is BusinessObjectMode.Any or BusinessObjectMode.Specific)
                    jobParameters = new ExportEntityExport
                    {
                        Action = "ExportByEntityID",
                        EntityID = entity.EntityID,
                        EntityName = entity.Name,
                        Key = string.IsNullOrEmpty(ViewModel.SelectedKey) ? "%" : ViewModel.SelectedKey!,
                        Limit = ViewModel.Limit,
                        Mode = ExportImportMode.ReadOnly,
                        ProfilingLevel = ProfilingLevel.Disabled,
                        FastTrack = false,
                    };
                else
                {
                    jobParameters = new ExportEntityExport
                    {
                        Action = "ExportByEvent",
                        Limit = ViewModel.Limit
                    };
                    var events = jobParameters.AddEntityEvents(entity.EntityID, entity.Name);
                    var evt = ViewModel.SelectedEvent;
                    // An empty EventID marks a system event, added by label and message only; any
                    // other id is added as a user event.
                    if (evt.EventID == Guid.Empty)
                    {
                        events.AddSystemEvent(evt.EngineLabel, evt.Message);
                    }
                    else
                    {
                        events.AddUserEvent(evt.EngineLabel, evt.EventID, evt.Message);
                    }
                }
            }
            else
            {
                // No business object selected means the item-set branch, which requires
                // SelectedItemSet to be set.
                header = "ItemSet";
                jobParameters = new ExportEntityExport
                {
                    Action = "ExportItemSet",
                    Source = ViewModel.SelectedItemSet!.Source,
                    SetId = ViewModel.SelectedItemSet.SetID
                };
            }

            _jobInstanceId = await _apiClient.CreateDebugJobAsync(ViewModel.SelectedTrack.TrackID, jobParameters, header, _cts.Token);
            return true;
        }

        private async Task<bool> CreateImportJob()
        {
            var entity = ViewModel.SelectedBusinessObject;
            var entityName = entity?.Name;
            ImportEntityImport jobParameters;
            string header;
            if (entity != null)
            {
                header = $"{entityName} [debug]";
                // Same mode routing and "%" key default as the export job, but the entity is
                // attached through AddEntity and descendants are excluded.
                if (ViewModel.BusinessObjectMode is BusinessObjectMode.Any or BusinessObjectMode.Specific)
                {
                    jobParameters = new ImportEntityImport
                    {
                        Action = "ImportByEntityID",
                        Key = string.IsNullOrEmpty(ViewModel.SelectedKey) ? "%" : ViewModel.SelectedKey!,
                        Limit = ViewModel.Limit,
                        IncludeDescendants = false,
                        Mode = ExportImportMode.ReadOnly,
                        ProfilingLevel = ProfilingLevel.Disabled,
                    };
                    jobParameters.AddEntity(entity.EntityID, entityName!);
                }
                else
                {
                    jobParameters = new ImportEntityImport
                    {
                        Action = "ImportByEvent",
                        Limit = ViewModel.Limit,
                        IncludeDescendants = false,
                    };
                    var events = jobParameters.AddEntityEvents(entity.EntityID, entity.Name);
                    var evt = ViewModel.SelectedEvent;
                    if (evt.EventID == Guid.Empty)
                    {
                        events.AddSystemEvent(evt.EngineLabel, evt.Message);
                    }
                    else
                    {
                        events.AddUserEvent(evt.EngineLabel, evt.EventID, evt.Message);
                    }
                }
            }
            else
            {
                header = "ItemSet";
                jobParameters = new ImportEntityImport
                {
                    Action = "ImportByItemSet",
                    IncludeDescendants = false
                };
                // Item sets are attached through AddSet rather than set as properties as in the
                // export job.
                jobParameters.AddSet(ViewModel.SelectedItemSet!.SetID, ViewModel.SelectedItemSet.Source);
            }

            _jobInstanceId = await _apiClient.CreateDebugJobAsync(ViewModel.SelectedTrack.TrackID, jobParameters, header, _cts.Token);
            return true;
        }

        private async Task<bool> LaunchJob()
        {
            ViewModel.Status = "Configuring local debug session";
            var startInfo = new ProcessStartInfo
            {
                Arguments = $"runjob {ViewModel.SelectedTrack.TrackID:D} {_jobInstanceId} {Boolean.TrueString}",
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = _runTimeFolder,
                FileName = _exeFile,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };

            _logger.LogInformation("Command line: " + _exeFile + " " + startInfo.Arguments);
            var prc = new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };
            // Redirected stdout lines go to the information log and stderr lines to the error log;
            // a null Data marks end of stream and is skipped.
            prc.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    _logger.LogInformation(e.Data);
                }
            };
            prc.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    _logger.LogError(e.Data);
                }
            };

            try
            {
                prc.Start();
                // The asynchronous line reads must begin after Start. The method returns as soon
                // as the process starts and does not wait for it to exit.
                prc.BeginErrorReadLine();
                prc.BeginOutputReadLine();
                var successMessage = $"Job process launched, id {prc.Id}";
                ViewModel.Status = successMessage;
                Console.WriteLine(successMessage);
                return true;
            }
            catch (Exception ex)
            {
                // A start failure logs the file name, arguments, working directory and exception
                // report, and returns false so Start does not shut the application down.
                ViewModel.Status = "An error occurred. Please see the output window for details";
                var sb = new StringBuilder();
                sb.AppendLine("Error starting job process");
                sb.AppendLine($"- FileName: {startInfo.FileName}");
                sb.AppendLine($"- Arguments: {startInfo.Arguments}");
                sb.AppendLine($"- Working Directory: {startInfo.WorkingDirectory}");
                sb.AppendLine();
                sb.AppendLine(ex.Report());
                _logger.LogError(sb.ToString());
                return false;
            }
        }

        /// <summary>
        /// When idle, this closes the application. During a run it asks for confirmation and
        /// signals the token; the pending token-aware call then throws and Start's cancellation
        /// handler resets the view.
        /// </summary>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsIdle)
            {
                Application.Current.Shutdown();
            }
            else if (MessageBoxResult.Yes == MessageBox.Show("Cancel local debug?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question))
            {
                _cts.Cancel();
            }
        }
    }
}
