using System.Collections.ObjectModel;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelEngineDeployment : StatusViewModel
{
    private EngineCode _engineCode;
    private ObservableCollection<ViewModelTrack> _tracks = [];
    private bool _isIdle = true;
    private string _closingMessage = string.Empty;

    public EngineCode EngineCode { get => _engineCode; set => SetField(ref _engineCode, value); }

    public ObservableCollection<ViewModelTrack> Tracks { get => _tracks; set => SetField(ref _tracks, value); }

    /// <summary>
    /// True until a deploy starts, and again once it has ended.
    /// </summary>
    public bool IsIdle { get => _isIdle; set => SetField(ref _isIdle, value); }

    public string ClosingMessage { get => _closingMessage; set => SetField(ref _closingMessage, value); }
}
