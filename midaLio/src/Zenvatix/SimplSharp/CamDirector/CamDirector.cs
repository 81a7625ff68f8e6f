/*
 * Drives a camera-direction server over HTTP. Each public command checks the licence, sends an
 * authenticated POST to a route under /api/ on the configured address, and reports the outcome
 * through the CommandStatus delegate and the log. Initialise must run first, because it creates
 * the HttpClient and the LicenceManager that every command uses. A bearer token is fetched on
 * demand from /api/manager/auth and cached until a 401 clears it. TryCommandCheck then turns the
 * result into either a retry (the command calls itself again) or a final reported status.
 */
using System;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Net.Http;
using Newtonsoft.Json;
using midaLio;

namespace Zenvatix.SimplSharp.CamDirector
{
    /// <summary>
    /// Signature of the status callback: code is a StatusCodes value cast to ushort by
    /// SendCommandStatus, and reason is a short text such as "Command failed".
    /// </summary>
    public delegate void StatusDelegate(ushort code, SimplSharpString reason);

    /// <summary>
    /// Every command on one instance shares one cached token and one retry counter, so the commands
    /// affect each other's state.
    /// </summary>
    public class CamDirector : IDisposable
    {
        private string _ipAddress;
        private string _username;
        private string _password;
        private HttpClient _client;
        /// <summary>
        /// Counts back-to-back retries after a header or session failure; TryCommandCheck stops
        /// retrying once it reaches 2 and sets it back to 0 whenever a command finishes.
        /// </summary>
        private int _tryCounter = 0;
        private bool _debug;
        private LicenceManager _licenceManager;
        /// <summary>
        /// Cached bearer token; null means SendRequest(string, string) fetches a new one before
        /// sending the next command.
        /// </summary>
        private string _authToken;
        private StatusDelegate m_CommandStatus;

        public CamDirector()
        {
        }

        /// <summary>
        /// All reads and writes of the token go through here, including the resets in ResponseCheck
        /// and TryCommandCheck.
        /// </summary>
        private string AuthToken
        {
            get => _authToken;
            set => _authToken = value;
        }

        /// <summary>
        /// Set by the caller to receive command results; while it is null, results reach only the
        /// debug log.
        /// </summary>
        public StatusDelegate CommandStatus
        {
            get => m_CommandStatus;
            set => m_CommandStatus = value;
        }
        
        
        /// <summary>
        /// Must be called before any command runs. It resets the retry count and the debug flag,
        /// creates a new HttpClient and LicenceManager, then applies the offline key. An empty key
        /// is skipped here, and ApplyOfflineKey itself also returns early on null or empty.
        /// </summary>
        public void Initialise(string ipAddress, string username, string password, string offlineKey)
        {
            _ipAddress = ipAddress;
            _username = username;
            _password = password;
            _tryCounter = 0;
            _debug = false;
            _client = new HttpClient();
            Initialise();

            if (offlineKey != "")
            {
                _licenceManager.ApplyOfflineKey(offlineKey);
            }
        }

        /// <summary>
        /// Posts route "on". The recursive call when TryCommandCheck returns true is the retry, so
        /// one call sends at most three requests.
        /// </summary>
        public void LiveMode()
        {
            const string apiMethodName = "LiveMode";
            // An unlicensed call sends nothing and reports the trial status instead.
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            var result = SendRequest("on", apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "LiveModeResponse", "ReponseCode: {0}", result);
            // Returns true only for header or session failures below the retry cap; after a 401
            // the retry first fetches a new token.
            if (TryCommandCheck(result, apiMethodName))
            {
                LiveMode();
                return;
            }
        }

        /// <summary>
        /// Same flow as LiveMode, using route "off".
        /// </summary>
        public void EditMode()
        {
            const string apiMethodName = "EditMode";
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            var result = SendRequest("off", apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "EditModeResponse", "ReponseCode: {0}", result);
            if (TryCommandCheck(result, apiMethodName))
            {
                EditMode();
                return;
            }
        }

        /// <summary>
        /// Any input other than 1 turns debug logging off, so 0 and 2 both disable it.
        /// </summary>
        public void DebugMode(int input)
        {
            if (input == 1)
            {
                _debug = true;
                Log.WriteNotice("CamDirector", "DebugMode", "Debug Mode on");
            }
            else
            {
                _debug = false;
                Log.WriteNotice("CamDirector", "DebugMode", "Debug Mode off");
            }
        }

