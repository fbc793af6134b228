/*
 * Fetches notifications and ads from the server and decides whether any notification is unseen.
 * Both fetches block on the HTTP call. FetchAds returns null on any failure, while
 * FetchNotifications returns an empty list. HasNewNotif compares notification ids with the
 * comma-separated id list stored in Settings.Default.Notification.
 */
using System;
using System.Collections.Generic;
using Belvenix.Services;
using System.Net.Http;
using Belvenix.Exceptions;
using Belvenix.Utils;
using Newtonsoft.Json;
using Belvenix.Properties;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Belvenix.Singleton;
using System.Linq;

namespace Belvenix.Models
{
    public class NotificationUtils
    {
        private static SingletonNetwork httpClient = SingletonNetwork.Instance;

        public class NotifData
        {
            public int id { get; set; }
            public string created_at { get; set; }
            public string title { get; set; }
            public string content { get; set; }
            public bool new_notif { get; set; }
        }
        /// <summary>
        /// Returns true if any notification id is missing from the stored list. For example, a
        /// stored "3,5" with ids 3, 5 and 7 gives true. An empty list gives false, and any
        /// exception, such as a null setting or list, also gives false.
        /// </summary>
        public static bool HasNewNotif(List<NotifData> notifs)
        {
            try
            {
                List<string> FlagsNew = (Settings.Default.Notification as string).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                for (int i = 0; i < notifs.Count; i++)
                {
                    if (!FlagsNew.Contains(notifs[i].id.ToString()))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Any failure, whether a transport error, a failing status or bad JSON, is logged and
        /// yields null. Callers must therefore check for null before using the result.
        /// </summary>
        public List<adsDic> FetchAds()
        {
            try
            {
                HttpResponseMessage response;
                try
                {
                    response = httpClient.GetAsync("/api/ads/").GetAwaiter().GetResult();
                }
                catch (HttpRequestException ex)
                {
                    ServiceAddInReporter.Instance.makeLog("NotificationUtils:FetchAds", ex);
                    throw ex;
                }
                string responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }
                // The JSON is read as a collection and then copied into a plain List.
                ObservableCollection<adsDic> result = (ObservableCollection<adsDic>)JsonConvert.DeserializeObject(responseString, typeof(ObservableCollection<adsDic>));
                return result.ToList();
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("NotificationUtils:FetchAds", ex);
                return null;
            }
        }


        /// <summary>
        /// The request is waited on with GetResult, so the calling thread blocks until the response
        /// arrives. Every failure is turned into an empty list without logging.
        /// </summary>
        public static async Task<List<NotifData>> FetchNotifications()
        {
            try
            {
                HttpResponseMessage response;
                try
                {
                    response = httpClient.GetAsync("/api/notification/").GetAwaiter().GetResult();
                }
                catch (HttpRequestException ex)
                {
                    throw ex;
                }

                string responseString = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }
                ObservableCollection<NotifData> Notifs = (ObservableCollection<NotifData>)JsonConvert.DeserializeObject(responseString, typeof(ObservableCollection<NotifData>));
                return Notifs.ToList();
            }
            catch (Exception ex)
            {
                return new List<NotifData>();
            }
        }
    }
}
