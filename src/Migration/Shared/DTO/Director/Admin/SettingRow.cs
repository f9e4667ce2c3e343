/*
 * Describes one named setting with an optional SettingType and its value as text.
 */
using SelvaVex.Director;

namespace SelvaVex.Migration.Shared.DTO.Director.Admin
{
    public class SettingRow
    {
        public string Name { get; set; } = null!;

        public SettingType? Type { get; set; }

        public string Value { get; set; } = null!;
    }
}
