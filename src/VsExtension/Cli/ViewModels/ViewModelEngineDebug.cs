using System.Collections.ObjectModel;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelEngineDebug : StatusViewModel
{
    private EngineCode _engineCode;
    private ObservableCollection<ViewModelTrack> _tracks = [];
    private ViewModelTrack _selectedTrack = null!;
    private ObservableCollection<ViewModelBusinessObject> _businessObjects = [];
    private ViewModelBusinessObject? _selectedBusinessObject;
    private BusinessObjectMode? _businessObjectMode;
    private string? _selectedKey;
    private int? _limit;
    private ObservableCollection<ViewModelEvent> _events = [];
    private ViewModelEvent _selectedEvent = null!;
    private ObservableCollection<ViewModelItemSet> _itemSets = [];
    private ViewModelItemSet? _selectedItemSet;
    private bool _isIdle = true;

    public EngineCode EngineCode { get => _engineCode; set => SetField(ref _engineCode, value); }

    public ObservableCollection<ViewModelTrack> Tracks { get => _tracks; set => SetField(ref _tracks, value); }

    public ViewModelTrack SelectedTrack { get => _selectedTrack; set => SetField(ref _selectedTrack, value); }

    public ObservableCollection<ViewModelBusinessObject> BusinessObjects { get => _businessObjects; set => SetField(ref _businessObjects, value); }

    public ViewModelBusinessObject? SelectedBusinessObject { get => _selectedBusinessObject; set => SetField(ref _selectedBusinessObject, value); }

    public BusinessObjectMode? BusinessObjectMode { get => _businessObjectMode; set => SetField(ref _businessObjectMode, value); }

    public string? SelectedKey { get => _selectedKey; set => SetField(ref _selectedKey, value); }

    public int? Limit { get => _limit; set => SetField(ref _limit, value); }

    public ObservableCollection<ViewModelEvent> Events { get => _events; set => SetField(ref _events, value); }

    public ViewModelEvent SelectedEvent { get => _selectedEvent; set => SetField(ref _selectedEvent, value); }

    public ObservableCollection<ViewModelItemSet> ItemSets { get => _itemSets; set => SetField(ref _itemSets, value); }

    public ViewModelItemSet? SelectedItemSet { get => _selectedItemSet; set => SetField(ref _selectedItemSet, value); }

    /// <summary>
    /// True until Start is pressed, and again once the run has ended.
    /// </summary>
    public bool IsIdle { get => _isIdle; set => SetField(ref _isIdle, value); }
}
