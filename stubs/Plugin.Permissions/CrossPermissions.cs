// Stand-in for the Plugin.Permissions package (not served here): the device's answer to every
// permission check or request is one settable status, Granted unless the host or tests set another.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown,
    }
}

namespace Plugin.Permissions
{
    /// <summary>Names a permission for the generic calls.</summary>
    public class BasePermission
    {
    }

    public class LocationWhenInUsePermission : BasePermission
    {
    }

    public interface IPermissions
    {
        /// <summary>Stand-in knob: what both calls return.</summary>
        PermissionStatus Status { get; set; }

        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();

        /// <summary>Returns what the user "answers": the same Status.</summary>
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new FakePermissions();
    }

    public class FakePermissions : IPermissions
    {
        public PermissionStatus Status { get; set; } = PermissionStatus.Granted;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(Status);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => Task.FromResult(Status);
    }
}
