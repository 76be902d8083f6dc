using System.Threading.Tasks;

namespace Calendar.IServices
{
    /// <summary>
    /// The iOS head's notification registration.
    /// </summary>
    public interface IPushNotifications
    {
        bool HasNotificationEnabled { get; }
        bool IsRegisteredForRemote { get; }
        Task RegisterForNotifications();
    }
}
