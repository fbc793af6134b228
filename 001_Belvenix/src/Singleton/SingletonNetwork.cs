/*
 * Provides one shared HttpClient for the add-in, configured once when Instance first builds it.
 * Its base address starts at a fixed https host. A tab-separated file on the desktop can redirect
 * that address and set the add-in's login and logging flags. Construction also changes
 * process-wide ServicePointManager options, so they take effect on the first read of Instance.
 * Post, Put and Delete each rewrite the shared DefaultRequestHeaders.Authorization before sending
 * JSON-serialized data, so the header choice of one call stays in force for every later request on
 * the instance, including plain inherited GetAsync calls.
 */
using Newtonsoft.Json;
using Belvenix.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Belvenix.Singleton
{
    /// <summary>
    /// Derives from HttpClient so callers can use the inherited GetAsync and similar methods
    /// directly, alongside the Post, Put and Delete wrappers below.
    /// </summary>
    public sealed class SingletonNetwork : HttpClient
    {
        /// <summary>
        /// Backing field for Instance; it is null until Instance is first read.
        /// </summary>
        public static SingletonNetwork instance = null;
        static readonly object padlock = new object();

        public static SingletonNetwork Instance
        {
            get {
                // The lock makes the null check and creation one step, so concurrent first reads
                // through this property build a single client and run SetSetting's global changes
                // once.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new SingletonNetwork();
                        // Requests on the shared client give up after 45 seconds (0 hours, 0
                        // minutes, 45 seconds) instead of using HttpClient's default timeout.
                        instance.Timeout = new TimeSpan(0,0,45);
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Expected certificate hash, compared byte by byte in ValidateServerCertificate when the
        /// normal TLS checks report errors.
        /// </summary>
        private static readonly byte[] apiCertHash = { 0xFF, 0xFF };

        /// <summary>
        /// Pairs read from the desktop file: the first tab-separated field is the key and the
        /// second is the value.
        /// </summary>
        Dictionary<string, string> localSettings = new Dictionary<string, string>();
        /// <summary>
        /// Runs SetSetting, so the base address and global TLS options are in place before any
        /// request is sent.
        /// </summary>
        public SingletonNetwork()
        {
            SetSetting();
        }

        /// <summary>
        /// Sets the fixed base address first, then lets the desktop file named SKETPGHA override it
        /// and the add-in's login and log flags, and finally sets the TLS options whether or not
        /// the file was read.
        /// </summary>
        public void SetSetting()
        {

            this.BaseAddress = new Uri("https://addin.example/");
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            try
            {
                if (File.Exists( Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)+ "\\SKETPGHA"))
                {
                    string[] lines = File.ReadAllLines(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\SKETPGHA");
                    for (int i = 0; i < lines.Length; i++)
                    {
                        var parts = lines[i].Split('\t');
                        // Lines whose first field contains '#' are skipped, as are lines without a
                        // tab; fields after the second are ignored.
                        if (!parts[0].Contains("#") && parts.Length > 1)
                        {
                            // Dictionary.Add throws on a repeated key, which jumps to the catch
                            // and skips the address and flag steps below.
                            localSettings.Add(parts[0], parts[1]);
                        }
                    }
                    // The address changes only when both base and ip are present, because
                    // UriBuilder takes them as scheme and host. A non-numeric port makes
                    // Convert.ToInt32 throw into the catch.
                    if (localSettings.ContainsKey("base") && localSettings.ContainsKey("ip"))
                    {
                        int port = 80;
                        if (localSettings.ContainsKey("port"))
                        {
                            port = Convert.ToInt32(localSettings["port"]);
                        }
                        UriBuilder newDomain = new UriBuilder(localSettings["base"], localSettings["ip"], port);
                        if (!localSettings.ContainsKey("port"))
                        {
                            newDomain.Port = -1;
                        }
                        this.BaseAddress = newDomain.Uri;
                    }
                    // pdUser alone switches on user/password login. pdPass is optional, and
                    // LoginPass keeps its earlier value when pdPass is absent.
                    if (localSettings.ContainsKey("pdUser"))
                    {
                        BelvenixAddin.LoginUser = localSettings["pdUser"];
                        if (localSettings.ContainsKey("pdPass"))
                            BelvenixAddin.LoginPass = localSettings["pdPass"];
                        BelvenixAddin.LoginWithUserPass = true;
                    }
                    // Only the presence of the log key matters; its value is not read.
                    if (localSettings.ContainsKey("log"))
                    {
                        BelvenixAddin.LogLocal = true;
                    }
                    if (localSettings.ContainsKey("errorAddress"))
                    {
                        BelvenixAddin.LogErrorAddress = localSettings["errorAddress"];
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure while reading or parsing is logged and ignored, so the client keeps
                // whatever base address had been set before the failure.
                ServiceAddInReporter.Instance.makeLog("SingletonNetwork:SetSetting", ex,"","",false);
            }

            // These settings are process-wide and affect every ServicePointManager-based
            // connection in the process, not only this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                                                 | SecurityProtocolType.Tls11
                                                  | SecurityProtocolType.Tls12;

            // Assigning the callback replaces any callback registered earlier in the process.
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback((sender, cert, chain, sslErrors) => {
                    return ValidateServerCertificate(sender, cert, chain, sslErrors);
                });
            ServicePointManager.DefaultConnectionLimit = 50; //This limit is for each Url
        }
        /// <summary>
        /// Accepts a certificate that has no policy errors. Otherwise it is accepted only when its
        /// hash has the same length as apiCertHash and every byte matches; a hash of another length
        /// is rejected without comparing any bytes.
        /// </summary>
        static bool ValidateServerCertificate(object sender,
                                      X509Certificate cert,
                                      X509Chain chain,
                                      SslPolicyErrors sslPolicyErrors)
        {

            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            bool matched = false;
            byte[] certHash = cert.GetCertHash();

            if (certHash.Length == apiCertHash.Length)
            {
                matched = true;

                for (int i = 0; i < certHash.Length; i++)
                {
                    if (certHash[i] != apiCertHash[i])
                    {
                        matched = false;
                        break;
                    }
                }
            }
            return matched;
        }
        /// <summary>
        /// Posts JSON to URL, resolved against BaseAddress, and returns the response whatever its
        /// status code; only transport failures throw.
        /// </summary>
        public async Task<HttpResponseMessage> Post(string URL, object data, bool AuthorizationNeeded = true)
        {
            if (AuthorizationNeeded)
            {
                // With an empty token a header is still sent, with scheme "empty" and an empty
                // parameter, rather than being left out.
                if (SingletonGlobal.GetJwtToken() == "")
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("empty", SingletonGlobal.GetJwtToken());
                }
                else
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", SingletonGlobal.GetJwtToken());
                }
            }
            else
            {
                // The header has to be cleared because DefaultRequestHeaders is shared; otherwise
                // a token set by an earlier call would still be sent.
                DefaultRequestHeaders.Authorization = null;
            }

            StringContent postData = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage Response = await PostAsync(URL, postData);
                return Response;
            }
            catch (HttpRequestException httpRequestException)
            {
                if (httpRequestException.InnerException.Message.ToString().Contains("Unable to connect to the remote server"))
                {
                }
                // Post passes the exception on without logging it, unlike Put and Delete.
                throw httpRequestException;
            }

        }

        /// <summary>
        /// Uses the same header handling as Post. Because data defaults to null and JsonConvert
        /// serializes null as the text null, the body is then those four characters.
        /// </summary>
        public async Task<HttpResponseMessage> Put(string URL, object data=null, bool AuthorizationNeeded = true)
        {
            if (AuthorizationNeeded)
            {
                if (SingletonGlobal.GetJwtToken() == "")
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("empty", SingletonGlobal.GetJwtToken());
                }
                else
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", SingletonGlobal.GetJwtToken());
                }
            }
            else
            {
                DefaultRequestHeaders.Authorization = null;
            }

            StringContent postData = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            try
            {
                HttpResponseMessage Response = await PutAsync(URL, postData);
                return Response;
            }
            catch (HttpRequestException httpRequestException)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonNetwork:Put", httpRequestException, "", "",false);
                throw httpRequestException;
            }

        }

        /// <summary>
        /// HttpClient has no DeleteAsync overload that carries a body, so the request message is
        /// built by hand to attach the JSON content.
        /// </summary>
        public async Task<HttpResponseMessage> Delete(string URL, object data, bool AuthorizationNeeded = true)
        {
            if (AuthorizationNeeded)
            {
                if (SingletonGlobal.GetJwtToken() == "")
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("empty", SingletonGlobal.GetJwtToken());
                }
                else
                {
                    DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("JWT", SingletonGlobal.GetJwtToken());
                }
            }
            else
            {
                DefaultRequestHeaders.Authorization = null;
            }
            
            try
            {
                // new Uri(BaseAddress, URL) follows relative-URI rules, so a URL with a leading
                // slash replaces the base's path instead of extending it.
                var Request = new HttpRequestMessage
                {
                    Method = HttpMethod.Delete,
                    RequestUri = new Uri(BaseAddress, URL),
                    Content = new StringContent(JsonConvert.SerializeObject(data), System.Text.Encoding.UTF8, "application/json")
                };
                HttpResponseMessage Response = await SendAsync(Request);
                return Response;
            }
            catch (HttpRequestException httpRequestException)
            {
                ServiceAddInReporter.Instance.makeLog("SingletonNetwork:Delete", httpRequestException, "", "",false);
                throw httpRequestException;
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a UriFormatException from building the address, are
                // logged under their own tag and rethrown with the original stack trace.
                ServiceAddInReporter.Instance.makeLog("SingletonNetwork:Delete(Exception)", ex, "", "",false);
                throw;
            }
        }
    }

    /// <summary>
    /// ICertificatePolicy implementation that accepts a certificate only when certificateProblem is
    /// 0.
    /// </summary>
    public class MyPolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint srvPoint,
          X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            return certificateProblem == 0;
        }
    }
}
