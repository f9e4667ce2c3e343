using SelvaVex.Migration.Shared.DTO.Director.Track;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelEvent
{
    private readonly EventRow _row;

    public ViewModelEvent(EventRow row)
    {
        _row = row;
    }

    public Guid EventID => _row.EventID;

    public string? EngineLabel => _row.EngineLabel;

    public string? Message => _row.Message;

    public override string ToString() => $"{_row.EntityName}: {_row.EventName} ({_row.Count})";
}