        public void SwitchScenario(string input)
        {
            const string apiMethodName = "SwitchScenario";
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            // A null or empty id is reported through ResponseCheck without contacting the server.
            if (string.IsNullOrEmpty(input))
            {
                ResponseCheck((ResponseStatus) StatusCodes.NullId, apiMethodName);
                return;
            }

            var result = SendRequest("switch/scenario/" + input, apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "SwitchScenarioResponse", "ReponseCode: {0}", result);
            if (TryCommandCheck(result, apiMethodName))
            {
                SwitchScenario(input);
                return;
            }
        }

        /// <summary>
        /// Same flow as SwitchScenario, with the id appended to switch/preset/.
        /// </summary>
        public void SwitchPreset(string input)
        {
            const string apiMethodName = "SwitchPreset";
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            if (string.IsNullOrEmpty(input))
            {
                ResponseCheck((ResponseStatus) StatusCodes.NullId, apiMethodName);
                return;
            }

            var result = SendRequest("switch/preset/" + input, apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "SwitchPresetResponse", "ReponseCode: {0}", result);
            if (TryCommandCheck(result, apiMethodName))
            {
                SwitchPreset(input);
                return;
            }
        }

        /// <summary>
        /// Same flow as SwitchScenario, with the id appended to switch/camera/.
        /// </summary>
        public void SwitchCamera(string input)
        {
            const string apiMethodName = "SwitchCamera";
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            if (string.IsNullOrEmpty(input))
            {
                ResponseCheck((ResponseStatus) StatusCodes.NullId, apiMethodName);
                return;
            }

            var result = SendRequest("switch/camera/" + input, apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "SwitchCameraResponse", "ReponseCode: {0}", result);
            if (TryCommandCheck(result, apiMethodName))
            {
                SwitchCamera(input);
                return;
            }
        }

        public void CustomCmd(string input)
        {
            const string apiMethodName = "CustomCommand";
            if (!_licenceManager.IsAllowed())
            {
                TryCommandStatus(apiMethodName);
                return;
            }

            var result = SendRequest(input, apiMethodName);
            Log.WriteDebugIfEnabled(_debug, "CamDirector", "CustomCmdResponse", "ReponseCode: {0} ", result);

            if (TryCommandCheck(result, apiMethodName))
            {
                CustomCmd(input);
            }
        }

        /// <summary>
        /// Posts the username and password as a JSON object to /api/manager/auth. On success,
        /// SendRequest(req, ...) stores the returned token in AuthToken, so the return value only
        /// says whether that worked.
        /// </summary>
        private ResponseStatus GetToken()
        {
            const string apiMethodName = "GetAuthToken";
            HttpClientRequest req = new HttpClientRequest();
            req.RequestType = RequestType.Post;
            var header = new HttpHeaders();

            //build the auth request
            req.Url = new UrlParser($"http://{_ipAddress}/api/manager/auth");
            //JSON auth object
            var auth = new
            {
                username = _username,
                password = _password
            };

            var authJson = JsonConvert.SerializeObject(auth);
            // Content-Length is the UTF-8 byte count rather than the character count, so
            // credentials with non-ASCII characters get the right length.
            header.AddHeader(new HttpHeader("Content-Length", Encoding.UTF8.GetByteCount(authJson).ToString()));
            header.AddHeader(new HttpHeader("Content-Type", "application/json"));
            req.ContentString = authJson;
            req.Header = header;
            Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Built APICall");

            return SendRequest(req, apiMethodName);
        }

