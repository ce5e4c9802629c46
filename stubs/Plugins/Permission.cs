// Stand-in for the Permissions plugin's permission kinds that the app names.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Location,
        Phone,
        Storage
    }
}
