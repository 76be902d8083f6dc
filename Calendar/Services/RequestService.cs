/*
 * Sends GET and POST requests through the shared HttpClient held by TempCacheClass.Instance, and
 * converts JSON bodies with Newtonsoft.Json. GetRequest and the two-type PostAsync never throw: a
 * non-success status or any exception is reported to Crashes.TrackError and becomes default, which
 * is null for the lists and models the data service requests.
 */
using Calendar.Helpers;
using Calendar.IServices;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Calendar.Services
{
    public class RequestService : IRequestService
    {
        public async Task<T> GetRequest<T>(string uri, string authToken = "")
        {

            try
            {
                var jsonResult = string.Empty;
                HttpResponseMessage response = await TempCacheClass.Instance.HttpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {

                    // Nulls and unknown JSON members are ignored, so fields the server adds or
                    // omits do not break deserialization; the POST methods use default settings.
                    var settings = new JsonSerializerSettings()
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        MissingMemberHandling = MissingMemberHandling.Ignore

                    };
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult,settings);
                }

                // Reached only on a non-success status, before the body is read, so the exception
                // message is empty; the catch then turns it into default(T).
                throw new Exception(jsonResult);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return default(T);
            }
        }

        //The POST action basically takes the "T" parameter and sends it to the service... 
        //Once the service processes the POST, you can read the results back from the service as "TR".

        public async Task<TR> PostAsync<T, TR>(string uri, T data)
        {
            // Same flow as GetRequest, but data is serialized as the JSON body and the reply is
            // parsed as TR.
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                HttpResponseMessage response = await TempCacheClass.Instance.HttpClient.PostAsync(uri, content);
                var jsonResult = string.Empty;
                if (response.IsSuccessStatusCode)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<TR>(jsonResult);
                }

                throw new Exception(jsonResult);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return default(TR);
            }



        }

        /// <summary>
        /// Unlike the overload above, this has no try/catch: network errors, a non-success status
        /// and JSON errors reach the caller as exceptions, and the reply is parsed back into T.
        /// </summary>
        public async Task<T> PostAsync<T>(string uri, T data, string authToken = "")
        {


                var content = new StringContent(JsonConvert.SerializeObject(data));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                

                HttpResponseMessage response = await TempCacheClass.Instance.HttpClient.PostAsync(uri, content);
                var jsonResult = string.Empty;
                if (response.IsSuccessStatusCode)
                {
                    jsonResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(jsonResult);
                }

                throw new Exception(jsonResult);

                
            

        }
    }
}
