using SelvaVex.Migration.Shared.DTO.Director.Track.Execution;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelItemSet
{
    private readonly ItemSetRow _row;

    public ViewModelItemSet(ItemSetRow row)
    {
        _row = row;
    }

    public int SetID => _row.SetID;

    public string Source => _row.Source;

    public override string ToString() => $"{_row.SetID} {_row.Type} from {_row.Source}, {_row.ItemCount} items ({_row.OrderDate:g})";
}
