// Stand-in for Plugin.Permissions: a device on which location is granted and no rationale is
// ever asked for.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Only Unknown and Location exist here; the real enum also has Camera, Storage and others.
    /// </summary>
    public enum Permission
    {
        Unknown,
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; set; } = new GrantedLocationPermissions();
    }

    public class GrantedLocationPermissions : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (Permission permission in permissions)
            {
                results[permission] = StatusOf(permission);
            }

            return Task.FromResult(results);
        }

        private static PermissionStatus StatusOf(Permission permission)
        {
            // Other permissions report Unknown and requests show no prompt, whereas the real
            // plugin asks the operating system.
            return permission == Permission.Location ? PermissionStatus.Granted : PermissionStatus.Unknown;
        }
    }
}
