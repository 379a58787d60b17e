/*
 * The sign-in is a chain of public steps that the caller runs in order, each reading CitrixConfig
 * fields an earlier one filled: gateway login, account, discovery and endpoint lookups, the realm
 * challenge, the primary and session tokens, then the resource list, icons and launch files. All
 * requests share one HttpClient whose cookie container sends the gateway's session cookie back,
 * while the two tokens live in fields and Send attaches them as an Authorization header. Every
 * step body runs inside Step, so a thrown exception becomes a console message and false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SYTANOR.Hosted.Client
{
    /// <summary>
    /// Signs in through the gateway and the StoreFront store, step by step, filling the CitrixConfig
    /// it was given; the gateway's cookie and the store's tokens are kept for the later steps.
    /// Each step returns false on any failure.
    /// </summary>
    public class CitrixRequest : IDisposable
    {
        /// <summary>
        /// Set by the constructor or replaced by GetResources; GetImages walks it, so it must be
        /// filled before that step runs or the step fails.
        /// </summary>
        public AppResourceList apps;
        private readonly CitrixConfig cfg;
        private readonly CookieContainer cookies = new CookieContainer();
        private readonly HttpClient client;
        private string primaryToken;
        /// <summary>
        /// Set by GetToken and sent by GetResources, GetImage and DownloadICA; while it is null
        /// those requests carry no Authorization header at all.
        /// </summary>
        private string sessionToken;

        public CitrixRequest(CitrixConfig cfg) : this(cfg, null)
        {
        }

        public CitrixRequest(CitrixConfig cfg, AppResourceList apps)
        {
            this.cfg = cfg;
            this.apps = apps;
            // The handler shares the cookie container, so the cookie set by the login response
            // goes back on every later request to that host with no further code.
            client = new HttpClient(new HttpClientHandler { CookieContainer = cookies });
        }

        public Task<bool> LoginToNetScaler()
        {
            return Step(async () =>
            {
                await Send(HttpMethod.Post, Program.CitrixServerBaseAddress + "/cgi/login", null, new FormUrlEncodedContent(new Dictionary<string, string> { { "login", cfg.username }, { "passwd", cfg.password }, { "domain", cfg.domain } }));
                // A successful reply is not enough: the step succeeds only if the gateway actually
                // set its session cookie for the base address; a refused login throws in Send and
                // yields false.
                return cookies.GetCookies(new Uri(Program.CitrixServerBaseAddress))["NSC_AAAC"] != null;
            });
        }

        public Task<bool> DiscoverStore()
        {
            return Step(async () =>
            {
                // A reply without an account element makes Element return null, and the
                // dereferences that follow throw, which Step turns into false.
                var account = (await GetXml(HttpMethod.Get, Program.CitrixServerBaseAddress + "/Citrix/Roaming/Accounts")).Element("account");
                cfg.storeName = account.Element("name").Value;
                cfg.discoveryURL = account.Element("discoveryUrl").Value;
                return true;
            });
        }

        public Task<bool> DiscoverEndPoints()
        {
            return Step(async () =>
            {
                var discovery = await GetXml(HttpMethod.Get, cfg.discoveryURL);
                cfg.endPoints = discovery.Element("endpoints").Value;
                cfg.authEndPoints = discovery.Element("authEndpoints").Value;
                return true;
            });
        }

        public Task<bool> DiscoverAuthLocation()
        {
            return Step(async () =>
            {
                var endpoint = (await GetXml(HttpMethod.Get, cfg.authEndPoints)).Element("endpoint");
                cfg.authServiceID = endpoint.Element("id").Value;
                cfg.authURL = endpoint.Element("url").Value;
                return true;
            });
        }

        public Task<bool> DiscoverResourceURL()
        {
            return Step(async () =>
            {
                // Endpoints without an id are skipped by the null-conditional; if none has the id
                // ListResources, First throws and the step fails.
                cfg.resURL = (await GetXml(HttpMethod.Get, cfg.endPoints)).Elements("endpoint").First(e => e.Element("id")?.Value == "ListResources").Element("url").Value;
                return true;
            });
        }

        /// <summary>
        /// Asks for the resources with no token: the store refuses, naming the realm to sign in to.
        /// </summary>
        public Task<bool> DiscoverRealm()
        {
            return Step(async () =>
            {
                // Send is not used here because the expected answer is 401, which its
                // EnsureSuccessStatusCode would turn into an exception.
                using (var response = await client.PostAsync(cfg.resURL, null))
                {
                    var challenge = response.Headers.WwwAuthenticate.FirstOrDefault(h => h.Scheme == "CitrixAuth");
                    // With no matching challenge the input is empty and the match fails; for the
                    // parameter realm="Store" the group yields Store.
                    var realm = Regex.Match(challenge?.Parameter ?? "", "realm=\"([^\"]*)\"");
                    cfg.authName = realm.Groups[1].Value;
                    // authName is written even when this fails, as an empty string if the match
                    // failed.
                    return response.StatusCode == HttpStatusCode.Unauthorized && realm.Success;
                }
            });
        }

        public Task<bool> DiscoverAuthProtocols()
        {
            return Step(async () =>
            {
                // A missing protocol leaves both config fields null and returns false.
                var protocol = (await GetXml(HttpMethod.Get, cfg.authURL)).Elements("protocol").FirstOrDefault(p => p.Element("id")?.Value == "CitrixAGBasic");
                cfg.protocolServiceID = protocol?.Element("id").Value;
                cfg.citrixAGBasicURL = protocol?.Element("url").Value;
                return protocol != null;
            });
        }

        /// <summary>
        /// The gateway's session vouches for the user, so the store gives a primary token.
        /// </summary>
        public Task<bool> LoginToStorefront()
        {
            return Step(async () =>
            {
                // No token or body is sent; the gateway cookie from the handler is what identifies
                // the user.
                primaryToken = (await GetXml(HttpMethod.Post, cfg.citrixAGBasicURL)).Element("token").Value;
                return true;
            });
        }

        public Task<bool> GetToken()
        {
            return Step(async () =>
            {
                // Value joins the reply's text, so a reply of <token>abc</token> gives abc; an
                // empty reply fails the step.
                sessionToken = (await GetXml(HttpMethod.Post, cfg.authURL, primaryToken, new FormUrlEncodedContent(new Dictionary<string, string> { { "realm", cfg.authName } }))).Value;
                return sessionToken != "";
            });
        }

        /// <summary>
        /// Gets the user's apps and keeps them in apps.json.
        /// </summary>
        public Task<bool> GetResources()
        {
            return Step(async () =>
            {
                var json = Encoding.UTF8.GetString(await Send(HttpMethod.Post, cfg.resURL, sessionToken));
                // Deserializing first means a body that is not valid JSON throws before apps.json
                // is written; the folder must already exist.
                apps = JsonConvert.DeserializeObject<AppResourceList>(json);
                File.WriteAllText(Path.Combine(cfg.localAppFolder, "apps.json"), json);
                return true;
            });
        }

        public Task<bool> GetImages()
        {
            return Step(async () =>
            {
                // The loop stops at the first icon that fails, and icons saved before it stay on
                // disk.
                foreach (App app in apps.resources.resource)
                {
                    if (!await GetImage(app))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        public Task<bool> GetImage(App app)
        {
            return Step(async () =>
            {
                // Saved as the app's id with an .ico name whatever format the server sends,
                // overwriting any earlier file.
                File.WriteAllBytes(Path.Combine(cfg.localAppFolder, $"{app.id}.ico"), await Send(HttpMethod.Get, app.image.url, sessionToken));
                return true;
            });
        }

        public Task<bool> DownloadICA(App app)
        {
            return Step(async () =>
            {
                File.WriteAllBytes(Path.Combine(cfg.citrixAppFolder, $"{app.id}.ica"), await Send(HttpMethod.Get, app.launchICA.url, sessionToken));
                return true;
            });
        }

        /// <summary>
        /// Every exception is caught, so callers only ever see true or false; GetImages relies on
        /// GetImage behaving the same way.
        /// </summary>
        private static async Task<bool> Step(Func<Task<bool>> step)
        {
            try
            {
                return await step();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a request, with the store's token where one is given; a refusal throws.
        /// </summary>
        private async Task<byte[]> Send(HttpMethod method, string url, string token = null, HttpContent content = null)
        {
            using (var request = new HttpRequestMessage(method, url) { Content = content })
            {
                if (token != null)
                {
                    // Added without validation so the header parser does not check the custom
                    // scheme and token.
                    request.Headers.TryAddWithoutValidation("Authorization", $"CitrixAuth {token}");
                }
                using (var response = await client.SendAsync(request))
                {
                    // Any non-success status throws here, and Step reports it as false.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsByteArrayAsync();
                }
            }
        }

        private async Task<XElement> GetXml(HttpMethod method, string url, string token = null, HttpContent content = null)
        {
            return XElement.Parse(Encoding.UTF8.GetString(await Send(method, url, token, content)));
        }

        /// <summary>
        /// Disposing the client also disposes its handler, so no step can send after this.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }
    }
}