        /// <summary>
        /// Sends one request and maps every outcome to a ResponseStatus. A null response, HTTP 404
        /// or 401, a host lookup failure or any other exception returns early. Any other body is
        /// parsed either as an auth reply or as a ServerResponse.
        /// </summary>
        private ResponseStatus SendRequest(HttpClientRequest req, string apiMethodName)
        {
            ResponseStatus responseError;
            var responseBody = string.Empty;
            HttpClientResponse response;

            try
            {
                // Dispatch it, we have stuff to do!
                response = _client.Dispatch(req);
                Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Received Response");

                // Got back
                if (response == null)
                {
                    return ResponseStatus.NullServiceResponse;
                }

                responseBody = response.ContentString;
            }
            catch (HttpException httpException)
            {
                Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Service request failed: {0}", httpException.Message);
                // An HttpException without a response maps to UnableToCreateHeader, which
                // TryCommandCheck retries.
                if (httpException.Response == null)
                {
                    Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Http is null");
                    return ResponseStatus.UnableToCreateHeader;
                }

                Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Error Code: {0}", httpException.Response.Code);
                if (httpException.Response.Code == 404)
                {
                    return ResponseStatus.UnknownCommand;
                }

                // 401 becomes SessionExpired, so TryCommandCheck clears the token and the command
                // retries with a fresh one.
                if (httpException.Response.Code == 401)
                {
                    return ResponseStatus.SessionExpired;
                }

                // Other HTTP error codes fall through, and their body is parsed like a normal
                // reply.
                responseBody = httpException.Response.ContentString;
            }
            catch (Exception e)
            {
                // Host lookup failures are recognised only by this message text; every other
                // exception is logged and returned as Undefined.
                if (e.Message.Contains("No such host is known"))
                {
                    return ResponseStatus.InvalidHostAddress;
                }

                Log.WriteError("CamDirector", apiMethodName, e.Message);
                return ResponseStatus.Undefined;
            }

            // An empty body counts as Undefined; TryCommandCheck does not retry it, and
            // ResponseCheck reports it as Fail.
            if (string.IsNullOrEmpty(responseBody))
            {
                //Data may have been sent but return message may not have been returned however the command may have been 
                return ResponseStatus.Undefined;
            }

            try
            {
                // Only a body containing a "token" key is read as an auth reply. If that
                // deserializes to null, parsing falls through to ServerResponse.
                if (responseBody.Contains("\"token\":"))
                {
                    var authResponse = JsonConvert.DeserializeObject<AuthResponse>(responseBody);
                    Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "AuthToken Deserialized");

                    if (authResponse != null)
                    {
                        //Update latest live Token
                        AuthToken = authResponse.Body.Token;
                        return ResponseStatus.Success;
                    }
                }

                var serverResponse = JsonConvert.DeserializeObject<ServerResponse>(responseBody);
                Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "ServerResponse Deserialized");

                // The server signals success with error_code -1. For example, {"error_code":-1}
                // gives Success, while {"error_code":3,"message":"x"} logs x and returns Fail.
                if (serverResponse.ErrorCode == -1)
                {
                    return ResponseStatus.Success;
                }

                Log.WriteError("CamDirector", apiMethodName, serverResponse.Message);
                responseError = ResponseStatus.Fail;
            }
            catch (JsonException serializationException)
            {
                // Malformed JSON ends as JSONDeserializeError instead of escaping as an exception.
                Log.WriteError("CamDirector", apiMethodName, serializationException.Message);
                responseError = ResponseStatus.JSONDeserializeError;
            }

