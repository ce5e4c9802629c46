// Stand-in for the Settings plugin's interface (Plugin.Settings.Abstractions): the members the
// app calls.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool Contains(string key, string fileName = null);
        void Clear(string fileName = null);
    }
}
