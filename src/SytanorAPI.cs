using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using SYTANOR.Hosted.Client.Service.SytanorAPI.Models;
using Microsoft.Win32;
using System.Xml;

namespace SYTANOR.Hosted.Client
{
    /// <summary>
    /// This class is used to deal with communication between this client
    /// and the SYTANOR Hosted API
    /// </summary>
    public class SytanorAPI : IDisposable
    {
        private string _apiUrl;
        private string _ADUserName;
        private string _ADPassword;
        private string _SYTANORWorkstation;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url">Needs to be in form: http://localhost/SYTANORUpdateAPI/api/SYTANORHostedAPI/</param>
        /// <param name="ADUserName">Active Directory user name</param>
        /// <param name="ADPassword">Active Directory password</param>
        public SytanorAPI(string url, string ADUserName, string ADPassword, string SYTANORWorkstation)
        {
            // Used as-is as the POST target. No path is appended per request type.
            _apiUrl = url;
            _ADUserName = ADUserName;
            _ADPassword = ADPassword;
            _SYTANORWorkstation = SYTANORWorkstation;
        }

        /// <summary>
        /// Generates xml string of the client settings in the SCHANNEL Protocols registry key
        /// </summary>
        private string GetTLSRegKeys() {
            // Failures end up in the returned string, not in an exception. If the key cannot be
            // opened, the result is an empty Protocols element. Any other error returns the
            // exception text instead of XML.
            try {
                RegistryKey hklm = Registry.LocalMachine;
                XmlDocument xDoc = new XmlDocument();
                RegistryKey rkyTLSKey;
                var xProtocols = xDoc.CreateElement("Protocols");
                xDoc.AppendChild(xProtocols);
                try {
                    rkyTLSKey = hklm.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\");
                } catch {
                    return xDoc.OuterXml;
                }
                if (rkyTLSKey == null) {
                    return xDoc.OuterXml;
                }

                using (rkyTLSKey) {
                    foreach (string rkyName in rkyTLSKey.GetSubKeyNames()) {
                        // Subkey names like "TLS 1.2" contain spaces, which XML element names
                        // cannot. A name that is still invalid makes CreateElement throw, and the
                        // outer catch handles it.
                        XmlElement rkyProt = xDoc.CreateElement(rkyName.Replace(" ", ""));
                        xProtocols.AppendChild(rkyProt);

                        // If a protocol has no Client subkey, OpenSubKey yields null and GetValue
                        // throws. This catch then keeps the empty protocol element and continues
                        // with the next subkey.
                        try {
                            using (RegistryKey rkyClient = rkyTLSKey.OpenSubKey($@"{rkyName}\Client")) {
                                object value = rkyClient.GetValue("Enabled");
                                // Only values that exist are written, so a protocol element may
                                // have zero, one or two children.
                                if (value != null) {
                                    rkyProt.AppendChild(xDoc.CreateElement("Enabled"));
                                    rkyProt["Enabled"].InnerText = value.ToString();
                                }
                                value = rkyClient.GetValue("DisabledByDefault");
                                if (value != null) {
                                    rkyProt.AppendChild(xDoc.CreateElement("DisabledByDefault"));
                                    rkyProt["DisabledByDefault"].InnerText = value.ToString();
                                }
                            }
                        }catch {
                        }
                    }
                }
                return xDoc.OuterXml;
            }catch(Exception ex) {
                return ex.ToString();
            }
        }

