/*
 * Declares key-value settings storage for bool and string values: read with a default fallback,
 * add or update, and remove by key.
 */
namespace GarroVia.Core.Services.Settings
{
    public interface ISettingsServiceImplementation
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, string value);
        void Remove(string key);
    }
}
