/*
 * Reports user choices and ad activity to the backend and fetches the ad list, all through one
 * shared static network client. Accepted suggestions are turned into objects with the fields the
 * favorite-suggestions endpoint receives, and are posted one at a time or as a batch. Ad shows and
 * clicks post only the ad id to their own endpoints. The ad list is fetched synchronously and
 * deserialized into adsDic objects. Failures are caught inside every method: most are logged
 * through ServiceAddInReporter, and FetchAds returns null.
 */
using Newtonsoft.Json;
using Belvenix.Exceptions;
using Belvenix.Services;
using Belvenix.Singleton;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Belvenix.Models
{
    class UserReaction
    {

        /// <summary>
        /// Shared by every method here, including the instance method FetchAds, so all requests go
        /// through the same SingletonNetwork.
        /// </summary>
        private static SingletonNetwork httpClient = SingletonNetwork.Instance;

        /// <summary>
        /// Send Error word that user select from replaces and other data to API Server
        /// </summary>
        /// <param name="error"> origin error that user accept the corrected at belvenix </param>
        /// <param name="selectedSuggestion"> the word that user select from replaces </param>
        /// <param name="postWords"> Words after Error in sentence</param>
        /// <param name="preWords"> Words before Error in sentence </param>
        public static async Task LogFavoriteSuggestion(string error, string selectedSuggestion, List<string> postWords, List<string> preWords, string errorCode, string correctnessType)
        {
            try
            {
                // Only the chosen replacement goes through the global converter. The original
                // error phrase and the token lists are sent unchanged.
                var selectionData = SingletonGlobal.Instance.convertString4Server(selectedSuggestion);

                // These property names are the keys of the posted payload, so renaming one changes
                // what the server receives.
                var data = new
                {
                    zone_phrase = error, 
                    selection = selectionData, 
                    pre_tokens = preWords, 
                    next_tokens = postWords, 
                    error_code = errorCode,
                    correctness_type = correctnessType
                };

                // The returned task is not awaited, so this method finishes as soon as the request
                // has been started.
                var POSTResponseMessage = httpClient.Post("/api/favorite-suggestions/", data, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Batch form of LogFavoriteSuggestion with the same field mapping. A null or empty list
        /// sends nothing, and unlike the single form, failures are logged.
        /// </summary>
        public static async Task LogFavoriteSuggestions(List<FavoriteLogModel> logs)
        {
            try
            {
                if (logs != null && logs.Count > 0)
                {
                    // Builds one array for a single request. For example, two logs produce a
                    // two-element JSON array in one POST, not two POSTs.
                    var data = logs.Select(x => new
                    {
                        zone_phrase = x.Word,
                        selection = SingletonGlobal.Instance.convertString4Server(x.Replace),
                        pre_tokens = x.PrevWords,
                        next_tokens = x.NextWords,
                        error_code = x.Code,
                        correctness_type = x.CorrectnessType
                    }).ToList();

                    var POSTResponseMessage = await httpClient.Post("/api/favorite-suggestions/", data, true);
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog(
                    "UserReaction:LogFavoriteSuggestions", ex, "", "", false);
            }
        }

        public static async Task AdsClick(int adsId)
        {
            try
            {
                List<Dictionary<object, object>> GETResponse = new List<Dictionary<object, object>>();

                var data = new { id_ads = adsId };

                HttpResponseMessage POSTResponseMessage;
                string POSTResponseString;
                try
                {
                    // An HttpRequestException is logged here under the "AdsClick" tag and then
                    // rethrown. The outer catch logs it again under "AdsClick:All".
                    POSTResponseMessage = await httpClient.Post("/api/ads-user-click/", data, true);
                    // The body is read before the status check so that an error response can carry
                    // its text into HttpResponseException.
                    POSTResponseString = await POSTResponseMessage.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException httpReqEx)
                {
                    ServiceAddInReporter.Instance.makeLog("UserReaction:AdsClick", httpReqEx, "", "", false);
                    throw httpReqEx;
                }

                // non-successful response
                if (!POSTResponseMessage.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(POSTResponseString);
                }

                // A body that is not a JSON object throws here and is logged by the outer catch
                // like any other failure.
                var POSTResponse = JsonConvert.DeserializeObject<Dictionary<object, object>>(POSTResponseString);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("UserReaction:AdsClick:All", ex, "", "", false);
            }
        }

        /// <summary>
        /// Same flow as AdsClick, posting the ad id to the show endpoint with its own log tags.
        /// </summary>
        public static async Task AdsShow(int adsId)
        {
            try
            {
                List<Dictionary<object, object>> GETResponse = new List<Dictionary<object, object>>();

                var data = new { id_ads = adsId };

                HttpResponseMessage POSTResponseMessage;
                string POSTResponseString;
                try
                {
                    POSTResponseMessage = await httpClient.Post("/api/ads-user/", data, true);
                    POSTResponseString = await POSTResponseMessage.Content.ReadAsStringAsync();
                }
                catch (HttpRequestException httpReqEx)
                {
                    ServiceAddInReporter.Instance.makeLog("UserReaction:AdsShow", httpReqEx, "", "", false);
                    throw httpReqEx;
                }

                // non-successful response
                if (!POSTResponseMessage.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(POSTResponseString);
                }

                var POSTResponse = JsonConvert.DeserializeObject<Dictionary<object, object>>(POSTResponseString);
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("UserReaction:AdsShow:All", ex, "", "", false);
            }
        }

        /// <summary>
        /// Blocks the calling thread until the response arrives. Any failure, including a
        /// non-success status or bad JSON, is logged and turned into a null return, so callers must
        /// check for null.
        /// </summary>
        public List<adsDic> FetchAds()
        {
            try
            {
                HttpResponseMessage Response;

                try
                {
                    Response = httpClient.GetAsync("/api/ads/").GetAwaiter().GetResult();
                }
                catch (HttpRequestException httpReqEx)
                {
                    ServiceAddInReporter.Instance.makeLog("User:FetchAds", httpReqEx, "", "", false);
                    throw httpReqEx;
                }

                var ResponseStr = Response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // non-successful response
                if (!Response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(ResponseStr);
                }

                // The response must be a JSON array. For example, an array of three ad objects
                // yields a list of three adsDic.
                var list = JsonConvert.DeserializeObject<ObservableCollection<adsDic>>(ResponseStr).ToList();
                return list;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("User:FetchAds:All", ex, "", "", false);
                return null;
            }
        }


    }

    /// <summary>
    /// Newtonsoft fills these public fields by matching the JSON keys id, url_gif and url_ads.
    /// </summary>
    public class adsDic
    {
        public int id;
        public string url_gif;
        public string url_ads;
    }

}
