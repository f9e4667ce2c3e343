using SelvaVex.Migration.Shared.DTO.Director.VS;
using SelvaVex.Portal.DTO.Director;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelTrack : StatusViewModel
{
    private readonly TrackInfo _track;
    private ProcessState? _processState;
    private string _trackStatus = string.Empty;
    private bool _inProgress;
    private bool _performRestart;
    private bool _performSetup;

    public ViewModelTrack(TrackInfo track)
    {
        _track = track;
    }

    public Guid TrackID => _track.TrackID;

    public ProcessState? ProcessState { get => _processState; set => SetField(ref _processState, value); }

    public string TrackStatus { get => _trackStatus; set => SetField(ref _trackStatus, value); }

    public bool InProgress { get => _inProgress; set => SetField(ref _inProgress, value); }

    public bool PerformRestart { get => _performRestart; set => SetField(ref _performRestart, value); }

    public bool PerformSetup { get => _performSetup; set => SetField(ref _performSetup, value); }

    public override string ToString() => $"Track {_track.Number}: {_track.ProjectName} ({_track.Usage}) on {_track.Server}";
}
