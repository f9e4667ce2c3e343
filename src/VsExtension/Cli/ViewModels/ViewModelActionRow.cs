using SelvaVex.Migration.Shared.DTO.Director.Track.Administration;

namespace SelvaVex.VsExtension.Cli.ViewModels;

/// <summary>
/// One action of a setup preview, as the preview lists show it.
/// </summary>
public class ViewModelActionRow
{
    private readonly DatabaseActionRow _row;

    public ViewModelActionRow(DatabaseActionRow row)
    {
        _row = row;
    }

    public override string ToString() => $"{_row.ObjectType} {_row.DisplayName}: {_row.Action}";
}
