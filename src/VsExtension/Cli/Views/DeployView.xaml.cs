/*
 * Drives a deployment from the command-line extension's WPF view: it loads the engine's tracks,
 * zips the build output, uploads it and deploys it, then optionally restarts tracks and runs setup
 * jobs before shutting the application down. LoadDataAsync must finish before Deploy is enabled,
 * because it fills ViewModel.Tracks and opens the SignalR hubs. Two kinds of hub callbacks write
 * into the same ViewModelTrack objects that ProcessTracksAsync and Deploy poll. OnDirectorHubPulse
 * updates ProcessState, which the restart loops wait on. OnJobListHubPulse clears InProgress,
 * which the final wait loop in Deploy watches. One CancellationTokenSource per Deploy run is
 * shared by every step and by the Cancel button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SelvaVex.Director;
using SelvaVex.Migration.Shared.DTO.Director.Track.Execution;
using SelvaVex.Migration.Shared.DTO.Director.VS;
using SelvaVex.Portal.DTO.Director;
using SelvaVex.SignalR;
using SelvaVex.VsExtension.Cli.Services;
using SelvaVex.VsExtension.Cli.ViewModels;

namespace SelvaVex.VsExtension.Cli.Views;

public partial class DeployView : UserControl
{
    private readonly ILogger<DeployView> _logger;
    private readonly ApiClient _apiClient;
    private readonly FileApiClient _fileApiClient;
    private readonly Guid _engineID;
    private readonly string _outputFolder;
    private readonly AuthenticationService _authenticationService;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Created anew at the start of each Deploy run; Cancel signals it to stop uploads, API calls
    /// and polling delays.
    /// </summary>
    private CancellationTokenSource _cts;
    private ViewModelEngineDeployment ViewModel { get; set; }

    /// <summary>
    /// Keeps every opened hub connection referenced for the lifetime of the view.
    /// </summary>
    private List<RetryingHubConnection> _hubs = [];

    public DeployView(
        ILogger<DeployView> logger,
        ViewModelEngineDeployment viewModel,
        LaunchOptions launchOptions,
        ApiClient apiClient,
        FileApiClient fileApiClient,
        AuthenticationService authenticationService,
        IServiceProvider sp)
    {
        InitializeComponent();
        ViewModel = viewModel;
        _engineID = launchOptions.EngineID;
        _outputFolder = launchOptions.BuildOutput;
        _logger = logger;
        _apiClient = apiClient;
        _fileApiClient = fileApiClient;
        _authenticationService = authenticationService;
        _sp = sp;

        _btnDeploy.Click += Deploy;
        _btnCancel.Click += Cancel;

        // Stays disabled until LoadDataAsync has the tracks and hubs ready.
        _btnDeploy.IsEnabled = false;
    }

    public async Task LoadDataAsync()
    {
        EngineDeployment deployments = await _apiClient.GetDeployedInstancesAsync(_engineID);
        ViewModel.EngineCode = deployments.Engine?.Code ?? default;
        // A missing track list becomes an empty collection, so later code sees no tracks rather
        // than null.
        ViewModel.Tracks = new(deployments.Tracks?.Select(track => new ViewModelTrack(track)) ?? Enumerable.Empty<ViewModelTrack>());
        // DataContext is set only after EngineCode and Tracks are filled, so bindings start with
        // loaded data.
        DataContext = ViewModel;

        if (ViewModel.Tracks?.Any() == true)
        {
            await InitializeHubsAsync();
        }

        _btnDeploy.IsEnabled = true;
    }

    /// <summary>
    /// Opens one director pulse hub shared by all tracks, plus one job list hub per track whose
    /// query string carries that track's ID. A connection is requested from the container again for
    /// each track, and every one is added to _hubs.
    /// </summary>
    private async Task InitializeHubsAsync()
    {
        LaunchOptions launchOptions = _sp.GetRequiredService<LaunchOptions>();
        RetryingHubConnection hubConnection = _sp.GetRequiredService<RetryingHubConnection>();

        await hubConnection.OnInitializedAsync<DirectorMasterPulse>(
            hostAddress: new Uri(launchOptions.ConnectionOptions.PortalUrl, "hubs/directorpulse"),
            "SetMasterPulse",
            OnDirectorHubPulse,
            () =>
            {
                return Task.FromResult(_authenticationService.GetAccessToken());
            });
        _hubs.Add(hubConnection);

        foreach (ViewModelTrack track in ViewModel.Tracks)
        {
            hubConnection = _sp.GetRequiredService<RetryingHubConnection>();

            await hubConnection.OnInitializedAsync<JobListUpdateResponse>(
            hostAddress: new Uri(launchOptions.ConnectionOptions.PortalUrl, $"hubs/joblist?trackID={track.TrackID}"),
            "SendUpdate",
            response => OnJobListHubPulse(track.TrackID, response),
            getAccessToken: () =>
            {
                return Task.FromResult(_authenticationService.GetAccessToken());
            });
            _hubs.Add(hubConnection);
        }
    }

    private void Cancel(object sender, RoutedEventArgs e)
    {
        // While idle there is nothing to cancel, so the button closes the application; during a
        // run it asks for confirmation and then cancels the token.
        if (ViewModel.IsIdle)
        {
            Application.Current.Shutdown();
        }
        else if (MessageBoxResult.Yes == MessageBox.Show("Cancel deployment?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question))
        {
            _cts.Cancel();
        }
    }

    /// <summary>
    /// async void because it is a click handler; every exception is caught here, since none could
    /// reach a caller.
    /// </summary>
    private async void Deploy(object sender, RoutedEventArgs e)
    {
        string zipFile = string.Empty;
        try
        {
            _cts = new CancellationTokenSource();

            ViewModel.IsIdle = false;
            // IsIdle false switches Cancel from quitting to cancelling.
            ViewModel.Status = "Deploying";

            zipFile = CreateZip();
            string remoteFile = await _fileApiClient.UploadZipAsync(zipFile, _cts.Token);
            await _apiClient.DeployEngineFilesAsync(remoteFile, _engineID, _cts.Token);
            ViewModel.Status = "Deployed successfully to remote location";

            if (ViewModel.Tracks?.Any() == true)
            {
                // Tracks with a setup job stay InProgress after ProcessTracksAsync returns; this
                // loop polls once a second until the job list hub reports each one Completed or
                // Failed.
                await ProcessTracksAsync(ViewModel.Tracks);

                while (ViewModel.Tracks.Any(x => x.InProgress) && !_cts.IsCancellationRequested)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1d));
                }
            }

            _lblClosing.Visibility = Visibility.Visible;
            _btnCancel.Visibility = Visibility.Collapsed;
            _btnDeploy.Visibility = Visibility.Collapsed;
            // Counts down "Closing in 3", "2", "1" at one-second steps, so shutdown comes about
            // three seconds after success.
            int wait = 3;
            while (wait > 0)
            {
                ViewModel.ClosingMessage = $"Closing in {wait}";
                await Task.Delay(TimeSpan.FromSeconds(1d));
                wait--;
            }
            Application.Current.Shutdown();
        }
        catch (TaskCanceledException)
        {
            ViewModel.Status = "Deploy was cancelled";
            if (ViewModel.Tracks?.Any() == true)
            {
                foreach (ViewModelTrack track in ViewModel.Tracks)
                {
                    track.TrackStatus = string.Empty;
                    track.InProgress = false;
                }
            }
        }
        catch (Exception ex)
        {
            string errorMessage = "An error occurred during deployment";
            _logger.LogError(ex, errorMessage);
            ViewModel.Status = errorMessage;
            if (ViewModel.Tracks?.Any() == true)
            {
                foreach (ViewModelTrack track in ViewModel.Tracks)
                {
                    track.InProgress = false;
                }
            }
        }
        finally
        {
            // Runs on success, cancellation and failure alike, so the temporary zip is removed and
            // the view returns to idle.
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }
            ViewModel.IsIdle = true;
        }
    }

    private string CreateZip()
    {
        // A new GUID per call keeps zip names unique in the shared temp folder.
        string zipFile = Path.Combine(Path.GetTempPath(), $"SelvaVex.Deploy.{Guid.NewGuid():D}.zip");
        System.IO.Compression.ZipFile.CreateFromDirectory(_outputFolder, zipFile);
        return zipFile;
    }


    /// <summary>
    /// Copies each track's ProcessState from the pulse; tracks missing from the pulse keep their
    /// previous state.
    /// </summary>
    private void OnDirectorHubPulse(DirectorMasterPulse masterPulse)
    {
        foreach (ViewModelTrack vmTrack in ViewModel.Tracks)
        {
            Track? track = masterPulse.Tracks.FirstOrDefault(t => t.TrackID == vmTrack.TrackID);
            if (track is null)
            {
                continue;
            }
            vmTrack.ProcessState = track.ProcessState;
        }
    }

    /// <summary>
    /// Reads only the first updated row. For example, a row named "Setup" with state Completed
    /// gives "Setup Completed" and ends InProgress; any state other than Completed or Failed leaves
    /// both values as they were.
    /// </summary>
    private void OnJobListHubPulse(Guid trackID, JobListUpdateResponse jobListUpdateResponse)
    {
        JobUpdateRow update = jobListUpdateResponse.UpdatedJobList.First();
        ViewModelTrack track = ViewModel.Tracks.First(t => t.TrackID == trackID);
        (track.TrackStatus, track.InProgress) = (JobStateCode)update.JobStateNum!.Value switch
        {
            JobStateCode.Completed => ($"{update.Name} Completed", false),
            JobStateCode.Failed => ($"{update.Name} Failed", false),
            _ => (track.TrackStatus, track.InProgress)
        };
    }

    /// <summary>
    /// Handles tracks one after another, each restart and setup finishing before the next track
    /// starts.
    /// </summary>
    private async Task ProcessTracksAsync(ObservableCollection<ViewModelTrack> tracks)
    {
        foreach (ViewModelTrack track in tracks)
        {
            track.TrackStatus = string.Empty;
            track.InProgress = true;

            if (track.PerformRestart)
            {
                // Only a running track is asked to stop; the following loops then wait, one second
                // per check, for the hub to report Stopped and then Running.
                if (track.ProcessState == ProcessState.Running)
                {
                    track.TrackStatus = "Stopping track";
                    await _apiClient.RequestStopProcessAsync(track.TrackID, _cts.Token);
                }
                while (track.ProcessState != ProcessState.Stopped)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1d), _cts.Token);
                }
                track.TrackStatus = "Starting track";
                await _apiClient.RequestStartProcessAsync(track.TrackID, _cts.Token);
                while (track.ProcessState != ProcessState.Running)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1d), _cts.Token);
                }
                track.TrackStatus = "Track started";
            }
            if (track.PerformSetup)
            {
                track.TrackStatus = "Initiating setup";
                // InvokeAsync returns an operation wrapping the async lambda's Task; awaiting
                // twice waits for the lambda's own completion, including the setup dialog and job
                // submission.
                await await Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    (bool isExport, bool isImport) = ViewModel.EngineCode switch
                    {
                        EngineCode.FSM => (true, false),
                        EngineCode.SUO => (false, true),
                        _ => (false, false)
                    };
                    SetupWindow setupWindow = _sp.GetRequiredService<SetupWindow>();
                    if (FindParentWindow(this) is Window window)
                    {
                        setupWindow.Owner = window;
                    }
                    bool hasData = await setupWindow.LoadAsync(track.TrackID, isExport, isImport);
                    bool waitForDebug = false;
                    // When LoadAsync reports nothing awaiting acceptance, the dialog is skipped
                    // and the job is submitted with waitForDebug false; otherwise only a true
                    // dialog result submits it.
                    if (!hasData || setupWindow.ShowDialog(out waitForDebug) is true)
                    {
                        await _apiClient.SubmitSetupJobAsync(track.TrackID, ViewModel.EngineCode, waitForDebug, _cts.Token);
                        track.TrackStatus = "Setup running";
                    }
                    else
                    {
                        track.TrackStatus = "Setup cancelled";
                        // A cancelled setup ends this track's progress so the final wait in Deploy
                        // does not hang on it.
                        track.InProgress = false;
                    }
                });               
            }
            else
            {
                // Without setup there is no job to await, so the track is done here.
                track.InProgress = false;
            }
        }
    }

    /// <summary>
    /// Walks up the visual tree until it meets a Window; returns null when the control is not
    /// hosted in one.
    /// </summary>
    private Window? FindParentWindow(DependencyObject child)
    {
        DependencyObject? parent = System.Windows.Media.VisualTreeHelper.GetParent(child);

        while (parent != null && !(parent is Window))
            parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);

        return parent as Window;
    }
}
