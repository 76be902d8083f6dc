/*
 * Async GET and POST calls to a uri that return typed results, with an optional auth token.
 */
using System.Threading.Tasks;

namespace Calendar.IServices
{
    public interface IRequestService
    {
        Task<T> GetRequest<T>(string uri, string authToken = "");
        Task<TR> PostAsync<T, TR>(string uri, T data);
        Task<T> PostAsync<T>(string uri, T data, string authToken = "");
    }
}
