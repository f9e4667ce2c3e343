namespace SelvaVex.Director;

public enum SettingType
{
    Connection
}
