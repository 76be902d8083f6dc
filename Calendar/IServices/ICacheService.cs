/*
 * Async cache keyed by name: read, store or remove a typed value.
 */
using System.Threading.Tasks;

namespace Calendar.IServices
{
    public interface ICacheService
    {
        Task<T> GetFromCache<T>(string cacheName);
        Task RemoveObjectFromCache(string cacheName);
        Task SetIntoCache<T>(string cacheName, T value);
    }
}