        /// <summary>
        /// Gets various Windows version registry items and appends them to string builder
        /// </summary>
        /// <returns>String containing relevant registry items concated with Environment.OSVersion</returns>
        private string GetWinVer() {
            try {
                // If the key is missing or unreadable, the catch still reports
                // Environment.OSVersion on its own.
                using (RegistryKey rkyWinVer = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\")) {
                    var winVer = new StringBuilder(64);
                    object value = rkyWinVer.GetValue("ProductName");
                    // Builds "ProductName: ...; ReleaseID: ...; CurrentBuild: ...;
                    // Environment.OSVer: ...." and skips any absent entry.
                    if (value != null) { winVer.Append($"ProductName: {value}; "); }
                    value = rkyWinVer.GetValue("ReleaseId");
                    if (value != null) { winVer.Append($"ReleaseID: {value}; "); }
                    value = rkyWinVer.GetValue("CurrentBuild");
                    if (value != null) { winVer.Append($"CurrentBuild: {value}; "); }
                    winVer.Append($"Environment.OSVer: {Environment.OSVersion}.");
                    return winVer.ToString();
                }
            }catch {
                return $"Environment.OSVer: {Environment.OSVersion}.";
            }
        }
        /// <summary>
        /// Makes an API call to the Vendor GetVersionProperty method
        /// </summary>
        /// <param name="productId">Guid of the product</param>
        /// <param name="currentVersion">Version of the client</param>
        /// <param name="propertyName">The vendor defined property name</param>
        /// <returns>Result object will be returned, you may need to deserialize the ReturnObject property</returns>
        public async Task<Result<GetVersionPropertyResult>> GetVersionProperty(Guid productId, string currentVersion, string propertyName)
        {
            GetVersionPropertyArgs args = new GetVersionPropertyArgs
            {
                ProductID = productId,
                CurrentVersion = currentVersion,
                PropertyName = propertyName
            };

            return await CreateRequest<GetVersionPropertyArgs, GetVersionPropertyResult>("GetVersionProperty", args);
        }

        /// <summary>
        /// Makes an API call to the Vendor CheckForUpdate method
        /// </summary>
        /// <param name="productId">Guid of the product</param>
        /// <param name="currentVersion">Version of the client</param>
        /// <param name="deviceKey">Device key of the client (DeviceKeyGenerator.GetDeviceKey)</param>
        /// <returns>CheckUpdateResult object will be returned in the Result object.</returns>
        public async Task<Result<CheckUpdateResult>> CheckForUpdate(Guid productId, string currentVersion, string deviceKey)
        {
            // Host name, OS details and TLS settings are read from the machine on every call, not
            // cached.
            CheckUpdateArgs args = new CheckUpdateArgs
            {
                ProductID = productId,
                CurrentVersion = currentVersion,
                DeviceKey = deviceKey,
                SYTANORWorkstation = _SYTANORWorkstation,
                HostName = Dns.GetHostName(),
                OSVersion = GetWinVer(),
                Protocols = GetTLSRegKeys()
            };
            
            // The server request type is "UpdateCheck", not the method's own name.
            return await CreateRequest<CheckUpdateArgs, CheckUpdateResult>("UpdateCheck", args);
        }

        /// <summary>
        /// Returns failures in the Result instead of throwing. Any exception, including network or
        /// JSON errors, gives ExceptionFailure with its message and stack trace, and a non-2xx
        /// status gives HTTPFailure.
        /// </summary>
        private async Task<Result<TResult>> CreateRequest<TBody, TResult>(string requestType, TBody body)
        {
            try
            {
                
                // Args are JSON-serialized, UTF-8 encoded, then Base64 encoded, so they travel as
                // one string inside the outer JSON. For example, 13 bytes of JSON become 20 Base64
                // characters.
                var request = new Request()
                {
                    RequestType = requestType,
                    ADuserName = _ADUserName,
                    ADPassword = _ADPassword,
                    SYTANORWorkstation = _SYTANORWorkstation,
                    Body = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)))
                };

                var serializedRequest = JsonConvert.SerializeObject(request);

                using (var client = new HttpClient())
                {
                    // StringContent built from a string alone is sent as text/plain with UTF-8,
                    // not application/json.
                    using (var response = await client.PostAsync(_apiUrl, new StringContent(serializedRequest)))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            // The whole body must deserialize as Result<TResult>. Any parse error
                            // goes to the catch below.
                            return JsonConvert.DeserializeObject<Result<TResult>>(await response.Content.ReadAsStringAsync());
                        }
                        else
                        {
                            return new Result<TResult>().HTTPFailure(response.StatusCode, response.ReasonPhrase);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                return new Result<TResult>().ExceptionFailure(ex.Message, ex.StackTrace);
            }
        }

        public void Dispose()
        {
            
        }

        
    }
}
