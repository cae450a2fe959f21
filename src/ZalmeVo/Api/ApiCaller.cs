/*
 * Wraps a cloud console REST API with RestSharp: it obtains and refreshes bearer tokens, then
 * reads and changes sites, groups, endpoints, statuses, threat history, policies and admins under
 * the account's ParentGsmKeyCode. Credentials, tokens and the HasConnection flag live in the
 * shared ApiModel, which is reloaded with Load(false) before calls and persisted with Save() after
 * a token change, so several pages see the same state. Most data calls go through GetApiResponse,
 * which adds JSON and bearer headers and retries once after a token refresh on 401. API error
 * bodies are gathered in a de-duplicating message dictionary that ShowErrors drains into message
 * boxes. Public methods log and swallow exceptions and return null, empty lists or blank objects,
 * except SetComputerPolicy, which rethrows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using Shared.Core.Logging;
using ZalmeVo.Api.Models;
using ZalmeVo.Core;
using MessageBox = System.Windows.MessageBox;
using Method = RestSharp.Method;

namespace ZalmeVo.Api
{
    public class ApiCaller
    {
        private readonly ApiModel _model;
        /// <summary>
        /// Pending error messages keyed by their text, with the dialog title as the value; keying
        /// on the text means the same server error reported by several calls is shown only once.
        /// AddError fills it, ShowErrors empties it, and GrantUserAdminAccess hands this same
        /// instance to its caller.
        /// </summary>
        private readonly IDictionary<string, string> _errorMessages;
        private bool _credentialsInvalid;
        /// <summary>
        /// Read once per instance, as the object is built; if the setting is absent, a built-in
        /// default host is used, so a config change after construction is not picked up.
        /// </summary>
        readonly string _belnetiaApiBaseUrl = Core.Config.ConfigManager.GetSetting("BelnetiaApiBaseUrl") ?? "https://unityapi.belnetiacloudav.com";
        
        public ApiCaller(ApiModel model)
        {
            _model = model;
            _errorMessages = new Dictionary<string, string>();
            ResolveAssemblies.SetupAssemblyResolveOnCurrentAppDomain();
        }

        /// <summary>
        /// Shared send path for data calls: it reloads the model, adds headers to the caller's
        /// request, executes it, and on 401 refreshes and resends once. It returns the parsed body
        /// for 200 or 204, and null for no connection, a second 401, any other status, or an
        /// exception. Callers treat null as "stop and return what you have".
        /// </summary>
        private JObject GetApiResponse(RestRequest request)
        {
            try
            {
                // Reload incase of a cached credential state saved on another page (Settings)
                _model.Load(false);

                // HasConnection comes from the persisted model, set by TestConnection or
                // GrantCredentialAccess, so no request is sent until one of them has succeeded.
                if (!_model.HasConnection)
                {
                    FrameworkLogger.Instance.Error("No API connection to execute request, please authenticate credentials on the Settings page.");
					return null;
                }
				
                var client = new RestClient(_belnetiaApiBaseUrl);
                client.UserAgent = GetUserAgentVersionString();
                
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/json");
                // The token is read after the Load above, so a token saved by another page or
                // instance is the one used.
                request.AddHeader("Authorization", "Bearer " + _model.ApiAccessTokenResponse.AccessToken);
                
                IRestResponse response = client.Execute(request);
                
                // Full response bodies go to the debug log, including for failed calls.
                FrameworkLogger.Instance.Debug(string.Format("Returned response.StatusCode = {0}, description = {1}", response.StatusCode, response.StatusDescription));
                FrameworkLogger.Instance.Debug("Returned content " + response.Content);

                // invalid token, refresh and retry once
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // The boolean result is not checked; the code goes on to reload and resend
                    // with whatever token is then saved. RefreshAccessToken may itself fall back
                    // to a full password grant.
                    RefreshAccessToken();

                    // Picks up the token that RefreshAccessToken saved with _model.Save().
                    _model.Load(false);

                    // Adding the header again would send both tokens joined in one header.
                    request.Parameters.RemoveAll(p => p.Name == "Authorization");
                    request.AddHeader("Authorization", "Bearer " + _model.ApiAccessTokenResponse.AccessToken);

                    response = client.Execute(request);

                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // A second 401 returns null without recording any message for ShowErrors.
                        return null;
                    }
                } else if (response.StatusCode == HttpStatusCode.GatewayTimeout)
                {
                    FrameworkLogger.Instance.Error(new Exception("Server responding with GatewayTimeout."));
                    return new JObject("GatewayTimeout");
                }

                // An empty body yields an empty object, so a 204 returns a non-null JObject with
                // no keys; callers that then index a key get null and fail inside their own try.
                var json = new JObject();
                
                if(!string.IsNullOrEmpty(response.Content))
                {
                    // A body that is not a JSON object (an array or an HTML error page) makes
                    // Parse throw, and the general catch below turns that into null.
                    json = JObject.Parse(response.Content);
                }
                
                // return json for both success and no content response codes
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                {
                    return json;
                }

                // Any other status, such as 400 or 500, has its error recorded when the body
                // carries the expected fields, and then falls through to return null.
                AddApiError(json);
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);
                
                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
            
            return null;
        }

        /// <summary>
        /// A ping only counts as failed on 401 or when no server answered. Any other status, even a
        /// server error, sets HasConnection to true.
        /// </summary>
        public bool TestConnection()
        {
            // Sends the ping directly rather than through GetApiResponse, so there is no model
            // reload and no refresh-and-retry; a stale token simply reports failure.
            try
            {
                FrameworkLogger.Instance.Debug("TestConnection Api: service/api/health/ping");

                // Without stored credentials no request is made and the flag is cleared.
                if (_model.CredsAvailable)
                {
                    var request = new RestRequest("service/api/health/ping", Method.GET);

                    var client = new RestClient(_belnetiaApiBaseUrl);
                    client.UserAgent = GetUserAgentVersionString();

                    request.AddHeader("Accept", "application/json");
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", "Bearer " + _model.ApiAccessTokenResponse.AccessToken);
                    
                    var response = client.Execute(request);
                    
                    if (response.StatusCode != HttpStatusCode.Unauthorized && response.StatusCode != 0)
                    {
                        _model.HasConnection = true;
                        return true;
                    }
                }

                _model.HasConnection = false;
                return false;
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            // Exceptions also leave the model marked as disconnected.
            _model.HasConnection = false;
            return false;
        }

        public bool GrantCredentialAccess()
        {
            try
            {
                FrameworkLogger.Instance.Debug("GrantCredentialAccess Api: auth/token");
                
                // Cleared first so that every failure path below leaves the model marked
                // disconnected.
                _model.HasConnection = false;
                
                var client = new RestClient(_belnetiaApiBaseUrl);
                // The client id and secret go as HTTP Basic credentials, while the user name and
                // password travel as form fields of a password grant.
                client.Authenticator = new HttpBasicAuthenticator(_model.ClientId, _model.ClientSecret);
                
                var request = new RestRequest("auth/token", Method.POST);

                client.UserAgent = GetUserAgentVersionString();

                request.AddHeader("Accept", "application/json");
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                request.AddParameter("username", _model.Username);
                request.AddParameter("password", _model.Password);
                request.AddParameter("grant_type", "password");
                request.AddParameter("scope", "*");

                var response = client.Execute(request);

                // validated
                if (response.StatusCode != HttpStatusCode.BadRequest)
                {
                    // A non-JSON body or a missing token key makes Parse or ToString throw, and
                    // the catch returns false.
                    var result = JToken.Parse(response.Content);
                    
                    _model.ApiAccessTokenResponse = new ApiAccessTokenResponse();
                    _model.ApiAccessTokenResponse.AccessToken = result["access_token"].ToString();
                    _model.ApiAccessTokenResponse.RefreshToken = result["refresh_token"].ToString();

                    if (!string.IsNullOrEmpty(_model.ApiAccessTokenResponse.AccessToken) && !string.IsNullOrEmpty(_model.ApiAccessTokenResponse.RefreshToken))
                    {
                        _model.HasConnection = true;
                        // Saving persists the new tokens so that later Load(false) calls, here or
                        // on other pages, see them.
                        _model.Save();
                        return true;
                    }
                    else
                    {
                        _model.HasConnection = false;
	                    _model.ApiAccessTokenResponse = new ApiAccessTokenResponse();
						// Password and client secret are cleared in memory only; no Save is done
						// on this branch.
						_model.Password = null;
						_model.ClientSecret = null;

	                    // The same request is sent a second time, and that reply's body is parsed
	                    // for the error fields shown by ShowErrors.
	                    var apiErrorResponse = client.Execute(request);
	                    AddApiError(JObject.Parse(apiErrorResponse.Content));
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);

                return false;
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
                return false;
            }
            
            return false;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new token pair and saves it. On any non-200
        /// reply it falls back to GrantCredentialAccess and returns that result; without stored
        /// credentials it returns false.
        /// </summary>
        public bool RefreshAccessToken()
        {
            try
            {
                FrameworkLogger.Instance.Debug("RefreshAccessToken Api: auth/token");

                // Reloads so the most recently saved refresh token is the one sent.
                _model.Load(false);

                if (_model.CredsAvailable)
                {
                    var client = new RestClient(_belnetiaApiBaseUrl)
                    {
                        Authenticator = new HttpBasicAuthenticator(_model.ClientId, _model.ClientSecret)
                    };

                    var request = new RestRequest("auth/token", Method.POST);

                    client.UserAgent = GetUserAgentVersionString();

                    request.AddHeader("Accept", "application/json");
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

                    request.AddParameter("grant_type", "refresh_token");
                    request.AddParameter("refresh_token", _model.ApiAccessTokenResponse.RefreshToken);
                    request.AddParameter("scope", "*");
                    
                    var response = client.Execute(request);
                    
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var result = JToken.Parse(response.Content);
                        // Updates the existing token object in place, so code holding the model
                        // sees the new values.
                        _model.ApiAccessTokenResponse.AccessToken = result["access_token"].ToString();
                        _model.ApiAccessTokenResponse.RefreshToken = result["refresh_token"].ToString();

                        if (!string.IsNullOrEmpty(_model.ApiAccessTokenResponse.AccessToken) && !string.IsNullOrEmpty(_model.ApiAccessTokenResponse.RefreshToken))
                        {
                            _model.Save();
                            return true;
                        }
                    }
                    else
                    {
                        return GrantCredentialAccess();
                    }

                    // Reached only on a 200 whose access or refresh token is empty; the body is
                    // checked for API error fields before returning false.
                    AddApiError(JObject.Parse(response.Content));
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return false;
        }

	    /// <summary>
	    /// Records a message only when the body has statusCode, error and error_description
	    /// together; any other body is silently ignored.
	    /// </summary>
	    private void AddApiError(JObject response)
	    {
			if(response != null && response["statusCode"] != null  && response["error"] != null && response["error_description"] != null)
            {
				FrameworkLogger.Instance.Info($"API ERROR {response["statusCode"]}, {response["error"]}, { response["error_description"]}", Verbosity.All);
			    // Only the description becomes the dialog text, under a fixed title.
			    AddError(response["error_description"].ToString(), "API ERROR");
			}
        }

        private void AddError(string message, string title)
        {
            if (!_errorMessages.ContainsKey(message))
            {
                _errorMessages.Add(message, title);
            }
        }
        /// <summary>
        /// Shows one modal box per distinct message, blocking the calling thread until each is
        /// closed, then empties the dictionary so the same errors are not shown twice.
        /// </summary>
        public void ShowErrors()
        {
            foreach (var keyValuePair in _errorMessages)
            {
                MessageBox.Show(keyValuePair.Key, keyValuePair.Value);
            }
            _errorMessages.Clear();
        }

        /// <summary>
        /// Posts the site body and returns the SiteId from the reply, or null when there are no
        /// credentials, the call fails, or the reply has no SiteId. An empty 204 body makes the
        /// index return null and ToString throw, which the catch turns into null.
        /// </summary>
        public string CreateBelnetiaGsmSite(BelnetiaGsmCreateSite site)
        {
            try
            {
                if (_model.CredsAvailable)
                {
                    RestRequest request = new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites", Method.POST);
                    request.AddJsonBody(site);
                    var json = GetApiResponse(request);

                    if (json != null)
                    {
                        return json["SiteId"].ToString();
                    }

                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
            return null;
        }

        /// <summary>
        /// Lists all sites of the parent account in a single request; the reply's Sites array is
        /// mapped to BelnetiaGsmSite.
        /// </summary>
        public IList<BelnetiaGsmSite> GetBelnetiaSites()
        {
            var sites = new List<BelnetiaGsmSite>();

            try
            {
                if (_model.CredsAvailable)
                {
                    RestRequest request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites");
                    JObject response = GetApiResponse(request);

                    if (response == null) return sites;

                    // A reply without a Sites key makes Select throw; the catch logs it and the
                    // empty list is returned.
                    sites.AddRange(response["Sites"].Select(site => site.ToObject<BelnetiaGsmSite>()));

                    return sites;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return sites;
        }

        /// <summary>
        /// Same pattern as GetBelnetiaSites, narrowed to one site's groups.
        /// </summary>
        public IList<BelnetiaGsmGroup> GetBelnetiaGroups(string siteId)
        {
            var groups = new List<BelnetiaGsmGroup>();

            try
            {
                if (_model.CredsAvailable)
                {
                    RestRequest request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId +
                                        "/groups");
                    JObject response = GetApiResponse(request);

                    if (response == null) return groups;

                    groups.AddRange(response["Groups"].Select(group => group.ToObject<BelnetiaGsmGroup>()));

                    return groups;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return groups;
        }

        /// <summary>
        /// Pages through the account-level status feed until the server returns an empty
        /// ContinuationURI, adding each page's QueryResults. A failed page stops the loop and
        /// returns the pages already gathered.
        /// </summary>
        public IList<BelnetiaSkyStatusEndpoint> GetBelnetiaSkyStatusEndpoints()
        {
            var statuses = new List<BelnetiaSkyStatusEndpoint>();
            try
            {
                if (_model.CredsAvailable)
                {
                    // Starts as an empty string so the first request carries an empty Continuation
                    // parameter; null is the only value that ends the loop.
                    string continuation = "";
                    while (continuation != null)
                    {
                        RestRequest request =
                            new RestRequest("service/api/status/gsm/" + _model.ParentGsmKeyCode +
                                            "?Continuation=" + continuation);
                        JObject response = GetApiResponse(request);
                        if (response == null) return statuses;
                        var queryResults = response["QueryResults"];

                        statuses.AddRange(queryResults.Select(endpoint => endpoint.ToObject<BelnetiaSkyStatusEndpoint>()));
                        continuation = response["ContinuationURI"].ToString();
                        // Keeps only the token after the marker: a ContinuationURI of
                        // "...?Continuation=abc" gives "abc". If the URI does not contain the
                        // marker, IndexOf gives -1, Substring throws, and the outer catch returns
                        // what was gathered.
                        continuation = continuation == ""
                            ? null
                            : continuation.Substring(continuation.IndexOf("Continuation=", StringComparison.Ordinal))
                                .Replace("Continuation=", "");
                    }
                    return statuses;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
            
            return statuses;
        }

        /// <summary>
        /// Pages through one site's statuses, 50 per request, following ContinuationURI as the
        /// account-level method does, but with per-page error logging that names the site key.
        /// </summary>
        public IList<BelnetiaSkyStatusEndpoint> GetBelnetiaSkyStatusSites(string siteKeyCode)
        {
            var statuses = new List<BelnetiaSkyStatusEndpoint>();

            try
            {
                if (_model.CredsAvailable)
                {
                    // An empty site key returns an empty list without any request.
                    if (string.IsNullOrEmpty(siteKeyCode)) return new List<BelnetiaSkyStatusEndpoint>();
                    var continuation = "";
                    while (continuation != null)
                    {
                        // The first page omits the Continuation parameter; later pages append the
                        // token parsed at the bottom of the loop.
                        string requestUrl = string.IsNullOrEmpty(continuation)
                            ? "service/api/status/site/" + siteKeyCode + "?batchSize=50"
                            : "service/api/status/site/" + siteKeyCode +
                              "?batchSize=50&Continuation=";

                        requestUrl += continuation;
                        if (requestUrl == null) requestUrl = "";
                        RestRequest request =
                            new RestRequest(requestUrl);

                        // Errors on a page are logged with the site key here, and the loop then
                        // carries on with the continuation value as it stood before that page.
                        try
                        {
                            JObject response = GetApiResponse(request);
                            if (response == null) return statuses;
                            var queryResults = response["QueryResults"];

                            statuses.AddRange(queryResults.Select(endpoint => endpoint.ToObject<BelnetiaSkyStatusEndpoint>()));
                            continuation = response["ContinuationURI"].ToString();
                        }
                        catch (WebException ex)
                        {
                            FrameworkLogger.Instance.Error(ex, "webexception Site Key Code: " + siteKeyCode);

                            LogWebException(ex);
                        }
                        catch (Exception e)
                        {
                            FrameworkLogger.Instance.Error(e, "exception Site Key Code: " + siteKeyCode);
                        }

                        // Same parsing as in GetBelnetiaSkyStatusEndpoints. It sits outside the
                        // inner try, so a URI without the marker throws to the outer catch, which
                        // returns the statuses gathered so far.
                        continuation = continuation == ""
                            ? null
                            : continuation.Substring(continuation.IndexOf("Continuation=", StringComparison.Ordinal))
                                .Replace("Continuation=", "");
                    }
                    return statuses;
                }
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return statuses;
        }

        /// <summary>
        /// For each site id, it reads threat records page by page, starting at page 1, until
        /// MoreAvailable is false, and returns them in one flat list. A null siteIds makes the
        /// foreach throw, which the catch logs before returning the empty list.
        /// </summary>
        public IList<BelnetiaEndpointThreatHistory> GetBelnetiaGsmEndpointThreatHistory(IList<string> siteIds)
        {
            var threatHistories = new List<BelnetiaEndpointThreatHistory>();
            try
            {
                if (_model.CredsAvailable)
                {
                    foreach (var siteId in siteIds)
                    {
                        bool moreAvailable = true;
                        var page = 0;

                        while (moreAvailable)
                        {
                            page++;
                            // The window starts 2000 minutes (33 hours 20 minutes) before now in
                            // UTC, in the sortable "s" pattern yyyy-MM-ddTHH:mm:ss. It is
                            // recomputed for each page, so later pages start slightly later.
                            var fromDateTime = string.Format("{0:s}", DateTime.Now.ToUniversalTime().AddMinutes(-2000));

                            var request = new RestRequest(
                                $"service/api/console/gsm/{_model.ParentGsmKeyCode}/sites/{siteId}/threathistory?pageNr={page}&startDate={fromDateTime}");
                            var response = GetApiResponse(request);
                            // A failed request returns at once, so the remaining sites and pages
                            // are skipped and only records already gathered come back.
                            if (response == null) return threatHistories;
                            var results = response["ThreatRecords"];

                            threatHistories.AddRange(
                                results.Select(endpoint => endpoint.ToObject<BelnetiaEndpointThreatHistory>()));

                            // The explicit bool cast throws if MoreAvailable is missing or null;
                            // the catch then returns what was collected.
                            moreAvailable = (bool) response["MoreAvailable"];
                        }
                    }
                    return threatHistories;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return threatHistories;
        }

        /// <summary>
        /// Lists account-level policies in one request and maps the Policies array to
        /// BelnetiaPolicy.
        /// </summary>
        public IList<BelnetiaPolicy> GetPolicies()
        {
            var policies = new List<BelnetiaPolicy>();

            try
            {
                // Reloads before the credential check, so credentials entered on another page are
                // seen here.
                _model.Load(false);
                
                if (_model.CredsAvailable)
                {
                    FrameworkLogger.Instance.Debug("Policies: service/api/console/gsm/" + _model.ParentGsmKeyCode + "/policies");
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/policies");
                    var response = GetApiResponse(request);

                    if (response == null) return policies;

                    var policyReturn = response["Policies"];

                    policies.AddRange(policyReturn.Select(policy => policy.ToObject<BelnetiaPolicy>()));

                    return policies;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return policies;
        }

        /// <summary>
        /// Assigns a policy to the endpoints in a comma-separated id list within one site. Unlike
        /// most methods here, it rethrows after logging, so callers must handle failures. A null
        /// response from GetApiResponse is only logged, not raised.
        /// </summary>
        public void SetComputerPolicy(string siteId, string policyId, string endpointsList)
        {
            try
            {
                if (_model.CredsAvailable)
                {
					FrameworkLogger.Instance.Debug("SetComputerPolicy: service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId + "/endpoints/policy");
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId +
                                        "/endpoints/policy", Method.PUT);

                    var body = new BelnetiaSetPolicy
	                {
		                PolicyId = policyId,
		                EndpointsList = endpointsList
	                };

                    // The body is serialized by hand and attached as a raw request body, with the
                    // content type given as the parameter name.
                    string json = JsonConvert.SerializeObject(body);
                    FrameworkLogger.Instance.Debug(json);
                    request.AddParameter("Application/Json", json, ParameterType.RequestBody);

                    var response = GetApiResponse(request);

                    FrameworkLogger.Instance.Debug($"Response: {response}");
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);

                throw ex;
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);

                throw e;
            }
        }

        /// <summary>
        /// Reads one site's policies with the same mapping as GetPolicies, returning an empty list
        /// on any failure.
        /// </summary>
        public IList<BelnetiaPolicy> GetSitePolicies(string siteId)
        {
            var policies = new List<BelnetiaPolicy>();

            try
            {
                if (_model.CredsAvailable)
                {
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId +
                                        "/policies");
                    var response = GetApiResponse(request);

                    if (response == null) return policies;

                    var policyTokens = response["Policies"];

                    policies.AddRange(policyTokens.Select(policy => policy.ToObject<BelnetiaPolicy>()));

                    return policies;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return policies;
        }

        /// <summary>
        /// Returns the policy whose DefaultSetting is true. On failure it returns an empty
        /// BelnetiaPolicy, but if the site has no default policy it returns null.
        /// </summary>
        public BelnetiaPolicy GetSiteDefaultPolicy(string siteId)
        {
            var policies = new List<BelnetiaPolicy>();

            try
            {
                if (_model.CredsAvailable)
                {
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId +
                                        "/policies");
                    var response = GetApiResponse(request);

                    if (response == null) return new BelnetiaPolicy();

                    var policyTokens = response["Policies"];

                    policies.AddRange(policyTokens.Select(policy => policy.ToObject<BelnetiaPolicy>()));

                    // When several policies are marked default, the first in the server's order
                    // wins.
                    return policies.FirstOrDefault(p => p.DefaultSetting);
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return new BelnetiaPolicy();
        }

        /// <summary>
        /// Joins the ids into one comma-separated string and posts it to the site's deactivate
        /// endpoint; the reply is ignored.
        /// </summary>
        public void PostDeactivateEndpoint(IList<string> endpoints, string siteId)
        {
            try
            {
                if (_model.CredsAvailable)
                {
                    var endpointList = "";
                    foreach (var endpoint in endpoints)
                    {
                        endpointList += endpoint + ",";
                    }

                    // Drops the trailing comma: ["a","b"] builds "a,b," and becomes "a,b". An
                    // empty list gives "" and Remove(-1) throws, which the catch logs, so no
                    // request is sent.
                    endpointList = endpointList.Remove(endpointList.Length - 1);

                    var body = new BelnetiaGsmDeactivateEndpointList(endpointList);

                    RestRequest request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" +
                                        siteId + "/endpoints/deactivate", Method.POST);
                    request.AddJsonBody(body);

                    GetApiResponse(request);
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Reads a site's endpoints in pages of 50, continuing while the server's TotalAvailable
        /// exceeds the number of slots requested so far (pageNr * pageSize).
        /// </summary>
        public IList<BelnetiaGsmEndpoint> GetBelnetiaConsoleGsmEndpointsForSite(string siteId)
        {
            var endpoints = new List<BelnetiaGsmEndpoint>();

            try
            {
                if (_model.CredsAvailable)
                {
                    int pageNr = 0;
                    int pageSize = 50;
                    int totalReturned = 0;

                    // Seeded to 1 so the first check (1 > 0) enters the loop. With TotalAvailable
                    // 120, pages 1, 2 and 3 are fetched, since 120 > 50 and 120 > 100, and the
                    // loop stops at 120 > 150. An empty siteId fails the loop check, so no request
                    // is sent.
                    int totalAvailable = (pageNr * pageSize) + 1;

                    while (totalAvailable > (pageNr * pageSize) && !string.IsNullOrEmpty(siteId))
                    {
						FrameworkLogger.Instance.Debug($"pageSize={pageSize}");

						pageNr++;

                        FrameworkLogger.Instance.Info($"API Call: service/api/console/gsm/{_model.ParentGsmKeyCode}/sites/{siteId}/endpoints?pageNr={pageNr}&pageSize={pageSize}", Verbosity.All);
                        RestRequest request =
                            new RestRequest(
                                $"service/api/console/gsm/{_model.ParentGsmKeyCode}/sites/{siteId}/endpoints?pageNr={pageNr}&pageSize={pageSize}");
                        JObject response = GetApiResponse(request);

						FrameworkLogger.Instance.Debug($"GSM Endpoints: {response}");

						// A failed page ends paging, and the endpoints gathered so far are
						// returned.
						if (response == null) break;

                        var returnEndpoints = response["Endpoints"];

                        endpoints.AddRange(
                            returnEndpoints.Select(endpoint => endpoint.ToObject<BelnetiaGsmEndpoint>()));

                        // Each page overwrites the total, so the server's latest count decides
                        // whether to continue; the returned page number and size are only logged.
                        totalAvailable = (int) response["TotalAvailable"];
                        int returnedPageNr = (int) response["PageNr"];
                        int returnedPageSize = (int) response["PageSize"];

                        totalReturned += returnEndpoints.Count();
                        FrameworkLogger.Instance.Debug($"Total Available: {totalAvailable}  Total Processed: {totalReturned}  Page Number: {returnedPageNr}  PageSize: {returnedPageSize}  Number returned in request: {returnEndpoints.Count()}");
					}
					return endpoints;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return endpoints;
        }

        /// <summary>
        /// Looks up one machine's status in the account-level feed and returns its first
        /// QueryResults entry, or a blank BelnetiaSkyStatusEndpoint on any failure.
        /// </summary>
        public BelnetiaSkyStatusEndpoint GetBelnetiaSkyStatusEndpoint(string machineId)
        {
            try
            {
                if (_model.CredsAvailable)
                {
                    RestRequest request =
                        new RestRequest("service/api/status/gsm/" + _model.ParentGsmKeyCode + "?machineId=" +
                                        machineId);
                    JObject response = GetApiResponse(request);

                    if (response == null) return new BelnetiaSkyStatusEndpoint();

                    // Throws if QueryResults is empty. The catch then returns an empty
                    // BelnetiaSkyStatusEndpoint instead.
                    return response["QueryResults"][0].ToObject<BelnetiaSkyStatusEndpoint>();
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return new BelnetiaSkyStatusEndpoint();
        }

        /// <summary>
        /// Site-scoped version of the lookup above: the same first-entry rule and the same blank
        /// object on failure.
        /// </summary>
        public BelnetiaSkyStatusEndpoint GetBelnetiaSkyStatusSiteEndpoint(string machineId, string siteKeyCode)
        {
            try
            {
                if (_model.CredsAvailable)
                {
                    RestRequest request =
                        new RestRequest("service/api/status/site/" + siteKeyCode + "?machineId=" +
                                        machineId);
                    JObject response = GetApiResponse(request);

                    if (response == null) return new BelnetiaSkyStatusEndpoint();

                    // An empty QueryResults array makes [0] throw, and the catch below returns a
                    // blank object.
                    return response["QueryResults"][0].ToObject<BelnetiaSkyStatusEndpoint>();
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);

                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return new BelnetiaSkyStatusEndpoint();
        }
        /// <summary>
        /// Writes the server's error body to the log when the exception carries a response; both
        /// the response and the reader are disposed afterwards.
        /// </summary>
        private void LogWebException(WebException ex)
        {
            if (ex.Response != null)
            {
                using (var response = (HttpWebResponse)ex.Response)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        FrameworkLogger.Instance.Error(reader.ReadToEnd());
                    }
                }
            }
        }
        /// <summary>
        /// Sets a site's policy by sending a body with only PolicyId.
        /// </summary>
        public bool SetClientPolicy(string siteId, string policyId)
        {
            try
            {
                if (_model.CredsAvailable)
                {
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId,
                            Method.PUT);
                    var body = new BelnetiaSetPolicy
                    {
                        PolicyId = policyId
                    };
                    string json = JsonConvert.SerializeObject(body);
                    request.AddParameter("Application/Json", json, ParameterType.RequestBody);

                    GetApiResponse(request);
                    // True means only that the request was sent without an exception; a rejection
                    // or a null response from GetApiResponse still returns true.
                    return true;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);
                LogWebException(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Convenience overload that joins the ids with commas, so ["a","b"] becomes "a,b", and
        /// then delegates to the string version, including its rethrow behavior.
        /// </summary>
        public void SetComputerPolicy(string siteId, string policyId, IList<string> endpointIdsList)
        {
            SetComputerPolicy(siteId, policyId, String.Join(",", endpointIdsList));
        }

        /// <summary>
        /// Every request identifies itself with this agent string, which ends in the assembly file
        /// version.
        /// </summary>
        private string GetUserAgentVersionString()
        {
            return "CWPlugin/" + HelperMethods.GetAssemblyFileVersion();
        }

        /// <summary>
        /// Lists the admins at account level; no site id is used in the request.
        /// </summary>
        public IList<BelnetiaSiteAdmin> GetAdmins()
        {
            var admins = new List<BelnetiaSiteAdmin>();
            
            try
            {
                // Reloads so credentials saved by another page are used for the check below.
                _model.Load(false);
                if (_model.CredsAvailable)
                {
                    var request =
                        new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/admins");
                    var response = GetApiResponse(request);

                    FrameworkLogger.Instance.Info($"Site Admins {response}", Verbosity.All);

                    if (response == null) return admins;
                    
                    // The parsed reply is turned back into text and deserialized into the typed
                    // admin response; a reply without the expected shape throws, and the catch
                    // returns the empty list.
                    var responseContent = JsonConvert.DeserializeObject<BelnetiaSiteAdminResponse>(response.ToString());
                    return responseContent.Admins;
                }
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
            }

            return admins;
        }

        /// <summary>
        /// Grants one user admin access to a site with a fixed access level and returns the pending
        /// error dictionary, so the caller can see any API error recorded by the call.
        /// </summary>
        public IDictionary<string, string> GrantUserAdminAccess(string siteId, string userId)
        {
            try
            {
                FrameworkLogger.Instance.Debug("Granting access: service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId + "/admins");

                // There is no CredsAvailable check here; a missing connection is caught inside
                // GetApiResponse, which only logs and returns null.
                var request = new RestRequest("service/api/console/gsm/" + _model.ParentGsmKeyCode + "/sites/" + siteId + "/admins", Method.PUT);

                string json = JsonConvert.SerializeObject(new BelnetiaGrantAdminAccess
                {
                    Admins = new List<BelnetiaSiteAdmin>
                    {
                        new BelnetiaSiteAdmin
                        {
                            // A null user id is sent as an empty string rather than as JSON null.
                            UserId = userId ?? "",
                            AccessLevel = "128"
                        }
                    }
                });

                FrameworkLogger.Instance.Debug("Body: " + json);
                request.AddParameter("Application/Json", json, ParameterType.RequestBody);

                var response = GetApiResponse(request);
                FrameworkLogger.Instance.Debug($"API response: {response}");

                // Returns the field itself, not a copy: a later ShowErrors call clears the same
                // dictionary the caller holds, and entries from earlier calls are still in it.
                return _errorMessages;
            }
            catch (WebException ex)
            {
                FrameworkLogger.Instance.Error(ex);
                return _errorMessages;
            }
            catch (Exception e)
            {
                FrameworkLogger.Instance.Error(e);
                return _errorMessages;
            }
        }
    }
}
