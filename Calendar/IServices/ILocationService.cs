/*
 * Gets the device's current position, asynchronously, as a Xamarin.Essentials Location.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Calendar.IServices
{
    public interface ILocationService
    {
        Task<Location> GetCurrentPosition();
    }
}