            return responseError;
        }

        /// <summary>
        /// Turns a final ResponseStatus into one callback (Success or Fail) plus a log line.
        /// SessionExpired also clears the token, so the next command authenticates again.
        /// UnableToCreateHeader, InvalidLicence and unlisted values report Fail with no extra log
        /// line.
        /// </summary>
        private void ResponseCheck(ResponseStatus responseError, string apiMethodName)
        {
            if (responseError == ResponseStatus.Success)
            {
                SendCommandStatus(StatusCodes.Success, "Command succeeded");
                Log.WriteNotice("CamDirector", apiMethodName, "Command succeded");
            }
            else
            {
                SendCommandStatus(StatusCodes.Fail, "Command failed");
                switch (responseError)
                {
                    case ResponseStatus.SessionExpired:
                        Log.WriteError("CamDirector", apiMethodName,
                            "Unauthorized - Authorization expired, try again");
                        this.AuthToken = null;
                        break;
                    case ResponseStatus.InvalidId:
                        Log.WriteError("CamDirector", apiMethodName, "The ID was not found.");
                        break;
                    case ResponseStatus.NullServiceResponse:
                        Log.WriteError("CamDirector", apiMethodName, "Service response was null");
                        break;
                    case ResponseStatus.InvalidHostAddress:
                        Log.WriteError("CamDirector", apiMethodName, "Invalid IP address");
                        break;
                    case ResponseStatus.MaxAttemptsReached:
                        Log.WriteError("CamDirector", apiMethodName, "Unable to send command after multiple attempts");
                        break;
                    case ResponseStatus.JSONDeserializeError:
                        Log.WriteError("CamDirector", apiMethodName, "JSON unable to deserialize");
                        break;
                    case ResponseStatus.UnknownCommand:
                        Log.WriteError("CamDirector", apiMethodName, "Unknown Command");
                        break;
                    case ResponseStatus.UnableToCreateHeader:
                    case ResponseStatus.InvalidLicence:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Makes sure a token exists, then posts to /api/{apiRoute} with a bearer header and no
        /// body. A token fetch fires its own callback through ResponseCheck before the command goes
        /// out. The command is still sent if the fetch failed, and its header then reads just
        /// "Bearer ".
        /// </summary>
        private ResponseStatus SendRequest(string apiRoute, string apiMethodName)
        {
            ResponseStatus responseError;
            if (AuthToken == null)
            {
                responseError = GetToken();
                if (AuthToken != null)
                {
                    Log.WriteDebugIfEnabled(_debug, "CamDirector", "Auth Token", "Received Auth Token");
                }
                else
                {
                    Log.WriteDebugIfEnabled(_debug, "CamDirector", "Auth Token", "Failed to receive auth token");
                }

                ResponseCheck(responseError, "Auth Token");
            }

            HttpClientRequest req = new HttpClientRequest();
            req.RequestType = RequestType.Post;
            var header = new HttpHeaders();

            req.Url = new UrlParser($"http://{_ipAddress}/api/{apiRoute}");

            header.AddHeader(new HttpHeader("Authorization", "Bearer " + AuthToken));
            req.Header = header;
            Log.WriteDebugIfEnabled(_debug, "CamDirector", apiMethodName, "Sending APICall");

            return SendRequest(req, apiMethodName);
        }

        /// <summary>
        /// Decides whether the caller should resend. Trace for repeated 401s: the first call moves
        /// the counter from 0 to 1 and retries, the second from 1 to 2 and retries, and the third
        /// sees 2, resets it and reports MaxAttemptsReached. Any other result resets the counter
        /// and goes to ResponseCheck.
        /// </summary>
        private bool TryCommandCheck(ResponseStatus responseError, string methodName)
        {
            if (_tryCounter >= 2 && (responseError == ResponseStatus.UnableToCreateHeader || responseError == ResponseStatus.SessionExpired))
            {
                _tryCounter = 0;
                ResponseCheck((ResponseStatus) StatusCodes.MaxAttemptsReached, methodName);
                return false;
            }

            // Can't create http request.
            if (responseError == ResponseStatus.UnableToCreateHeader)
            {
                Log.WriteDebugIfEnabled(_debug, "CamDirector", methodName, "Reattempting after header issue");
                _tryCounter++;
                return true;
            }

            if (responseError == ResponseStatus.SessionExpired)
            {
                Log.WriteDebugIfEnabled(_debug, "CamDirector", methodName, "Reattempting after token issue");
                _tryCounter++;
                AuthToken = null;
                return true;
            }

            _tryCounter = 0;
            ResponseCheck(responseError, methodName);
            return false;
        }

        /// <summary>
        /// Runs when the licence check fails; logs the refusal and sends the trial status code to
        /// the callback.
        /// </summary>
        private void TryCommandStatus(string apiMethodName)
        {
            Log.WriteError("CamDirector", apiMethodName, "Inhibiting event - Licence has expired!");
            SendCommandStatus(StatusCodes.Trial, "Inhibiting event - Licence has expired!");
        }

        /// <summary>
        /// Copies the delegate to a local so the null check and the call use the same reference,
        /// even if CommandStatus is reassigned in between.
        /// </summary>
        private void SendCommandStatus(int status, string information)
        {
            var commandStatus = CommandStatus;
            if (commandStatus != null)
            {
                commandStatus((ushort) status, new SimplSharpString(information));
            }
            else
            {
                Log.WriteDebugIfEnabled(_debug, "CamDirector", "TryCommandStatus", "Unable to send Command Status");
            }
        }

        /// <summary>
        /// LicenceConfig stores the feature name as its app code, the action name as its client
        /// reference, the enabled flag as debug mode and the persistent flag as demo mode.
        /// LicenceManager then passes these on to LicenceManagerSettings.
        /// </summary>
        private void Initialise()
        {
            var config = new LicenceConfig();
            config.SetFeatureName("UCMCAMDIRECTOR");
            config.SetProductId("CamDirector");
            config.SetActionName("LightsCameraAction");
            config.SetEnabled(false);
            config.SetPersistent(true);
            _licenceManager = new LicenceManager(config);
        }

        /// <summary>
        /// Calling this twice does no harm, because each field is set to null after it is first
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            if (_licenceManager != null)
            {
                _licenceManager.Dispose();
                _licenceManager = null;
            }

            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }
    }
}

