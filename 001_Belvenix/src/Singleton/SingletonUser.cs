/*
 * Holds one shared user session for the add-in. The JWT lives in persisted settings, and assigning
 * Token also rewrites the Authorization header of the shared SingletonNetwork client, so every
 * later request through that client carries it. LoginINoor sets the token and then calls
 * FetchUserInfo, which reads /users/info/ and copies the returned fields onto the current object.
 * VerifyToken, GetDocumentID and VerifyDocumentID go through the same client and log failures with
 * ServiceAddInReporter. Depending on the method, a failure is thrown as HttpResponseException,
 * returned as false, or returned as a negative sentinel. Signout clears the token first, which can
 * raise HandleEmptyToken.
 */
using Newtonsoft.Json;
using Belvenix.Exceptions;
using Belvenix.Properties;
using Belvenix.Services;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Belvenix.Singleton
{
    internal class SingletonUser
    {
        /// <summary>
        /// Raised only from the Token setter, when an empty string is assigned and the stored token
        /// was different. Assigning an empty token a second time therefore does not raise it again.
        /// </summary>
        public delegate void EmptyToken();
        public static event EmptyToken HandleEmptyToken;

        #region SingletonSection
        private static SingletonUser instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Created lazily on first access. Every access takes padlock, so two threads cannot create
        /// two instances.
        /// </summary>
        public static SingletonUser Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SingletonUser();
                    }
                    return instance;
                }
            }
        }
        #endregion SingletonSection

        public int ID { set; get; }
        public string First_name { set; get; }
        public string Last_name { set; get; }
        public string Email { set; get; }
        public string Username { set; get; }
        public string Password { set; get; }
        /// <summary>
        /// There is no backing field: the value lives in settings through SingletonGlobal. Every
        /// SingletonUser object, including ones made by GetUser, therefore sees the same token.
        /// </summary>
        public string Token
        {
            set { 
                // Read before saving, because the comparison below needs the value as it was
                // before this assignment.
                string prevValue = SingletonGlobal.GetJwtToken();
                SingletonGlobal.SaveJwtToken(value);
                if (value == "")
                {
                    // An empty token keeps an Authorization header with the scheme "empty" rather
                    // than removing the header.
                    SingletonNetwork.Instance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("empty", value);
                    if (value != prevValue)
                    {
                        HandleEmptyToken?.Invoke();
                    }
                }
                else
                    SingletonNetwork.Instance.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", value);
            }
            get
            {
                return SingletonGlobal.GetJwtToken();
            }
        }
        public object Inoor_data { set; get; }

        /// <summary>
        /// Returns FetchUserInfo's result: true on success, or null when the request threw
        /// HttpRequestException. Any other exception, including HttpResponseException for a
        /// non-success status, becomes false. The token stays stored even when the fetch fails.
        /// </summary>
        public async Task<bool?> LoginINoor(string id)
        {
            try
            {
                Token = id;
                var status = await FetchUserInfo();
                return status;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the profile request with whatever Authorization header the Token setter last set.
        /// It returns true on a success status, logs and returns null when GetAsync throws
        /// HttpRequestException, and throws HttpResponseException carrying the body for any other
        /// status.
        /// </summary>
        public async Task<bool?> FetchUserInfo()
        {
            HttpResponseMessage response = null;
            try
            {
                response = await SingletonNetwork.Instance.GetAsync("/users/info/");
            }
            catch (HttpRequestException ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonUser:FetchUserInfo", ex);
                if (response != null)
                {
                    throw ex;
                }
                else
                    return null;
            }

            var responseString = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpResponseException(responseString);
            }
            else
            {
                // Deserializes into a separate object and copies its fields onto this one, so
                // whoever holds Instance sees the new values on the same object.
                var user = (SingletonUser)JsonConvert.DeserializeObject(responseString, typeof(SingletonUser));
                ID = user.ID;
                First_name = user.First_name;
                Last_name = user.Last_name;
                Email = user.Email;
                Username = user.Username;
                Password = user.Password;
                Inoor_data = user.Inoor_data;
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Fills a new object rather than Instance. Because Token reads the shared stored JWT, the
        /// request uses the same credentials. The result of FetchUserInfo is not checked, so a null
        /// result leaves ID at 0 and the strings null.
        /// </summary>
        public static async Task<SingletonUser> GetUser()
        {
            SingletonUser user = new SingletonUser();
            await user.FetchUserInfo();
            return user;
        }

        /// <summary>
        /// Posts the stored token and returns the status code only on success. Any failure,
        /// including a non-success status, is logged with forceLog and rethrown as a bare
        /// HttpResponseException, so callers do not see the original exception type.
        /// </summary>
        public async Task<HttpStatusCode> VerifyToken()
        {
            var data = new
            {
                token = Token
            };

            try
            {
                HttpResponseMessage response;

                try
                {
                    response = await SingletonNetwork.Instance.Post("/api-token-verify/", data);
                }
                catch (HttpRequestException ex)
                {
                    ServiceAddInReporter.Instance.makeLog("SingletonUser:VerifyToken", ex, forceLog: true);

                    throw ex;
                }

                var responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }

                return response.StatusCode;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonUser:VerifyToken:All", ex, forceLog: true);
                // Logs only the token's length, or 0 when it is null, not the token itself.
                ServiceAddInReporter.Instance.makeLog("SingletonUser:VerifyToken:TokenLength:" + (Token ?? "").Length, forceLog: true);
                throw new HttpResponseException();
            }
        }

        /// <summary>
        /// Posts an empty object and returns the document_id from the reply. A non-positive id
        /// becomes -100. Every failure (network, non-success status, a body that does not
        /// deserialize) is logged and becomes -200, so callers can tell the cases apart without
        /// catching.
        /// </summary>
        public async Task<int> GetDocumentID()
        {
            var data = new { };

            try
            {
                HttpResponseMessage response;

                try
                {
                    response = await SingletonNetwork.Instance.Post("/api/documents/", data);
                }
                catch (HttpRequestException ex)
                {
                    ServiceAddInReporter.Instance.makeLog("SingletonUser:GetDocumentID", ex, forceLog: true);

                    throw ex;
                }

                var responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }

                var jsonObject = ((DocumentIDResponse)JsonConvert.DeserializeObject(responseString, typeof(DocumentIDResponse))).document_id;

                // A reply without document_id deserializes to 0, so for example {"message":"x"}
                // returns -100.
                if (jsonObject <= 0)
                {
                    return -100;
                }
                else
                {
                    return jsonObject;
                }
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonUser:GetDocumentID:All", ex, forceLog: true);
                return -200;
            }
        }

        /// <summary>
        /// Returns true for a success status and false for any other status, with no log entry; for
        /// example, a 404 simply returns false. Only an exception while sending or reading is
        /// logged and rethrown as HttpResponseException.
        /// </summary>
        public async Task<bool> VerifyDocumentID(int documentID)
        {
            try
            {
                HttpResponseMessage response;

                try
                {
                    response = await SingletonNetwork.Instance.GetAsync($"/api/documents/{documentID}/");
                }
                catch (HttpRequestException ex)
                {
                    ServiceAddInReporter.Instance.makeLog("SingletonUser:VerifyDocumentID", ex, forceLog: true);

                    throw ex;
                }

                var responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonUser:VerifyDocumentID:All", ex, forceLog: true);
                throw new HttpResponseException();
            }
        }

        /// <summary>
        /// The token is cleared before the profile fields, so HandleEmptyToken subscribers run
        /// while ID and the name fields still hold the old values.
        /// </summary>
        public void Signout()
        {
            Token = "";
            ID = 0;
            Username = "";
            Password = "";
            First_name = "";
            Last_name = "";
            Email = "";
        }
    }

    /// <summary>
    /// Shape of the JSON that GetDocumentID reads. A missing document_id stays 0.
    /// </summary>
    public class DocumentIDResponse
    {
        public int document_id { set; get; }
        public string message { set; get; }
    }
}
