/*
 * Connects the supplier app to its task server: it picks the server from the environment named in
 * the login, and keeps one shared HttpClient per environment, sending the stored bearer token with
 * each request. Task status changes go to the server when it answers, and are otherwise saved
 * locally and marked for later upload. A sync first lets each subscribed service send its
 * requests, then fetches property events, lets the services handle the answer, and stores the
 * change sets and the new timestamp. A static semaphore keeps that fetch-and-store phase, online
 * status changes, generic exchanges and logout from overlapping. Results reach the UI through
 * MessagingCenter messages and snack notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using FreshMvvm;
using Newtonsoft.Json;
using VelnoRio.Mobile.SupplierApp.Contracts;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Contract other parts use to start a sync and to plug services into both phases of it.
    /// </summary>
    public interface IServiceAgent
    {
        System.Threading.Tasks.Task SynchronizeAsync();
        System.Threading.Tasks.Task SynchronizeAsync(bool silent);
        /// <summary>
        /// With first set to true the service goes to the front of the list, so it runs before
        /// every service subscribed earlier.
        /// </summary>
        void Subscribe(IService service, bool first);
    }

    public class ServiceAgent : IDisposable, IServiceAgent
    {
        /// <summary>
        /// MessagingCenter keys. Each is sent with this agent as sender, and subscribers must use
        /// the same string.
        /// </summary>
        public const string LoggedInMessage = "LoggedIn";
        public const string LoggedOutMessage = "LoggedOut";
        public static string ReloginMessage = "Relogin";
        public const string TaskUpdatedMessages = "TaskUpdatedMessages";
        public const string SynchronizationDoneMessage = "SynchronizationDone";
        public const string SynchronizationOfArchiveDoneMessage = "SynchronizationOfArchiveDone";

        private const string UsernameEnvironmentRegex = @"(?<username>.*?)(@@@(?<environment>.*))?$";
        /// <summary>
        /// Readonly and assigned only here, so in Initialize the logged-in branch depends on
        /// network status alone.
        /// </summary>
        private readonly bool _sbAvailable = true;

        private IBadgeNumberControl _badgeNumberControl;
        private ICrashReporting _crashReporting;
        private ICultureProvider _cultureProvider;

        /// <summary>
        /// Environment the shared _httpClient was last built for. GetClient compares against it to
        /// decide whether to rebuild.
        /// </summary>
        private string _currentEnvironment;

        private DataAccessManager _dataAccessManager;

        private HttpClient _httpClient;
        private HttpClientHandler _httpClientHandler;
        private readonly IDeviceLogger logger;
        private readonly INetworkActivityIndicator _networkActivityIndicator;
        /// <summary>
        /// Last value read from INetworkStatus. It is overwritten on every IsNetworkAvailable call.
        /// </summary>
        private bool? _networkAvailable;
        private INetworkStatus _networkStatus;
        private IPushNotifications _pushNotifications;

        private IRequestSync _requestSyncScheduledJob;
        /// <summary>
        /// One lock for both rebuilding the shared client and loading the server address table.
        /// Monitor locks are re-entrant, so code holding it may call GetServerAddresses, which
        /// takes it again.
        /// </summary>
        private static readonly object _environmentMutex = new object();

        /// <summary>
        /// Environment name to base address, loaded once from the embedded XML. Static, so it is
        /// shared by every instance.
        /// </summary>
        private static Dictionary<string, string> _serverAddresses;

        private ISettingsStore _settingsStore;
        /// <summary>
        /// Token of the sync currently running, so LogoutAsync can cancel it.
        /// </summary>
        private CancellationTokenSource _synchronizeCancellationSource;
        /// <summary>
        /// Static, so it is shared across instances. It is held during a sync's fetch-and-store
        /// phase, during online status changes, ExchangeWithServer and logout.
        /// </summary>
        private static SemaphoreSlim _synchronizeSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Guards queueCount only; it is held just long enough to read or change the counter.
        /// </summary>
        private static SemaphoreSlim _queueSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Services run in list order in both sync phases. Duplicates are not checked, so a service
        /// subscribed twice runs twice.
        /// </summary>
        private readonly IList<IService> services = new List<IService>();

        /// <summary>
        /// Hooks push notifications and the scheduled job to syncs, then queues a first sync on the
        /// main thread, which runs after the constructor returns. A failure in that sync, such as
        /// having no stored token, is caught and reported inside SynchronizeAsync.
        /// </summary>
        public ServiceAgent(
            IBadgeNumberControl badgeNumberControl,
            ICultureProvider cultureProvider,
            DataAccessManager dataAccessManager,
            INetworkActivityIndicator networkActivityIndicator,
            IPushNotifications pushNotifications,
            INetworkStatus networkStatus,
            ISettingsStore settingsStore,
            IDeviceLogger logger,
            ICrashReporting crashReporting,
            IRequestSync requestSync)
        {
            _badgeNumberControl = badgeNumberControl;
            _cultureProvider = cultureProvider;
            _dataAccessManager = dataAccessManager;
            _networkActivityIndicator = networkActivityIndicator;
            _networkStatus = networkStatus;
            _pushNotifications = pushNotifications;
            _settingsStore = settingsStore;
            this.logger = logger;
            _crashReporting = crashReporting;

            _pushNotifications.OnPushNotificationReceived += PushNotificationReceived;

            _requestSyncScheduledJob = requestSync;
            _requestSyncScheduledJob.PerformSync += RequestSyncSilent;

            Device.BeginInvokeOnMainThread(async () => { await SynchronizeAsync(); });
        }

        /// <summary>
        /// Pings the server with the stored token and a two-second limit. Any answer, whatever its
        /// status code, counts as online. Any exception gives false, including the timeout's
        /// cancellation and GetRequest throwing when no token is stored.
        /// </summary>
        private async Task<bool> IsSBOnline()
        {
            var result = false;
            try
            {
                var request = GetRequest("api/tasks/PingSilent/", HttpMethod.Get, new KeyValuePair<string, string>());
                var httpclient = GetClient();
                // The shared client's Timeout cannot change once it has sent a request, so the
                // two-second limit is a cancellation instead.
                using (var timeout = new CancellationTokenSource(TimeSpan.FromMilliseconds(2000)))
                    await httpclient.GetAsync(request.RequestUri, timeout.Token).ConfigureAwait(false);
                result = true;
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// The badge is recounted only when the change was accepted, either by the server or
        /// locally.
        /// </summary>
        public async Task<bool> AcceptTask(Task task)
        {
            var result = await ChangeTaskStatusAsync(task, TaskStatus.Accepted);
            if (result) await UpdateBadgeNumberAsync(CancellationToken.None);
            return result;
        }

        /// <summary>
        /// Sends requestObj as JSON, with no body on GET, and deserializes the answer into T. It
        /// returns default(T) when the network or server is down, when the sync semaphore is not
        /// free within one second, or on offline or HTTP errors, which are reported. Other
        /// exceptions, such as a JSON parse failure, reach the caller.
        /// </summary>
        public async Task<T> ExchangeWithServer<T>(object requestObj, string endpoint, HttpMethod httpMethod,
            int version = 1, params KeyValuePair<string, string>[] queryParameters)
        {
            var isNetworkAvailable = IsNetworkAvailable();
            // The ping is skipped when the device already reports no network.
            if (isNetworkAvailable) isNetworkAvailable &= await IsSBOnline();
            if (isNetworkAvailable)
            {
                // Waits at most one second. If the lock is not obtained, the using block is
                // skipped, the finally releases nothing and default(T) is returned.
                var lockObtained = await _synchronizeSemaphore.WaitAsync(1000);
                try
                {
                    if (lockObtained)
                        using (var content = new StringContent(
                            JsonConvert.SerializeObject(requestObj), Encoding.UTF8, "application/json"))
                        {
                            var request = GetRequest(endpoint, httpMethod, queryParameters);
                            if (httpMethod != HttpMethod.Get) request.Content = content;
                            var response =
                                await SendRequestAsync(request, CancellationToken.None, version);
                            // A 503 answer becomes OfflineException and any other non-success
                            // becomes HttpRequestException. Both are caught below.
                            CheckHttpResponse(response);
                            return await ReadJsonResponseAsync<T>(response.Content);
                        }
                }
                catch (OfflineException ex)
                {
                    _crashReporting.Report(ex);
                }
                catch (HttpRequestException ex)
                {
                    _crashReporting.Report(ex);
                }
                finally
                {
                    if (lockObtained) _synchronizeSemaphore.Release();
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns false only for a null task, a server refusal or an HTTP error, and the local
        /// task is left untouched in those cases. Otherwise the task is saved locally and a
        /// TaskUpdatedMessages message is sent. If the server was reached and accepted, its new
        /// timestamp is kept. If the device was offline, the sync lock was busy or the server
        /// answered 503, the task is marked pending instead.
        /// </summary>
        private async Task<bool> ChangeTaskStatusAsync(Task task, TaskStatus newStatus,
            List<TaskConsumptionMeterReading> meterReadings = null)
        {
            if (task == null)
                return false;

            var serverUpdateSucceeded = false;

            // One time value is used for the status time and every meter reading, so they all
            // match.
            var now = DateTime.Now;

            var isNetworkAvailable = IsNetworkAvailable();
            if (isNetworkAvailable) isNetworkAvailable &= await IsSBOnline();
            if (isNetworkAvailable)
            {
                // No waiting: while a sync holds the lock, the change is stored offline instead of
                // blocking the UI.
                var lockObtained = await _synchronizeSemaphore.WaitAsync(0);
                try
                {
                    if (lockObtained)
                    {
                        var updateTaskStatusInfo = new UpdateTaskStatusRequest
                        {
                            EventId = task.EventId,
                            TaskStatus = newStatus,
                            TaskStatusDateTime = now,
                            Timestamp = task.Timestamp,
                            MeterReadings = meterReadings?.OfType<TaskConsumptionMeterReading>()
                                .Select(reading => new Contracts.TaskConsumptionMeterReading
                                {
                                    ConsumptionId = reading.ConsumptionId,
                                    Reading = reading.Reading,
                                    ReadingDate = now
                                }).ToList()
                        };

                        // Single requires exactly one result for the one request sent. Any other
                        // count throws, and that exception is not caught here.
                        var updateTaskStatusResult =
                            (await UpdateTaskStatus(CancellationToken.None, new[] {updateTaskStatusInfo})).Single();
                        // A refusal returns before the local update below, so the stored task
                        // keeps its old status.
                        if (!updateTaskStatusResult.Succeeded) return false;
                        task.Timestamp = updateTaskStatusResult.Timestamp;
                        serverUpdateSucceeded = true;
                    }
                }
                catch (OfflineException ex)
                {
                    _crashReporting.Report(ex);
                    // swallow exception but revert to handle the request offline
                }
                catch (HttpRequestException ex)
                {
                    // Unlike the offline case, an HTTP error ends the change without storing it
                    // locally.
                    _crashReporting.Report(ex);
                    return false;
                }
                finally
                {
                    if (lockObtained) _synchronizeSemaphore.Release();
                }
            }

            // Setting the pending timestamp to the task's current timestamp marks the change for
            // upload by a later sync. A server-confirmed change skips this step.
            if (!serverUpdateSucceeded) task.PendingSynchonizationTimestamp = task.Timestamp;
            task.TaskStatus = newStatus;
            task.TaskStatusDateTime = now;
            await _dataAccessManager.UpdateTaskAsync(task, CancellationToken.None);
            await UpdateBadgeNumberAsync(CancellationToken.None);
            MessagingCenter.Send(this, TaskUpdatedMessages, task);

            return true;
        }

        /// <summary>
        /// A 503 is singled out so callers can treat it as offline rather than as a failure. Every
        /// other non-success status throws HttpRequestException from EnsureSuccessStatusCode.
        /// </summary>
        private void CheckHttpResponse(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable) throw new OfflineException();
            response.EnsureSuccessStatusCode();
        }

        public async Task<bool> CompleteTask(Task task, List<TaskConsumptionMeterReading> meterReadings)
        {
            return await ChangeTaskStatusAsync(task, TaskStatus.Done, meterReadings);
        }

        /// <summary>
        /// Without an explicit environment it uses the stored one and throws if none is stored, so
        /// every request except login needs a saved session. Double-checked locking rebuilds the
        /// client and handler, with a fresh cookie container, only when the environment changes.
        /// Callers on an unchanged environment skip the lock.
        /// </summary>
        private HttpClient GetClient(string environment = null)
        {
            if (environment == null)
            {
                environment = _settingsStore.GetEnvironmentName();
                if (string.IsNullOrEmpty(environment))
                    throw new InvalidOperationException("Environment was unexpectedly null in GetClient");
            }

            if (environment != _currentEnvironment)
                lock (_environmentMutex)
                {
                    if (environment != _currentEnvironment)
                    {
                        // UseProxy is false, so the assigned proxy is not used for requests.
                        _httpClientHandler = new HttpClientHandler
                        {
                            Proxy = new CustomProxy(),
                            UseProxy = false
                        };
                        _httpClientHandler.CookieContainer = new CookieContainer();
                        _httpClientHandler.UseCookies = true;

                        _httpClient = new HttpClient(_httpClientHandler)
                        {
                            BaseAddress = new Uri(GetServerAddressFromEnvironment(environment))
                        };
                        // Add an Accept header for JSON format.
                        _httpClient.DefaultRequestHeaders.Accept.Clear();
                        _httpClient.DefaultRequestHeaders.Accept.Add(
                            new MediaTypeWithQualityHeaderValue("application/json"));

                        _currentEnvironment = environment;
                    }
                }

            return _httpClient;
        }

        /// <summary>
        /// Static and independent of stored settings and of the shared client: it builds its own
        /// client with a two-second timeout and no bearer token. Any failure, including a timeout,
        /// is reported through the crash reporter resolved from the container, because a static
        /// method has no instance fields. Being async void, callers cannot await it.
        /// </summary>
        public static async void LogOutAnonymously(string environment, string user, string registrationId)
        {
            var anonymousHttpClientHandler = new HttpClientHandler
            {
                CookieContainer = new CookieContainer(),
                UseCookies = true
            };
            var anonymousHttpClient = new HttpClient(anonymousHttpClientHandler);
            // Add an Accept header for JSON format.
            anonymousHttpClient.DefaultRequestHeaders.Accept.Clear();
            anonymousHttpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
            anonymousHttpClient.Timeout = TimeSpan.FromMilliseconds(2000);
            lock (_environmentMutex)
            {
                // The environment is lowercased for the address lookup, while the query string
                // below sends it unchanged.
                anonymousHttpClient.BaseAddress = new Uri(GetServerAddressFromEnvironment(environment.ToLower()));
            }

            var logOutRequest = BuildRequestMessage("api/tasks/LogOutAnonymous/", HttpMethod.Get,
                new KeyValuePair<string, string>("environment", environment),
                new KeyValuePair<string, string>("user", user),
                new KeyValuePair<string, string>("registrationId", registrationId));
            try
            {
                await anonymousHttpClient.GetAsync(logOutRequest.RequestUri);
            }
            catch (Exception ex)
            {
                FreshIOC.Container.Resolve<ICrashReporting>().Report(ex);
            }
            finally
            {
                anonymousHttpClient.Dispose();
            }
        }

        /// <summary>
        /// Returns the text after the first "@@@", trimmed. For example, "bob@@@ test " gives
        /// "test". Without a separator, or with only whitespace after it, the result is "prod".
        /// </summary>
        public string GetEnvironmentFromUsername(string username)
        {
            var match = Regex.Match(username, UsernameEnvironmentRegex,
                RegexOptions.Singleline | RegexOptions.ExplicitCapture);
            var environment = match.Groups["environment"]?.ToString()?.Trim();
            if (!string.IsNullOrEmpty(environment))
                return environment;
            return "prod";
        }

        /// <summary>
        /// Gives only the host name of the environment's base address, without scheme, port or
        /// path. It throws like GetServerAddressFromEnvironment for an unknown name.
        /// </summary>
        private string GetHostFromEnvironment(string environment)
        {
            var uri = new Uri(GetServerAddressFromEnvironment(environment));
            return uri.Host;
        }

        /// <summary>
        /// Loads the embedded XML once, with double-checked locking. Each environment element
        /// becomes one entry, from its name and address child elements. A duplicate or missing name
        /// makes ToDictionary throw, and the table stays unloaded for the next call.
        /// </summary>
        private static Dictionary<string, string> GetServerAddresses()
        {
            if (_serverAddresses == null)
                lock (_environmentMutex)
                {
                    if (_serverAddresses == null)
                    {
                        var thisAssembly = typeof(ServiceAgent).GetTypeInfo().Assembly;
                        using (var stream = thisAssembly
                            .GetManifestResourceStream("VelnoRio.Mobile.SupplierApp.Environments.xml"))
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                var doc = XDocument.Parse(reader.ReadToEnd());
                                _serverAddresses = doc.Root.Elements("environment").ToDictionary(
                                    e => (string) e.Element("name"),
                                    e => (string) e.Element("address"));
                            }
                        }
                    }
                }

            return _serverAddresses;
        }

        /// <summary>
        /// The lookup is case-sensitive, because the dictionary uses the default string comparer.
        /// An unknown name throws ArgumentException.
        /// </summary>
        private static string GetServerAddressFromEnvironment(string environment)
        {
            if (!GetServerAddresses().TryGetValue(environment, out var serverAddress))
                throw new ArgumentException("Unable to lookup environment [" + environment + "]");
            return serverAddress;
        }

        private string GetUsernameWithoutEnvironment(string username)
        {
            var match = Regex.Match(username, UsernameEnvironmentRegex,
                RegexOptions.Singleline | RegexOptions.ExplicitCapture);
            return match.Groups["username"].ToString();
        }

        /// <summary>
        /// Logs the stored session state, then announces it. With a token and network,
        /// LoggedInMessage carries the push type that started the app. With a token but no network,
        /// nothing is sent. Without a token, LoggedOutMessage is sent.
        /// </summary>
        public void Initialize(PushNotificationType? startupPushNotificationType)
        {
            FreshIOC.Container.Resolve<IDeviceLogger>()?.Log("Initialize BEGIN");
            FreshIOC.Container.Resolve<IDeviceLogger>()?
                .Log($"userToken: {(string.IsNullOrEmpty(_settingsStore.GetUserToken()) ? "none" : "set")}");
            FreshIOC.Container.Resolve<IDeviceLogger>()?
                .Log($"pushId: {_settingsStore.GetPushRegistrationId()}");
            FreshIOC.Container.Resolve<IDeviceLogger>()?
                .Log($"environment: {_settingsStore.GetEnvironmentName()}");

            if (LoggedIn())
            {
                FreshIOC.Container.Resolve<IDeviceLogger>()?
                    .Log("Is already logged in");
                if (IsNetworkAvailable() && _sbAvailable)
                {
                    FreshIOC.Container.Resolve<IDeviceLogger>()?
                        .Log("Sending loggedinmessage");

                    MessagingCenter.Send(this, LoggedInMessage, new LoggedInMessageArgs(startupPushNotificationType));
                }
                else
                {
                    FreshIOC.Container.Resolve<IDeviceLogger>()?
                        .Log("Sending oflinemessage");
                }
            }
            else
            {
                FreshIOC.Container.Resolve<IDeviceLogger>()?
                    .Log("Sending loggedoutmessage");
                MessagingCenter.Send(this, LoggedOutMessage);
            }
        }

        /// <summary>
        /// Reads the status afresh on every call instead of reusing the cached value.
        /// </summary>
        private bool IsNetworkAvailable()
        {
            _networkAvailable = _networkStatus.IsNetworkAvailable();
            return _networkAvailable.Value;
        }

        /// <summary>
        /// Uses the OAuth password grant against "token" on the environment taken from the
        /// username. The environment is passed explicitly because none is stored yet. A 400 answer
        /// returns false. Other failures throw. On success the environment, bare username, access
        /// token and push registration id are saved, and LoggedInMessage is sent.
        /// </summary>
        public async Task<bool> LoginAsync(string username, string password)
        {
            var environment = GetEnvironmentFromUsername(username);

            var credentials = new Dictionary<string, string>
            {
                {"grant_type", "password"},
                {"username", GetUsernameWithoutEnvironment(username)},
                {"password", password},
                {"deviceId", "ID?"},
                {"deviceModel", Device.Idiom.ToString()},
                {"devicePlatform", Device.RuntimePlatform},
                {"deviceLocale", _cultureProvider.GetCurrentCultureInfo().Name}
            };

            var pushDeviceToken = _pushNotifications.GetDeviceToken();
            // The push fields are added only when the device has a push token.
            if (!string.IsNullOrWhiteSpace(pushDeviceToken))
            {
                credentials["pushDeviceToken"] = pushDeviceToken;
                credentials["pushNotificationPlatform"] = _pushNotifications.GetPushNotificationPlatform();
            }

            using (var content = new FormUrlEncodedContent(credentials))
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "token") {Content = content};

                // The explicit environment makes GetClient build a client for it, replacing the
                // one for any previously stored environment.
                var response = await SendRequestAsync(request, CancellationToken.None, environment);
                if (HttpStatusCode.BadRequest == response.StatusCode) return false;
                CheckHttpResponse(response);
                var resultContent = await ReadJsonResponseAsync<OAuthResponse>(response.Content);

                _settingsStore.SaveEnvironmentSettings(environment,
                    GetUsernameWithoutEnvironment(username),
                    resultContent.access_token,
                    resultContent.pushRegistrationId
                );
            }

            MessagingCenter.Send(this, LoggedInMessage, new LoggedInMessageArgs(null));
            return true;
        }

        /// <summary>
        /// The badge is cleared first. If a sync holds the lock, its token is cancelled and logout
        /// then waits for the lock, so local data is not reset under a running sync.
        /// </summary>
        public async System.Threading.Tasks.Task LogoutAsync()
        {
            _badgeNumberControl?.SetBadgeNumber(0);
            var lockObtained = await _synchronizeSemaphore.WaitAsync(0);
            try
            {
                if (!lockObtained)
                {
                    _synchronizeCancellationSource?.Cancel();
                    await _synchronizeSemaphore.WaitAsync();
                }
                // This runs before RemoveEnvironmentSettings because the request needs the stored
                // token and environment. Its errors are swallowed, so local logout proceeds even
                // when offline.
                await LogoutFromServer();

                await System.Threading.Tasks.Task.WhenAll(
                    _dataAccessManager.ResetAsync()
                );

                _settingsStore.RemoveEnvironmentSettings();
                // Failing to delete receipt pictures is reported but does not stop the logout.
                try
                {
                    foreach (var file in Directory.GetFiles(
                        Path.Combine(_settingsStore.GetPicturesStorage(), "Receipts")))
                        File.Delete(file);
                }
                catch (Exception ex)
                {
                    _crashReporting.Report(ex);
                }

                FreshIOC.Container.Resolve<IDeviceLogger>()?
                    .Log($"Reset completed. DataAccessManager.Initialize: {_dataAccessManager.IsInitialized}");
                _pushNotifications.UnRegisterForNotifications();
                MessagingCenter.Send(this, LoggedOutMessage);
            }
            finally
            {
                // Released in every case, because both branches above end up holding the lock.
                _synchronizeSemaphore.Release();
            }
        }

        private async System.Threading.Tasks.Task LogoutFromServer()
        {
            try
            {
                var registrationId = _settingsStore.GetPushRegistrationId();
                var request = GetRequest("api/tasks/Logout/", HttpMethod.Get,
                    new KeyValuePair<string, string>("registrationId", registrationId));
                var response = await SendRequestAsync(request, CancellationToken.None);
                CheckHttpResponse(response);
            }
            catch (Exception ex)
            {
                _crashReporting.Report(ex);
            }
        }

        /// <summary>
        /// Same as BuildRequestMessage plus a bearer header. It throws InvalidOperationException
        /// when no token is stored.
        /// </summary>
        private HttpRequestMessage GetRequest(string relativeUrl,
            HttpMethod method, params KeyValuePair<string, string>[] queryParameters)
        {
            var request = BuildRequestMessage(relativeUrl, method, queryParameters);
            string token = _settingsStore.GetUserToken();
            if (string.IsNullOrEmpty(token))
                throw new InvalidOperationException("UserToken was unexpectedly null in GetRequest");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

            return request;
        }

        private static HttpRequestMessage BuildRequestMessage(string relativeUrl, HttpMethod method,
            params KeyValuePair<string, string>[] queryParameters)
        {
            // Builds "relative?key=value&...". With no parameters, "api/tasks/Logout/?" is trimmed
            // to "api/tasks/Logout/". Values are escaped, a null value is sent empty.
            var url = relativeUrl + "?";
            foreach (var pair in queryParameters) url += $"{pair.Key}={Uri.EscapeDataString(pair.Value ?? "")}&";
            var request = new HttpRequestMessage(method, url.TrimEnd('&', '?'));
            return request;
        }

        private bool LoggedIn()
        {
            return !string.IsNullOrEmpty(_settingsStore.GetUserToken());
        }

        /// <summary>
        /// Async void event handler: it waits one second, then runs a non-silent sync. Exceptions
        /// are reported here because they could not reach the raiser of the event.
        /// </summary>
        private async void PushNotificationReceived(object sender, PushNotificationReceivedEventArgs e)
        {
            await System.Threading.Tasks.Task.Delay(1000);
            try
            {
                await SynchronizeAsync();
            }
            catch (Exception ex)
            {
                _crashReporting.Report(ex);
            }
        }

        /// <summary>
        /// A scheduled sync runs silently, so a sync with no changes shows no "no updates" snack.
        /// </summary>
        private async void RequestSyncSilent(object sender, EventArgs e)
        {
            try
            {
                await SynchronizeAsync(true);
            }
            catch (Exception ex)
            {
                _crashReporting.Report(ex);
            }
        }

        /// <summary>
        /// Reads the whole body into a string before Json.NET deserializes it.
        /// </summary>
        private async Task<T> ReadJsonResponseAsync<T>(HttpContent httpContent)
        {
            string readJsonResponse;
            using (var contentStream = await httpContent.ReadAsStreamAsync())
            {
                readJsonResponse = new StreamReader(contentStream).ReadToEnd();
            }

            return JsonConvert.DeserializeObject<T>(readJsonResponse);
        }

        public async Task<bool> RejectTask(Task task)
        {
            return await ChangeTaskStatusAsync(task, TaskStatus.Rejected);
        }

        /// <summary>
        /// Overload for version 1 of the API.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request,
            CancellationToken cancellationToken,
            string environment = null)
        {
            return await SendRequestAsync(request, cancellationToken, 1, environment);
        }

        /// <summary>
        /// The API version travels as a parameter of the Accept header. For example, version 3
        /// gives "application/json; version=3". The header is reset on the shared client before
        /// each send. Name resolution failures, and cancellations not caused by the caller's token,
        /// such as HttpClient's own timeout, become OfflineException. A cancellation by the caller
        /// passes through as TaskCanceledException.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request,
            CancellationToken cancellationToken,
            int version,
            string environment = null)
        {
            try
            {
                var client = GetClient(environment);
                var contentType = new MediaTypeWithQualityHeaderValue("application/json");
                contentType.Parameters.Add(new NameValueHeaderValue("version", version.ToString()));

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(contentType);
                return await client.SendAsync(request, cancellationToken);
            }
            catch (Exception ex) when (ex is WebException webException &&
                                       webException.Status == WebExceptionStatus.NameResolutionFailure ||
                                       ex is TaskCanceledException cEx &&
                                       cEx.CancellationToken != cancellationToken)
            {
                throw new OfflineException(ex);
            }
        }

        public async Task<bool> StartTask(Task task)
        {
            return await ChangeTaskStatusAsync(task, TaskStatus.InProgress);
        }

        /// <summary>
        /// Admits a caller while fewer than two syncs hold a token. For example, counts 0 and 1 are
        /// raised to 1 and 2, while at 2 the caller gets false and its sync returns at once.
        /// </summary>
        private async Task<bool> GetQueueToken()
        {
            await _queueSemaphore.WaitAsync();
            try
            {
                if (queueCount > 1)
                    return false;
                queueCount++;
                return true;
            }
            finally
            {
                _queueSemaphore.Release();
            }
        }

        /// <summary>
        /// Async void, so the decrement may finish after the caller's finally block has moved on.
        /// </summary>
        private async void ReleaseQueueToken()
        {
            await _queueSemaphore.WaitAsync();
            try
            {
                queueCount--;
            }
            finally
            {
                _queueSemaphore.Release();
            }
        }

        private int queueCount = 0;

        public async System.Threading.Tasks.Task SynchronizeAsync()
        {
            await SynchronizeAsync(false);
        }

        /// <summary>
        /// Fails without throwing: cancellation is ignored, a 401 offers a new login, a 500 shows
        /// the offline snack, and everything else is reported. Each service's HandleRequest runs
        /// before the sync lock is taken. Only the server fetch, result handling and storing run
        /// under the lock.
        /// </summary>
        public async System.Threading.Tasks.Task SynchronizeAsync(bool silent)
        {
            var stopWatch = new Stopwatch();
            var log = new LogEntry {Type = "SynchronizeAsyncDebugLog"};
            log.Log("Silent", silent);
            _networkActivityIndicator.Visible = true;
            if (!await GetQueueToken())
                return;
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    try
                    {
                        // Published so LogoutAsync can cancel a sync in progress. It is cleared
                        // again in the finally below, unless a later sync has published its own.
                        _synchronizeCancellationSource = cts;
                        foreach (var service in services)
                        {
                            if (App.DebugLog) stopWatch = Stopwatch.StartNew();
                            await service.HandleRequest(cts.Token);
                            if (App.DebugLog) log.LogTime("Sync_" + service.GetType().Name, stopWatch);
                        }

                        if (App.DebugLog) stopWatch = Stopwatch.StartNew();

                        var messageArgs = new SynchronizationDoneMessageArgs();
                        // Waits without limit. This is the lock LogoutAsync cancels around, and
                        // ChangeTaskStatusAsync falls back to offline while it is held.
                        await _synchronizeSemaphore.WaitAsync();
                        try
                        {
                            if (App.DebugLog)
                            {
                                log.LogTime("SyncSemaphore", stopWatch);
                                stopWatch = Stopwatch.StartNew();
                            }

                            // The window runs from one month before today at midnight to
                            // monthsAhead months after it, both in sortable "s" format.
                            var monthsAhead = 3;
                            cts.Token.ThrowIfCancellationRequested();
                            var propertyEventInformationRequest = GetRequest(
                                "api/tasks/GetPropertyEventInformationForUser/",
                                HttpMethod.Get,
                                new KeyValuePair<string, string>("startDate",
                                    DateTime.Now.Date.AddMonths(-1).ToString("s")),
                                new KeyValuePair<string, string>("endDate",
                                    DateTime.Now.Date.AddMonths(monthsAhead).ToString("s")),
                                new KeyValuePair<string, string>("timeStamp",
                                    (await _dataAccessManager.GetTimestampAsync(cts.Token)).ToString())
                            );
                            var response =
                                await SendRequestAsync(propertyEventInformationRequest, cts.Token, 3);
                            CheckHttpResponse(response);
                            cts.Token.ThrowIfCancellationRequested();
                            if (App.DebugLog)
                            {
                                log.LogTime("Api", stopWatch);
                                stopWatch = Stopwatch.StartNew();
                            }

                            var propertyEventInformation =
                                await ReadJsonResponseAsync<GetPropertyEventInformationForUserResponse>(
                                    response.Content);
                            
                            if (App.DebugLog)
                            {
                                log.LogTime("JSON", stopWatch);
                                stopWatch = Stopwatch.StartNew();
                            }

                            await HandlePropertyEventResult(propertyEventInformation, messageArgs, cts);

                            if (App.DebugLog)
                            {
                                log.LogTime("EventHandling", stopWatch);
                                stopWatch = Stopwatch.StartNew();
                            }

                            // The badge is recounted after the services have handled the result.
                            await UpdateBadgeNumberAsync(cts.Token);
                            // Stored after all services handled the result, and sent again as
                            // timeStamp by the next sync.
                            await _dataAccessManager.SetTimestampAsync(propertyEventInformation.Timestamp,
                                cts.Token);
                            await _dataAccessManager.AdvancedInsertAllAsync(messageArgs.ChangeSets, cts.Token);


                            if (App.DebugLog)
                            {
                                log.LogTime("Database", stopWatch);
                                log.Log("NewEvents", propertyEventInformation.PropertyEvents.Count());
                                await _dataAccessManager.InsertObjectAsync(log, cts.Token);
                            }
                        }
                        finally
                        {
                            _synchronizeSemaphore.Release();
                        }

                        // Outside the lock, so UI notification does not delay status changes
                        // waiting on it.
                        NotifySyncDone(messageArgs, silent);
                    }
                    catch (OperationCanceledException)
                    {
                        // Swallow exception
                    }
                    finally
                    {
                        cts.Dispose();
                        Interlocked.CompareExchange(ref _synchronizeCancellationSource, null, cts);
                    }
                }
            }
            catch (HttpRequestException webException)
            {
                // The error is routed by the exception message text. A 401 or 500 is found within
                // it, as the runtimes word the message differently, and anything else is reported.
                switch (webException.Message)
                {
                    case string message when message.Contains("401 (Unauthorized)"):
                        RequestLogin();
                        break;
                    case string message when message.Contains("500 (Internal Server Error)"):
                        OfflineMode();
                        break;
                    default:
                        _crashReporting.Report(webException);
                        break;
                }
            }
            catch (Exception ex)
            {
                _crashReporting.Report(ex);
            }
            finally
            {
                ReleaseQueueToken();
                _networkActivityIndicator.Visible = false;
            }
        }

        /// <summary>
        /// Shows the no-connection snack; nothing else changes.
        /// </summary>
        private void OfflineMode()
        {
            var service = DependencyService.Get<IUserNotificationService>();
            var text = Resources.SnackBarNoConnection;
            service.Snack(text);
        }

        /// <summary>
        /// The snack's action sends ReloginMessage for whatever listens to start a new login.
        /// </summary>
        private void RequestLogin()
        {
            var service = DependencyService.Get<IUserNotificationService>();
            var text = Resources.SnackBarPaswordExpired;
            service.Snack(text, 5000, Resources.SnackBarLogin, sa => { MessagingCenter.Send(this, ReloginMessage); });
        }

        /// <summary>
        /// When GetNotificationSnackText returns empty, which happens only for a silent sync with
        /// no changes, neither the SynchronizationDoneMessage nor a snack is sent.
        /// </summary>
        private void NotifySyncDone(SynchronizationDoneMessageArgs messageArgs, bool silent)
        {
            var text = GetNotificationSnackText(messageArgs, silent);
            if (text == string.Empty)
                return;
            MessagingCenter.Send(this, SynchronizationDoneMessage, messageArgs);

            if (text != string.Empty)
            {
                var service = DependencyService.Get<IUserNotificationService>();
                service.Snack(text);
            }
        }

        /// <summary>
        /// Max equals the total only when at most one count is non-zero. For example, 2 new tasks
        /// and nothing else give the new-tasks text with 2, while 1 new and 1 updated give max 1
        /// against total 2, so the several-updates text.
        /// </summary>
        private string GetNotificationSnackText(SynchronizationDoneMessageArgs messageArgs, bool silent)
        {
            var addedCount = messageArgs.NewTasks.Count;
            var updatedCount = messageArgs.UpdatedTasks.Count;
            var unassignedCount = messageArgs.UnassignedTasks.Count;
            var totalCount = addedCount + updatedCount + unassignedCount;

            if (Math.Max(Math.Max(addedCount, updatedCount), unassignedCount) != totalCount)
                return Resources.SnackBarSeveralUpdates;
            if (addedCount != 0) return string.Format(Resources.SnackBarNewTasks, addedCount);
            if (updatedCount != 0) return string.Format(Resources.SnackBarUpdatedTasks, updatedCount);
            if (unassignedCount != 0) return string.Format(Resources.SnackBarRemovedTasks, unassignedCount);
            if (silent)
                return string.Empty;
            return Resources.SnackBarNoUpdates;
        }

        /// <summary>
        /// Sends only the archive message. Unlike NotifySyncDone, it shows no snack.
        /// </summary>
        public void NotifySyncOfArchiveDone(SynchronizationDoneMessageArgs messageArgs)
        {
            MessagingCenter.Send(this, SynchronizationOfArchiveDoneMessage, messageArgs);
        }
        
        /// <summary>
        /// Each service handles the same response and adds to the shared messageArgs, in
        /// subscription order. Cancellation is checked after each service, so a cancelled sync
        /// stops before later ones run.
        /// </summary>
        public async System.Threading.Tasks.Task HandlePropertyEventResult(
            GetPropertyEventInformationForUserResponse propertyEventInformation,
            SynchronizationDoneMessageArgs messageArgs, CancellationTokenSource cts)
        {
            foreach (var service in services)
            {
                await service.HandleResult(propertyEventInformation, messageArgs, cts.Token);
                cts.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Shows the number of tasks with Committed status. It does nothing when no badge control
        /// was given.
        /// </summary>
        internal async System.Threading.Tasks.Task UpdateBadgeNumberAsync(CancellationToken cancellationToken)
        {
            if (_badgeNumberControl != null)
            {
                var n = await _dataAccessManager.GetTaskCount(TaskStatus.Committed, cancellationToken);
                _badgeNumberControl.SetBadgeNumber(n);
            }
        }

        /// <summary>
        /// Sends all requests in one PUT and returns the server's list of results as given.
        /// </summary>
        private async Task<List<UpdateTaskStatusResponse>> UpdateTaskStatus(CancellationToken cancellationToken,
            IEnumerable<UpdateTaskStatusRequest> updateTaskStatusInfo)
        {
            var updateTasksStatusRequest = new UpdateTasksStatusRequest
            {
                Tasks = updateTaskStatusInfo.ToArray()
            };
            using (var content = new StringContent(JsonConvert.SerializeObject(updateTasksStatusRequest),
                Encoding.UTF8, "application/json"))
            {
                var httpRequest =
                    GetRequest("api/tasks/UpdateTaskStatus/", HttpMethod.Put);
                httpRequest.Content = content;
                var response = await SendRequestAsync(httpRequest, cancellationToken);
                CheckHttpResponse(response);
                var updateTaskStatusResult =
                    await ReadJsonResponseAsync<UpdatedTasksStatusResponse>(response.Content);
                return updateTaskStatusResult.UpdatedTasks;
            }
        }

        /// <summary>
        /// Disposes only the current shared client and handler.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            _httpClientHandler?.Dispose();
        }

        public void Subscribe(IService service, bool first)
        {
            if (first)
            {
                services.Insert(0, service);
            }
            else
            {
                services.Add(service);
            }
        }
    }

    /// <summary>
    /// Field names are lowercase to match the token endpoint's JSON. The agent reads only
    /// access_token and pushRegistrationId from it.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class OAuthResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string expires_in { get; set; }
        public string userName { get; set; }
        public string pushRegistrationId { get; set; }
    }
}
