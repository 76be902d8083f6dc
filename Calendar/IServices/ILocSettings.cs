namespace Calendar.IServices
{
    /// <summary>
    /// Opens the device's location settings; each platform head registers its own.
    /// </summary>
    public interface ILocSettings
    {
        void OpenSettings();
    }
}
