// Stand-in for the Permissions plugin (Plugin.Permissions): a permission is Unknown until the
// app asks for it, and asking grants it, as a user who taps Allow.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class CrossPermissions
    {
        private readonly Dictionary<Permission, PermissionStatus> granted = new Dictionary<Permission, PermissionStatus>();

        public static CrossPermissions Current { get; } = new CrossPermissions();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (granted)
            {
                return Task.FromResult(granted.TryGetValue(permission, out PermissionStatus status) ? status : PermissionStatus.Unknown);
            }
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            lock (granted)
            {
                foreach (Permission permission in permissions)
                {
                    granted[permission] = PermissionStatus.Granted;
                }
                return Task.FromResult(new Dictionary<Permission, PermissionStatus>(granted));
            }
        }

        /// <summary>
        /// The phone's settings screen is not here; nothing opens.
        /// </summary>
        public bool OpenAppSettings()
        {
            return false;
        }
    }
}