namespace midaLio
{
    /// <summary>
    /// Shape of the auth reply, {message, body:{token, lifetime}, error_code}; SendRequest reads
    /// only Body.Token.
    /// </summary>
    internal sealed class AuthResponse
    {
        private string _message;
        private AuthToken _body;
        private int _error_code;

        public AuthResponse()
        {
        }

        [JsonProperty("message")]
        public string Message
        {
            get => _message;
            set => _message = value;
        }

        [JsonProperty("body")]
        public AuthToken Body
        {
            get => _body;
            set => _body = value;
        }

        [JsonProperty("error_code")]
        public int ErrorCode
        {
            get => _error_code;
            set => _error_code = value;
        }
    }

    /// <summary>
    /// List reply whose data array holds OAuthAccount entries; here error_code is a string, unlike
    /// in AuthResponse.
    /// </summary>
    internal sealed class OAuthListResponse
    {
        private OAuthAccount[] _accounts;
        private string _message;
        private string _error_code;

        public OAuthListResponse()
        {
        }

        [JsonProperty("data")]
        public OAuthAccount[] Accounts
        {
            get => _accounts;
            set => _accounts = value;
        }

        [JsonProperty("message")]
        public string Message
        {
            get => _message;
            set => _message = value;
        }

        [JsonProperty("error_code")]
        public string ErrorCode
        {
            get => _error_code;
            set => _error_code = value;
        }
    }

    internal sealed class AuthToken
    {
        private string _token;
        private int _lifetime;

        public AuthToken()
        {
        }

        [JsonProperty("token")]
        public string Token
        {
            get => _token;
            set => _token = value;
        }
        
        [JsonProperty("lifetime")]
        public int Lifetime
        {
            get => _lifetime;
            set => _lifetime = value;
        }
    }

    /// <summary>
    /// ExpiresAt is nullable, so a missing or null expires_at stays null instead of becoming 0.
    /// </summary>
    internal sealed class OAuthAccount
    {
        private string _o_auth_id;
        private string _access_token;
        private long? _expires_at;
        private string _region;

        public OAuthAccount()
        {
        }

        [JsonProperty("o_auth_id")]
        public string OAuthId
        {
            get => _o_auth_id;
            set => _o_auth_id = value;
        }

        [JsonProperty("access_token")]
        public string AccessToken
        {
            get => _access_token;
            set => _access_token = value;
        }

        [JsonProperty("expires_at")]
        public long? ExpiresAt
        {
            get => _expires_at;
            set => _expires_at = value;
        }

        [JsonProperty("region")]
        public string Region
        {
            get => _region;
            set => _region = value;
        }
    }

    /// <summary>
    /// Error reply whose data field carries LicenceInfo.
    /// </summary>
    internal sealed class ApiErrorResponse
    {
        private LicenceInfo _data;
        private string _message;
        private string _error_code;

        public ApiErrorResponse()
        {
        }

        [JsonProperty("data")]
        public LicenceInfo Data
        {
            get => _data;
            set => _data = value;
        }

        [JsonProperty("message")]
        public string Message
        {
            get => _message;
            set => _message = value;
        }

        [JsonProperty("error_code")]
        public string ErrorCode
        {
            get => _error_code;
            set => _error_code = value;
        }
    }

    /// <summary>
    /// ValidTo is nullable like ExpiresAt, while Count falls back to 0 when absent.
    /// </summary>
    internal sealed class LicenceInfo
    {
        private long? _valid_to;
        private int _count;

        public LicenceInfo()
        {
        }

        [JsonProperty("valid_to")]
        public long? ValidTo
        {
            get => _valid_to;
            set => _valid_to = value;
        }

        [JsonProperty("count")]
        public int Count
        {
            get => _count;
            set => _count = value;
        }
    }
}
