using System.Collections.ObjectModel;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelSetup : StatusViewModel
{
    private ObservableCollection<ViewModelActionRow> _sourceActionRows = [];
    private ObservableCollection<ViewModelActionRow> _dataServiceActionRows = [];
    private bool _sourceAccepted;
    private bool _dataServicesAccepted;
    private bool _displaySource;
    private bool _waitForDebug;

    public ObservableCollection<ViewModelActionRow> SourceActionRows { get => _sourceActionRows; set => SetField(ref _sourceActionRows, value); }

    public ObservableCollection<ViewModelActionRow> DataServiceActionRows { get => _dataServiceActionRows; set => SetField(ref _dataServiceActionRows, value); }

    public bool SourceAccepted
    {
        get => _sourceAccepted;
        set
        {
            if (SetField(ref _sourceAccepted, value)) OnPropertyChanged(nameof(Accepted));
        }
    }

    public bool DataServicesAccepted
    {
        get => _dataServicesAccepted;
        set
        {
            if (SetField(ref _dataServicesAccepted, value)) OnPropertyChanged(nameof(Accepted));
        }
    }

    /// <summary>
    /// Both parts of the setup are accepted.
    /// </summary>
    public bool Accepted => SourceAccepted && DataServicesAccepted;

    public bool DisplaySource { get => _displaySource; set => SetField(ref _displaySource, value); }

    public bool WaitForDebug { get => _waitForDebug; set => SetField(ref _waitForDebug, value); }
}
