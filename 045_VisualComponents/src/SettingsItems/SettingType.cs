namespace VisualComponents.SettingsItems
{
    public enum SettingType
    {
        Boolean, Enumeration, Numeric, String, IPAddress, DateTime, CheckBox
    }
}
