using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using System.ComponentModel;

namespace InAppAnalytics
{
	public partial class Analytics : IDisposable
	{
		/// <summary>
		/// Numeric values are written into each event as the "et" field, so they must not be
		/// renumbered; the opt-out code finds a session start by the text "et\":8".
		/// </summary>
		public enum EventTypes
		{
			ErrorEvent           = 2,
			ActivityEvent        = 3,
			SessionStartEvent    = 8,
			SessionStopEvent     = 9,
			SystemEventEvent     = 10
		};

		private bool mInitialized;
		private AnalyticsData mAnalyticsData = new AnalyticsData();

		/// <summary>
		/// A single shared instance. Instance() counts references and Dispose only tears down state
		/// when the count falls back to zero.
		/// </summary>
		private static Analytics sAnalytics = null;
		private static int sReferenceCount = 0;
		private static bool sSingletonDisposed = false;
		/// <summary>
		/// Set by SaveState and cleared by RestoreAnalytics or a new instance. While it is set, the
		/// public API methods throw rather than touch state that has already been handed to
		/// PhoneApplicationService.
		/// </summary>
		private static bool sSaveStateCalled = false;
		private static IsolatedStorageSettings sApplicationSettings = IsolatedStorageSettings.ApplicationSettings;
		private static object sAppSettingsLock = new object();
		private static PersistentAnalyticsData sPersistentAnalyticsData = new PersistentAnalyticsData();
		/// <summary>
		/// Serial queue of background workers. Only the first node runs. Its RunWorkerCompleted
		/// handler removes it and starts the next one, so the work runs in the order it was queued.
		/// </summary>
		private static LinkedList<BackgroundWorker> sWorkQueue = new LinkedList<BackgroundWorker>();
		/// <summary>
		/// Points to the single pending send worker, or is null when none is queued. Other work is
		/// inserted before it so that a send always follows the writes and starts queued ahead of
		/// it.
		/// </summary>
		private static LinkedListNode<BackgroundWorker> sDataSender;
		private static object sWorkQueueLock = new object();
		private static List<AnalyticsRequest> sActiveRequests = new List<AnalyticsRequest>();
		private static object sActiveRequestListLock = new object();
		/// <summary>
		/// While AbortRequests clears the list, response callbacks skip removing their request, so
		/// that the list is not changed during that foreach.
		/// </summary>
		private static bool sAbortInProgress = false;
		private static object sApiLock = new object();
		private static Uri sCDBUri = new Uri(Environment.GetEnvironmentVariable("ANALYTICS_CONFIG_URI") ?? "https://config-service.example/");
		private static object sCDBRequestLock = new object();
		private static bool sCDBRequestInProgress = false;
		private static int sMaximumBundleSize = 100;
		private static int sMaximumFilesInCache = 50;
		private static int sMaximumAmountOfCustomParams = 20;
		private static int sMaximumKeyLength = 255;
		private static int sMaximumValueLength = 1000;
		private static int sMaxShortParamLength = 100;
		private static int sMaxLongParamLength = 1000;
		private static string sOptIn = "optIn";
		private static string sOptOut = "optOut";
		/// <summary>
		/// Matches the text that LogEventSync writes for a SessionStartEvent (value 8). It must
		/// change if the event JSON layout or the enum value changes.
		/// </summary>
		private static string sStartEventPrefix = "et\":8";
		private static string sAnalyticsDataDirectory = "analytics";
		private static string sAnalyticsEventDataFileSearch = "analytics-events*.dat";
		/// <summary>
		/// {0} takes a new Guid, so every bundle gets its own file. The search pattern above must
		/// still match the names this template produces.
		/// </summary>
		private static string sAnalyticsEventDataFileTemplate = "analytics-events{0}.dat";
		/// <summary>
		/// {0} is the app key, so unclosed-session markers are kept separately for each app key.
		/// </summary>
		private static string sAnalyticsUnclosedSessionKey = "analytics-unclosed-session-{0}";
		/// <summary>
		/// This key has no {0} placeholder, so string.Format with AppKey leaves it unchanged.
		/// SaveState and RestoreAnalytics therefore use the same key.
		/// </summary>
		private static string sAnalyticsDataKey = "analytics-data";
		private static string sPersistentDataKey = "analytics-data-persistent";

		/// <summary>
		/// Static constructor, restores persistent data from application settings
		/// </summary>
		static Analytics()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// Runs before any instance exists. FilesInCache is recounted from the files actually
			// on disk, so a stale saved count cannot block writing.
			RestoreDataFromAppSettings();
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}

		/// <summary>
		/// Constructor
		/// </summary>
		private Analytics()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// A fresh instance starts out usable even if an earlier one was saved and then
			// dropped.
			sSaveStateCalled = false;
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Static Singleton method Instance()
		/// </summary>
		/// <returns>Analytics object instance</returns>
		public static Analytics Instance()
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (sAnalytics == null)
				{
					sAnalytics = new Analytics();
				}
				// Every Instance() call must be matched by a Dispose() call. Cleanup only runs
				// when the count reaches zero.
				sReferenceCount++;
				// A later Instance() call after a full dispose makes Dispose work again.
				sSingletonDisposed = false;
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
				return sAnalytics;
			}
		}
		
		/// <summary>
		/// Destructor should not do anything, because it is never wise to rely
		/// on destructor being called. Use Dispose-method instead.
		/// However default finalizer is NEEDED in C#, because if finalizer is missing,
		/// (implicit) Dispose cannot be called from it, so just put logging here and
		/// do other clean up at Dispose()
		/// </summary>
		~Analytics()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Dispose-method to clean up all resources used by this Analytics singleton object.
		/// Dispose- or Use-method should always be called when this object
		/// is no longer needed.
		/// </summary>
		public void Dispose()
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (!sSingletonDisposed)
				{
					Dispose(true);
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			}
		}

		/// <summary>
		/// Initialize InApp Analytics. This function needs only to be called once from
		/// some response to PhoneApplicationService.Launching event, for example
		/// App(ication) constructor-method.
		/// Initializing enables InApp Analytics in default mode. 
		/// 1) MimunumEventBundleSize is 1. Each Event is send in own bundle immediately
		///    after calling LogEvent() or Start()-methods.
		/// </summary>
		/// <param name="appKey">Application Key received from Developer Portal</param>
		/// <param name="appVer">Application version as dot separated numbers</param>
		/// <param name="customAppParameters">Application specific key-value pairs.
		/// Can be left empty.
		/// </param> 
		public void Initialize(string                       appKey, 
		                       string                       appVer, 
		                       Dictionary<string,string>    customAppParameters = null)
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (sSaveStateCalled)
				{
					// Object state now lives in PhoneApplicationService.State. Changing it here
					// would diverge from the saved copy.
					throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
				}
				if (mInitialized)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " - Analytics object is already initialized.");
					// A second Initialize call with different values throws. Identical values are
					// ignored, so repeated launch handlers do no harm.
					ThrowExceptionIfParametersAreDifferent(appKey, appVer, customAppParameters);
					return;
				}

				// appKey and appVer must not be null; Length would throw. Values over 100
				// characters are cut to 100.
				if (appKey.Length > sMaxShortParamLength)
				{
					appKey = appKey.Substring(0, sMaxShortParamLength);
				}
				if (appVer.Length > sMaxShortParamLength)
				{
					appVer = appVer.Substring(0, sMaxShortParamLength);
				}
				mAnalyticsData.AppKey = appKey;
				mAnalyticsData.AppVer = appVer;
				// Parameters that fail validation are dropped silently and the previous dictionary
				// is kept. A copy is stored so that later changes by the caller do not alter the
				// envelope.
				if (ValidateCustomParameters(customAppParameters))
				{
					mAnalyticsData.CustomAppParameters = new Dictionary<string,string>(customAppParameters);
				}
				// Init is queued before the send, because it builds the Header and Common blocks
				// that the envelope needs.
				InitAnalyticsAsync();
				SendDataAsync();
				// Check for network availability changes to retry sending cached data
				NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkChange);
				mInitialized = true;
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			}
		}

		/// <summary>
		/// Log sessionStart event and start a new session. 
		/// InApp Analytics is provided with an optIn loggingEnabled setting, 
		/// which is true as default after INApp Analytics is initialized. 
		/// The call of start-method is ignored, if the loggingEnabled is false. 
		/// </summary>
		/// <param name="screenName">Application name or location within application</param>
		/// <param name="customParameters">Application specific key-value pairs.
		/// Should be left empty null.</param>
		public void Start(string                     screenName, 
		                  Dictionary<string,string>  customParameters = null)
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " + logging enabled: " + sPersistentAnalyticsData.LoggingEnabled);
				if (sSaveStateCalled)
				{
					throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
				}
				if (!mInitialized)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " - Object is not initalized. Call Initalize(...)-method first.");
					return;
				}
				// screenName must not be null. It is cut to 1000 characters.
				if (screenName.Length > sMaxLongParamLength)
				{
					screenName = screenName.Substring(0, sMaxLongParamLength);
				}
				if (ValidateCustomParameters(customParameters))
				{
					// The dictionary is copied because the worker reads it later on another
					// thread.
					StartAsync(screenName, "sessionStart", new Dictionary<string,string>(customParameters));
				}
				else
				{
					StartAsync(screenName, "sessionStart");
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			}
		}
		
		/// <summary>
		/// Store an InApp Analytics event. InApp Analytics is provided with an optIn 
		/// loggingEnabled setting, which is true as default after Initializa. 
		/// The logEvent is ignored, if the loggingEnabled is false. 
		/// </summary>
		/// <param name="type">Error, activity, system event or stop. This parameter 
		/// is used for statistical separation of the events in the backend.</param>
		/// <param name="screenName">Application name or location within application</param>
		/// <param name="eventName">Name of the event where the LogEvent is called</param>
		/// <param name="customParameters">Application specific key-value pairs.
		/// Should be left empty null.</param>
		public void LogEvent(EventTypes                   type, 
		                     string                       screenName, 
		                     string                       eventName, 
		                     Dictionary<string, string>   customParameters = null)
		{
			lock (sApiLock)
			{
				LogMsg(	MethodBase.GetCurrentMethod().Name + " + logging enabled: " + sPersistentAnalyticsData.LoggingEnabled);
				if (sSaveStateCalled)
				{
					throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
				}
				LogEventWithoutAPILock(type, screenName, eventName, customParameters);
				LogMsg(	MethodBase.GetCurrentMethod().Name + " -");
			}
		}

		/// <summary>
		/// Store sessionStop event and close active session.
		/// Call this method when the application is closed.
		/// InApp Analytics should be used for foreground apps only.
		/// </summary>
		/// <param name="screenName">Application name or location within application</param>
		public void Stop(string screenName)
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (sSaveStateCalled)
				{
					throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
				}
				Stop(screenName, "appClose");
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			}
		}

		/// <summary>
		/// Set the maximum amount of bundles that this Analytics instance
		/// is allowed to store in cache at same time. If the cache is full
		/// because sending has failed for some reason, one should call this
		/// method to allow more events to be cached so that they can be sent
		/// later, after network connection is available again. The allowed
		/// range for the maximum amount of cached bundles is 1-50. Values
		/// outside this range are ignored.
		/// </summary>
		public static int MaxBundlesInCache
		{
			get {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name);
					return sPersistentAnalyticsData.MaxBundlesInCache;
				}
			}
			set {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " " + value);
					// The range is 1 to sMaximumFilesInCache (50). Other values are ignored
					// without an error.
					if (value >= 1 && value <= sMaximumFilesInCache)
					{
						sPersistentAnalyticsData.MaxBundlesInCache = value;
					}
				}
			}
		}

		/// <summary>
		/// A setter method to set the maximum amount of events in single bundle.
		/// Default is 1, because sending each event immediately saves resources.
		/// Valid range for bundle size is 1 - 100. Values outside this range
		/// are ignored.
		/// </summary>
		public int MinimumBundleSize
		{
			get {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name);
					return mAnalyticsData.MinimumBundleSize;
				}
			}
			set {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " " + value);
					// The range is 1 to sMaximumBundleSize (100). 0 and negative values are
					// ignored.
					if (value > 0 && value <= sMaximumBundleSize)
					{
						mAnalyticsData.MinimumBundleSize = value;
					}
				}
			}
		}

		/// <summary>
		/// Method is used to set application language in analytics-events. 
		/// Setting ApplicationLanguage will override the language defined in client, 
		/// if InApp Analytics is initialized with empty "customAppParameters" parameter, 
		/// i.e. "customAppParameters" is empty dictionary. "default" is received, if you 
		/// do not call this method with a valid string. This method should be called as 
		/// soon as possible in the application start to capture activity and system events.
		/// The length of the attribute must be less than 100 characters.
		/// </summary>
		/// <param name="applicationLanguage">A string representing the language in the app.</param>
		public static String ApplicationLanguage 
		{
			get {
				lock (sApiLock)
				{
					return sPersistentAnalyticsData.AppLang;
				}
			}
			set {
				lock (sApiLock)
				{
					// Only values of 99 characters or fewer are accepted, since the check is
					// strictly less than 100. A null value throws on Length unless it equals the
					// current value.
					if (value != sPersistentAnalyticsData.AppLang && value.Length < sMaxShortParamLength)
					{
						sPersistentAnalyticsData.AppLang = value;
						if (sAnalytics != null)
						{
							// Rebuilds Common so that later envelopes carry the new "al" field.
							// With no instance yet, InitAnalyticsData picks up AppLang later.
							sAnalytics.UpdateCommon(value);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true if InApp Analytics is collecting data.
		/// If set to false, InApp Analytics will make sure all currently running 
		/// sessions are closed with an "optOut" event indicating the user wished 
		/// GPS or analytics to be switched off. An received "optOut" event always 
		/// stops any logging (even if all opted in during the same session) and 
		/// disables further session start and log event recording. Any cached 
		/// events are removed from client cache.
		/// </summary>
		public static bool LoggingEnabled
		{
			get {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name);
					return sPersistentAnalyticsData.LoggingEnabled;
				}
			}
			set {
				lock (sApiLock)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " " + value);
					if (sSaveStateCalled)
					{
						throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
					}
					if (sPersistentAnalyticsData.LoggingEnabled != value)
					{
						// The shared instance is used without taking a reference, so the setter
						// needs no matching Dispose.
						if (sAnalytics == null)
						{
							sAnalytics = new Analytics();
						}
						sAnalytics.HandleLoggingStateChange(value);
					}
				}
			}
		}
		
		/// <summary>
		/// Save current state of analytics session. In Windows Phone 7 multitasked apps apps 
		/// may be terminated after they have gone to tombstoning state. To make sure 
		/// Analytics state can be restored in this case, call SaveState-method 
		/// in Application.Deactivated event and RestoreAnalytics-method
		/// in Application.Activated event.
		/// </summary>
		public void SaveState(string screenName)
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (sSaveStateCalled)
				{
					throw new Exception("Method call is not allowed. Object's state is saved. Call Analytics.RestoreAnalytics() first.");
				}
				// Queued work is cancelled and in-flight requests are aborted before the snapshot,
				// so no worker changes mAnalyticsData after it has been stored.
				ClearWorkQueue();
				AbortRequests();
				if (mAnalyticsData.SessionId != null)
				{
					// The event is logged straight away with writeToCache false, so it is not
					// bundled for sending here. The write that follows puts it in a file for the
					// next run to send.
					LogEventSync(EventTypes.ActivityEvent, screenName, "stateSaved", null, false);
					WriteDataToIsolatedStorage(mAnalyticsData.Events);
					mAnalyticsData.LastScreen = screenName;
				}
				// String.Format does nothing to this key, so it is the same key that
				// RestoreAnalytics looks up.
				PhoneApplicationService.Current.State[string.Format(sAnalyticsDataKey, mAnalyticsData.AppKey)] = mAnalyticsData;
				PhoneApplicationService.Current.State[sPersistentDataKey] = sPersistentAnalyticsData;
				// The persistent data is also written to app settings, because
				// PhoneApplicationService.State does not survive a full termination.
				SavePersistentDataToAppSettings();
				sSaveStateCalled = true;
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			}
		}

		/// <summary>
		/// This method is to check if Analytics instance needs to be restored 
		/// after Application has been tombstoned. Initialize-method should be 
		/// called if this method returns null.
		/// </summary>
		/// 
		/// <returns>
		/// Restored Analytics instance. Null if there is no need to restore 
		/// the instance from PhoneApplicationService.State.
		/// </returns>
		public static Analytics RestoreAnalytics()
		{
			lock (sApiLock)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				// Only rebuilds the instance when none is alive and state was saved. A live
				// instance, for example after a fast resume, is reused as it is.
				if (sAnalytics == null && 
				    PhoneApplicationService.Current.State.ContainsKey(sAnalyticsDataKey))
				{
					sAnalytics = new Analytics();
					// As in Instance(): the restored instance is the caller's reference, which its
					// Dispose releases.
					sReferenceCount++;
					sSingletonDisposed = false;
					sAnalytics.RestoreDataFromPhoneApplicationService();
				}
				if (sAnalytics != null && sAnalytics.mAnalyticsData.SessionId != null)
				{
					// Log event, though in code we call LogEvent without API lock
					// since the API lock is already obtained by calling thread
					sAnalytics.LogEventWithoutAPILock(EventTypes.ActivityEvent, sAnalytics.mAnalyticsData.LastScreen, "stateRestored", null);
				}
				// Cleared whether or not anything was restored, so the API becomes usable again.
				sSaveStateCalled = false;
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
				return sAnalytics;
			}
		}
		
		
		/// <summary>
		/// Dispose-method cleans up all the resources that this Analytics class uses.
		/// If sSingletonDisposed is already set, then Dispose-method is not called.
		/// disposing-parameter is used to check how Dispose-method is called:
		/// - true: the method has been called directly or indirectly by a user's code. 
		///         Managed and unmanaged resources can be disposed
		/// - false:  the method has been called by the runtime from inside the finalizer,
		///         and you should not reference other objects. Only unmanaged 
		///         resources can be disposed
		/// </summary>
		/// 
		/// <param name="disposing">
		/// True if managed and unmanaged resources can be disposed. False if only 
		/// unmanaged resources can be disposed.
		/// </param>
		private void Dispose(bool disposing)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// Decremented on every call. Cleanup only happens when the last reference is released.
			sReferenceCount--;
			if (disposing && sReferenceCount == 0)
			{
				try
				{
					// In-flight requests are aborted and queued work is stopped before the cache
					// files are deleted, so that no worker writes or reads files that are being
					// removed.
					AbortRequests();
					ClearWorkQueue();
					// As in Stop: the cleared queue no longer holds the sender, so a later
					// instance could never queue a new send.
					sDataSender = null;
					using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (storage.DirectoryExists(sAnalyticsDataDirectory))
						{
							List<string> eventDataFilesList = new List<string>(storage.GetFileNames(Path.Combine(sAnalyticsDataDirectory, sAnalyticsEventDataFileSearch)));
							RemoveFilesFromIsolatedStorage(eventDataFilesList);
						}
					}
					// Removed while AppKey still names this session's marker.
					RemoveUnclosedSessionId();
					// Reinitialize the instance - everything is closed and removed,
					// it would be confusing, if singleton object fields would contain old data
					mAnalyticsData = new AnalyticsData();
					// Persistent settings go back to defaults, which forgets the backend Uri; the
					// user's choice of logging is kept.
					bool loggingEnabled = sPersistentAnalyticsData.LoggingEnabled;
					sPersistentAnalyticsData = new PersistentAnalyticsData();
					sPersistentAnalyticsData.LoggingEnabled = loggingEnabled;
					SavePersistentDataToAppSettings();
					NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkChange);
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
				sAnalytics = null;
				mInitialized = false;
				sSingletonDisposed = true;
				// The finalizer only logs, so suppressing it removes needless finalization work.
				GC.SuppressFinalize(this);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Restore global state of the Analytics object from 
		/// PhoneApplicationService.Current.State[]
		/// </summary>
		private void RestoreDataFromPhoneApplicationService()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// The "as" casts leave null if the stored types do not match. Later code would then
			// fail on those nulls.
			mAnalyticsData = PhoneApplicationService.Current.State[sAnalyticsDataKey] as AnalyticsData;
			sPersistentAnalyticsData = PhoneApplicationService.Current.State[sPersistentDataKey] as PersistentAnalyticsData;
			// Restored data already has AppKey, Header and Common, so Initialize is not called
			// again.
			mInitialized = true;
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Throw Exception if parameters are not in sync
		/// </summary>
		/// <param name="appKey">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="appVer">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customAppParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		private void ThrowExceptionIfParametersAreDifferent(string appKey, 
		                                                    string appVer, 
		                                                    Dictionary<string,string> customAppParameters)
		{
			if (appKey != mAnalyticsData.AppKey)
			{
				throw new Exception("Failed to initialize Analytics object with key: " + appKey + 
				                    "\nAnalytics object is already initalized with key: " + mAnalyticsData.AppKey);
			}
			if (appVer != mAnalyticsData.AppVer)
			{
				throw new Exception("Failed to initialize Analytics object with version: " + appVer + 
				                    "\nAnalytics object is already initalized with version: " + mAnalyticsData.AppVer);
			}
			// A null argument is treated like an empty dictionary. An empty dictionary always
			// matches, so only keys that differ in a given dictionary cause an error.
			if (customAppParameters == null)
			{
				customAppParameters = new Dictionary<string,string>();
			}
			// The flag is true when a mismatch was found, even though its name says the opposite.
			bool isSame = false;
			foreach (KeyValuePair<string, string> pair in customAppParameters)
			{
				if (mAnalyticsData.CustomAppParameters.ContainsKey(pair.Key) &&
				    mAnalyticsData.CustomAppParameters[pair.Key] == pair.Value)
				{
					// OK
				}
				else
				{
					isSame = true;
					break;
				}
			}
			if (isSame)
			{
				string errorMsg = "Failed to initialize Analytics object with customParameters: ";
				foreach (KeyValuePair<string, string> pair in customAppParameters)
				{
					errorMsg += "(" + pair.Key + "," + pair.Value + ")";
				}
				errorMsg += "\nAnalytics object is already initalized with customParameters: ";
				foreach (KeyValuePair<string, string> pair in mAnalyticsData.CustomAppParameters)
				{
					errorMsg += "(" + pair.Key + "," + pair.Value + ")";
				}
				throw new Exception(errorMsg);
			}
		}

		/// <summary>
		/// Internal Stop method to close current session.
		/// </summary>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="closeReason">
		/// A <see cref="System.String"/>
		/// </param>
		private void Stop(string screenName, string closeReason)
		{
			// Queued events that have not run yet are cancelled and never logged. Only the stop
			// event below is recorded.
			ClearWorkQueue();
			if (mAnalyticsData.SessionId == null)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " - Failed to stop the session. Session is not started. Returning.");
				return;
			}
			if (screenName.Length > sMaxLongParamLength)
			{
				screenName = screenName.Substring(0, sMaxLongParamLength);
			}
			if (closeReason.Length > sMaxLongParamLength)
			{
				closeReason = closeReason.Substring(0, sMaxLongParamLength);
			}
			// The stop event is written to the file directly instead of in the background. This
			// makes sure it is on disk before the session id is cleared.
			LogEventSync(EventTypes.SessionStopEvent, screenName, closeReason);
			WriteDataToIsolatedStorage(mAnalyticsData.Events);
			RemoveUnclosedSessionId();
			// Clearing the session makes later LogEventSync calls no-ops until a new Start.
			mAnalyticsData.SessionId = null;
			// The pending sender reference is dropped because the queue has just been cleared.
			// Without this, SendDataAsync would never queue a new send.
			sDataSender = null;
			AbortRequests();
			SavePersistentDataToAppSettings();
		}
		
		/// <summary>
		/// A method to validate custom parameters
		/// </summary>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		private bool ValidateCustomParameters(Dictionary<string,string> customParameters)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			bool validationOk = false;
			// null, empty or more than 20 entries all fail. A single key over 255 characters or
			// value over 1000 characters fails the whole set. Null keys or values throw.
			if (customParameters != null &&
			    customParameters.Count > 0 && 
			    customParameters.Count <= sMaximumAmountOfCustomParams)
			{
				foreach (KeyValuePair<string, string> pair in customParameters)
				{
					if (pair.Key.Length > sMaximumKeyLength ||
					    pair.Value.Length > sMaximumValueLength)
					{
						validationOk = false;
						break;
					}
					validationOk = true;
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " - returns " + validationOk);
			return validationOk;
		}
		
		/// <summary>
		/// Asynchronous method for initalizing. This initialization work must be put in
		/// queue to ensure that all method calls are handled in order
		/// </summary>
		private void InitAnalyticsAsync()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			lock (sWorkQueueLock)
			{
				// Contains checks that the sender is still queued. After ClearWorkQueue,
				// sDataSender may point to a node that is no longer in the list, and AddBefore
				// would throw.
				if (sDataSender != null && sWorkQueue.Contains(sDataSender.Value))
				{
					// Make init first, before data is sent, because init builds
					// the header data which is needed in sending
					sWorkQueue.AddBefore(sDataSender, GetBackgroundWorkerForInit());
				}
				else
				{
					sWorkQueue.AddLast(GetBackgroundWorkerForInit());
				}
				// If this is the only item, nothing is running to chain to it, so it is started
				// here. Otherwise the completion handler of the running worker starts it.
				if (sWorkQueue.Count == 1)
				{
					sWorkQueue.First.Value.RunWorkerAsync();
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// The initalizing is done in a worker instance to always do it in same thread
		/// </summary>
		/// <returns>
		/// A <see cref="LinkedListNode<BackgroundWorker>"/>
		/// </returns>
		private LinkedListNode<BackgroundWorker> GetBackgroundWorkerForInit()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = GetBackgroundWorker();
			bw.DoWork += (sender, args) => 
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				try
				{
					InitAnalyticsData();
					// A new run may ask the configuration service again.
					sPersistentAnalyticsData.CDBRequestMade = false;
					// Must run after InitAnalyticsData, because the stop event for the old session
					// is written with the current AppKey.
					CheckUnclosedSession();
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			};
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			return new LinkedListNode<BackgroundWorker>(bw);
		}
		
		/// <summary>
		/// Log event asynchronously so that all logged events are handled in order
		/// </summary>
		/// <param name="type">
		/// A <see cref="EventTypes"/>
		/// </param>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		private void LogEventAsynch(EventTypes                  type, 
		                            string                      screenName, 
		                            string                      eventName, 
		                            Dictionary<string, string>  customParameters = null)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			lock (sWorkQueueLock)
			{
				if (sDataSender != null && sWorkQueue.Contains(sDataSender.Value))
				{
					sWorkQueue.AddBefore(sDataSender, GetBackgroundWorkerForLogEvent(type, screenName, eventName, customParameters));
				}
				else
				{
					sWorkQueue.AddLast(GetBackgroundWorkerForLogEvent(type, screenName, eventName, customParameters));
				}
				if (sWorkQueue.Count == 1)
				{
					sWorkQueue.First.Value.RunWorkerAsync();
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Background worker for logging event
		/// </summary>
		/// <param name="type">
		/// A <see cref="EventTypes"/>
		/// </param>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="LinkedListNode<BackgroundWorker>"/>
		/// </returns>
		private LinkedListNode<BackgroundWorker> GetBackgroundWorkerForLogEvent(EventTypes                 type, 
		                                                                        string                     screenName, 
		                                                                        string                     eventName, 
		                                                                        Dictionary<string, string> customParameters)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = GetBackgroundWorker();
			bw.DoWork += (sender, args) =>
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				// Set by ClearWorkQueue for the worker at the head of the queue.
				if (bw.CancellationPending)
				{
					args.Cancel = true;
					LogMsg(MethodBase.GetCurrentMethod().Name + " -");
					return;
				}
				try
				{
					LogEventSync(type, screenName, eventName, customParameters);
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			};
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			return new LinkedListNode<BackgroundWorker>(bw);
		}
		
		/// <summary>
		/// Backend sending logEvent functionality
		/// </summary>
		/// <param name="type">
		/// A <see cref="EventTypes"/>
		/// </param>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		/// <param name="writeToCache">
		/// A <see cref="System.Boolean"/>
		/// </param>
		private void LogEventSync(EventTypes                  type, 
		                          string                      screenName, 
		                          string                      eventName, 
		                          Dictionary<string, string>  customParameters = null,
		                          bool                        writeToCache = true)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// Events sent before Start runs are dropped.
			if (mAnalyticsData.SessionId == null)
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " - Failed to log event. Session is not started. Returning.");
				return;
			}
			string timestamp;
			string timeZone;
			string sendData;
			string param;
			// DateTime.Now, which is local time, is used, so the "ts" value includes the local
			// offset. The offset is also sent separately in "tz".
			TimeSpan t = DateTime.Now - new DateTime(1970, 1, 1);
			long epochTime = (long)t.TotalMilliseconds;
			timestamp = epochTime.ToString();
			// Hours and minutes as one number, for example +2:00 gives 200 and -5:30 gives -530.
			// The value is written unquoted.
			timeZone = (TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours * 100 + 
			    TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Minutes).ToString();
			// The values are not escaped for JSON. A quote inside a name would break the event.
			sendData = "{" + 
				String.Format(" \"ts\":{0}, \"tz\":{1}, \"s\":\"{2}\", \"et\":{3}, \"ev\":\"{4}\", \"si\":\"{5}\"",
				              new object[] { timestamp, timeZone, screenName, (int)type, eventName, mAnalyticsData.SessionId });
			if (customParameters != null && customParameters.Count > 0)
			{
				param = ", \"tt\":{";
				foreach (KeyValuePair<string, string> pair in customParameters)
				{
					param += string.Format("\"{0}\":\"{1}\",", pair.Key, pair.Value);
				}
				// The trailing comma after the last pair is removed. The Count check above makes
				// sure there is one.
				param = param.Remove(param.LastIndexOf(','));
				param += "}";
				sendData += param;
			}
			sendData += " }";
			mAnalyticsData.Events.Add(sendData);


			// Only activity and error events with writeToCache set count toward a bundle. Starts
			// and stops stay buffered until a write.
			if ((type == EventTypes.ActivityEvent || type == EventTypes.ErrorEvent) &&
			    writeToCache != false)
			{
				mAnalyticsData.CurrentEventCount++;
				if (mAnalyticsData.CurrentEventCount >= mAnalyticsData.MinimumBundleSize)
				{
					// A copy is handed to the background writer because the buffer is cleared
					// straight away.
					WriteDataToIsolatedStorageAsync(new List<string>(mAnalyticsData.Events));
					SendDataAsync();
					mAnalyticsData.Events.Clear();
					mAnalyticsData.CurrentEventCount = 0;
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Handle change in logging state, i.e. Responds to OptIn or Optout messages
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.Boolean"/>
		/// </param>
		private void HandleLoggingStateChange(bool value)
		{
			sPersistentAnalyticsData.LoggingEnabled = value;
			// Opt out when session is open:
			// - Close the session and send data + clear all unsend cached data
			if (!value && mAnalyticsData.SessionId != null)
			{
				// Clear all data pending sending - Save "sessionStart"
				if (mAnalyticsData.Events.Count > 0 && 
				    mAnalyticsData.Events[0].Contains(sStartEventPrefix))
				{
					string sessionStart = mAnalyticsData.Events[0];
					mAnalyticsData.Events.Clear();
					mAnalyticsData.Events.Add(sessionStart);
					mAnalyticsData.CurrentEventCount = 1;
				}
				else
				{
					mAnalyticsData.Events.Clear();
					mAnalyticsData.CurrentEventCount = 0;
				}
				Stop(sOptOut, sOptOut);
				// Send the data of the closed session
				SendDataAsync();
				// This parameter is used to limit work done to single background thread
				// only and to keep internal state correctly
				sPersistentAnalyticsData.CloseSessionWithOptOut = false;
			}
			// OptOut has been received before first session has been opened
			// Session can be still active though - user might go to Settings and back
			// without closing the session
			else if (!value && mAnalyticsData.SessionId == null)
			{
				// Remembers the opt-out. The next start worker then records a start/stop pair
				// marked optOut.
				sPersistentAnalyticsData.CloseSessionWithOptOut = true;
			}
			// Start is ignored if LoggingEnabled is false.
			// Start a session if it was requested when logging was not enabled
			// and session start is not queued yet
			else if (value && mAnalyticsData.SessionId == null && mInitialized)
			{
				sPersistentAnalyticsData.CloseSessionWithOptOut = false;
				// Only happens once Initialize has run. It opens a session tagged optIn.
				StartAsync(sOptIn, sOptIn);
			}
		}
		
		/// <summary>
		/// A method to update mAnalyticsData.Common with given applicationLanguage
		/// </summary>
		/// 
		/// <param name="applicationLanguage">
		/// A <see cref="System.String"/> representing the language used in the app.
		/// </param>
		private void UpdateCommon(String applicationLanguage)
		{
			// Without a language the "al" field is left out. The property never returns null; only
			// empty text counts as missing.
			if (applicationLanguage.Length > 0)
			{
				mAnalyticsData.Common = "\"c\": {" + 
					String.Format(" \"dt\":\"{0}\", \"mi\":\"{1}\", \"av\":\"{2}\", \"pn\":\"{3}\", \"pv\":\"{4}\", \"nv\":\"{5}\", \"al\":\"{6}\"",
					              new object[] { 
						sPersistentAnalyticsData.DeviceModel, 
						sPersistentAnalyticsData.DeviceId, 
						mAnalyticsData.AppVer, 
						sPersistentAnalyticsData.PlatformName, 
						sPersistentAnalyticsData.PlatformVersion, 
						"C# " + sPersistentAnalyticsData.AssemblyVersion,
						applicationLanguage}) + "}";
			}
			else
			{
				mAnalyticsData.Common = "\"c\": {" + 
					String.Format(" \"dt\":\"{0}\", \"mi\":\"{1}\", \"av\":\"{2}\", \"pn\":\"{3}\", \"pv\":\"{4}\", \"nv\":\"{5}\"",
					              new object[] { 
						sPersistentAnalyticsData.DeviceModel, 
						sPersistentAnalyticsData.DeviceId, 
						mAnalyticsData.AppVer, 
						sPersistentAnalyticsData.PlatformName, 
						sPersistentAnalyticsData.PlatformVersion, 
						"C# " + sPersistentAnalyticsData.AssemblyVersion}) + "}";
			}
		}
		
		/// <summary>
		/// Start session asynchronously so that all started session and new events are handled in order
		/// </summary>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		private void StartAsync(string                      screenName, 
		                        string                      eventName, 
		                        Dictionary<string, string>  customParameters = null)
		{
			lock (sWorkQueueLock)
			{
				if (sDataSender != null && sWorkQueue.Contains(sDataSender.Value))
				{
					sWorkQueue.AddBefore(sDataSender, GetBackgroundWorkerForStart(screenName, eventName, customParameters));
				}
				else
				{
					sWorkQueue.AddLast(GetBackgroundWorkerForStart(screenName, eventName, customParameters));
				}
				if (sWorkQueue.Count == 1)
				{
					sWorkQueue.First.Value.RunWorkerAsync();
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// A internal log event method that is called without private API lock.
		/// </summary>
		/// <param name="type">
		/// A <see cref="EventTypes"/>
		/// </param>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		private void LogEventWithoutAPILock(EventTypes                 type, 
		                                    string                     screenName, 
		                                    string                     eventName, 
		                                    Dictionary<string, string> customParameters = null)
		{
			LogMsg(string.Format("{0} + logging enabled: {1}", MethodBase.GetCurrentMethod().Name, sPersistentAnalyticsData.LoggingEnabled));
			if (sPersistentAnalyticsData.LoggingEnabled)
			{
				if (screenName.Length > sMaxLongParamLength)
				{
					screenName = screenName.Substring(0, sMaxLongParamLength);
				}
				if (eventName.Length > sMaxLongParamLength)
				{
					eventName = eventName.Substring(0, sMaxLongParamLength);
				}
				if (ValidateCustomParameters(customParameters))
				{
					LogEventAsynch(type, screenName, eventName, new Dictionary<string, string>(customParameters));
				}
				else
				{
					LogEventAsynch(type, screenName, eventName);
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Background worker for starting session
		/// </summary>
		/// <param name="screenName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="eventName">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="customParameters">
		/// A <see cref="Dictionary<System.String,System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="LinkedListNode<BackgroundWorker>"/>
		/// </returns>
		private LinkedListNode<BackgroundWorker> GetBackgroundWorkerForStart(string                      screenName, 
		                                                                     string                      eventName, 
		                                                                     Dictionary<string, string>  customParameters)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = GetBackgroundWorker();
			bw.DoWork += (sender, args) =>
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				// Runs when logging is off only to record the start/stop pair for an opt-out.
				if (sPersistentAnalyticsData.LoggingEnabled || sPersistentAnalyticsData.CloseSessionWithOptOut)
				{
					try
					{
						if (mAnalyticsData.SessionId != null)
						{
							LogMsg(MethodBase.GetCurrentMethod().Name + " - Session is already started. Returning.");
							return;
						}
						lock (sCDBRequestLock)
						{
							// Reset CDBRequestMade. In case of tombstoning, there is at least one session start allowed,
							// so that sessionStart event gets created.
							sPersistentAnalyticsData.CDBRequestMade = false;
						}
						mAnalyticsData.SessionId = Guid.NewGuid().ToString();
						// The marker is stored before logging, so a crash leaves a session that
						// CheckUnclosedSession closes on the next init.
						StoreUnclosedSession();
						LogEventSync(EventTypes.SessionStartEvent, screenName, eventName, customParameters);
						if (sPersistentAnalyticsData.CloseSessionWithOptOut)
						{
							LogEventSync(EventTypes.SessionStopEvent, sOptOut, sOptOut);
							WriteDataToIsolatedStorage(mAnalyticsData.Events);
							RemoveUnclosedSessionId();
							mAnalyticsData.SessionId = null;
							sPersistentAnalyticsData.CloseSessionWithOptOut = false;
						}
						SendDataAsync();
					}
					catch (Exception e)
					{
						LogMsg(e.StackTrace);
					}
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			};
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			return new LinkedListNode<BackgroundWorker>(bw);
		}
		
		/// <summary>
		/// Write data bundle list to file in isolated storage
		/// </summary>
		/// <param name="eventList">
		/// A <see cref="List<System.String>"/>
		/// </param>
		private void WriteDataToIsolatedStorage(List<string> eventList)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			// When the cache holds MaxBundlesInCache files, the events are thrown away, but the
			// buffer is still cleared below.
			if (sPersistentAnalyticsData.FilesInCache < sPersistentAnalyticsData.MaxBundlesInCache && eventList.Count > 0)
			{
				try
				{
					using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (!storage.DirectoryExists(sAnalyticsDataDirectory))
						{
							storage.CreateDirectory(sAnalyticsDataDirectory);
						}
						// Events are joined with commas and URL-encoded as they are stored, so the
						// sender can join files as raw bytes into the form body.
						byte[] data = UTF8Encoding.UTF8.GetBytes(System.Net.HttpUtility.UrlEncode(string.Join(",", eventList.ToArray())));
						string eventDataFile = Path.Combine(sAnalyticsDataDirectory, 
						                                    string.Format(sAnalyticsEventDataFileTemplate, System.Guid.NewGuid().ToString()));
						using (IsolatedStorageFileStream destinationStream = storage.OpenFile(eventDataFile, FileMode.Create, FileAccess.Write)) 
						{
							destinationStream.Write(data, 0, data.Length);
							destinationStream.Close();
							sPersistentAnalyticsData.FilesInCache++;
						}
					}
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
			}
			// Empty the cache to start a new bundle
			eventList.Clear();
			mAnalyticsData.CurrentEventCount = 0;
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// A starter method for background sendData-function
		/// call for serialized queue to send the data to Analytics Backend Server
		/// This is the only call of sendData-method.
		/// </summary>
		private void SendDataAsync()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			lock (sWorkQueueLock)
			{
				if (sDataSender == null)
				{
					sDataSender = GetBackgroundWorkerForSendData();
					sWorkQueue.AddLast(sDataSender);
					if (sWorkQueue.Count == 1)
					{
						sWorkQueue.First.Value.RunWorkerAsync();
					}
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Network change handler, retries sending cached data in background thread
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="System.EventArgs"/>
		/// </param>
		private void OnNetworkChange(object sender, EventArgs e)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			SendDataAsync();
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
		}
		
		/// <summary>
		/// Callback for request stream creation, writes the data and starts getting the response
		/// </summary>
		/// <param name="asynchronousResult">
		/// A <see cref="IAsyncResult"/>
		/// </param>
		private void DataSendingRequestCreationCallback(IAsyncResult asynchronousResult)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				AnalyticsRequest request = asynchronousResult.AsyncState as AnalyticsRequest;
				request.Request.ContentType = "application/x-www-form-urlencoded";
				// sendData stays empty, so the log line does not show the payload.
				string sendData = "";
				// The body is built from files chosen by the send worker. Files deleted since then
				// are skipped.
				byte[] data = CreateJSONEnvelopeFromFiles(request.EventDataFiles);
				using (Stream stream = request.Request.EndGetRequestStream(asynchronousResult))
				{
					int length = data.Length;
					stream.Write(data, 0, length);
					stream.Close();
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + "\n backend uri: " + sPersistentAnalyticsData.BackendUri + 
				       "\n request id: " + request.Request.GetHashCode() + "\n data: \n" + sendData + "\n");
				request.Request.BeginGetResponse(new AsyncCallback(DataSendingResponseCallback), request);
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Create JSON envelope from given data files in isolated storage
		/// </summary>
		/// 
		/// <param name="eventDataFiles">
		/// A <see cref="List<System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Byte[]"/>
		/// </returns>
		private byte[] CreateJSONEnvelopeFromFiles(List<string> eventDataFiles)
		{
			byte[] jsonStart = UTF8Encoding.UTF8.GetBytes("e=" + System.Net.HttpUtility.UrlEncode(
				"{\"e\": { " + mAnalyticsData.Header + "," + mAnalyticsData.Common + ",\"b\": ["));
			byte[] jsonEnd = UTF8Encoding.UTF8.GetBytes(System.Net.HttpUtility.UrlEncode("]}}"));
			// With custom app parameters, the envelope ends with the app's "tt" block instead.
			if (mAnalyticsData.CustomAppParameters.Count > 0)
			{
				string customParameters = "]},\"tt\": {";
				foreach (KeyValuePair<string, string> pair in mAnalyticsData.CustomAppParameters)
				{
					customParameters += string.Format("\"{0}\":\"{1}\",", pair.Key, pair.Value);
				}
				customParameters = customParameters.Remove(customParameters.LastIndexOf(','));
				customParameters += "}}";
				jsonEnd = UTF8Encoding.UTF8.GetBytes(System.Net.HttpUtility.UrlEncode(customParameters));
			}
			
			byte[] bundles = new byte[0];
			byte[] delimeter = UTF8Encoding.UTF8.GetBytes(System.Net.HttpUtility.UrlEncode(","));
			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
			{
				foreach (string eventDataFile in eventDataFiles)
				{
					string relativePath = Path.Combine(sAnalyticsDataDirectory, eventDataFile);
					if (storage.FileExists(relativePath))
					{
						byte[] localBundle = null;
						using (IsolatedStorageFileStream sourceStrem = storage.OpenFile(relativePath, FileMode.Open, FileAccess.Read))
						{
							localBundle = new byte[sourceStrem.Length];
							sourceStrem.Read(localBundle, 0, localBundle.Length);
							sourceStrem.Close();
						}
						int newLength = localBundle.Length + bundles.Length;
						// A delimiter goes between a file and the one read before it, so a listed
						// file that is missing leaves no stray delimiter.
						bool addDelimeter = bundles.Length > 0;
						if (addDelimeter)
						{
							newLength += delimeter.Length;
						}
						byte[] newBundles = new byte[newLength];
						bundles.CopyTo(newBundles, 0);
						if (addDelimeter)
						{
							delimeter.CopyTo(newBundles, bundles.Length);
						}
						localBundle.CopyTo(newBundles, newLength - localBundle.Length);
						bundles = newBundles;
					}
				}
			}
			int sendLength = jsonStart.Length + bundles.Length + jsonEnd.Length;
			byte[] sendData = new byte[sendLength];
			int jsonIndex = 0;
			for (int i = 0; i < jsonStart.Length; i++)
			{
				sendData[jsonIndex++] = jsonStart[i];
			}
			for (int i = 0; i < bundles.Length; i++)
			{
				sendData[jsonIndex++] = bundles[i];
			}
			for (int i = 0; i < jsonEnd.Length; i++)
			{
				sendData[jsonIndex++] = jsonEnd[i];
			}
			return sendData;
		}
		
		/// <summary>
		/// Callback from the sending analytics data, status is checked and
		/// based on it data queues are updated
		/// </summary>
		/// <param name="ar">
		/// A <see cref="IAsyncResult"/>
		/// </param>
		private static void DataSendingResponseCallback(IAsyncResult ar)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			int requestId = 0;
			HttpStatusCode statusCode = HttpStatusCode.OK;
			WebExceptionStatus exceptionStatus = WebExceptionStatus.UnknownError;
			bool responseOk = false;
			List<string> sentFiles = new List<string>();
			AnalyticsRequest request = null;
			try
			{
				request = ar.AsyncState as AnalyticsRequest;
				requestId = request.Request.GetHashCode();
				sentFiles = request.EventDataFiles;
				HttpWebRequest req = request.Request;
				HttpWebResponse response = req.EndGetResponse(ar) as HttpWebResponse;
				statusCode = response.StatusCode;
				responseOk = true;
			}
			catch (WebException webException)
			{
				exceptionStatus = webException.Status;
				HttpWebResponse errorResponse = webException.Response as HttpWebResponse;
				if (errorResponse != null)
				{
					statusCode = errorResponse.StatusCode;
					responseOk = true;
				}
			}
			// Files are deleted for every status except timeouts, 503 and 404. Rejected bundles
			// such as 400 are not retried. A plain network error keeps responseOk false, and the
			// files stay.
			if (responseOk && 
			    statusCode != HttpStatusCode.GatewayTimeout &&
			    statusCode != HttpStatusCode.RequestTimeout &&
			    statusCode != HttpStatusCode.ServiceUnavailable &&
			    statusCode != HttpStatusCode.NotFound)
			{
				// request is not null here, because responseOk is only set after it has been
				// assigned.
				RemoveFilesFromIsolatedStorage(request.EventDataFiles);
			}
			// Any status other than 200 or 400 may mean the server has moved. The config is
			// dropped only when it is more than 24 hours old.
			if (responseOk && 
			    statusCode != HttpStatusCode.OK &&
			    statusCode != HttpStatusCode.BadRequest)
			{
				InvalidateBackendUriIfOld();
			}
			if (request != null && sAbortInProgress == false)
			{
				lock (sActiveRequestListLock)
				{
					sActiveRequests.Remove(request);
				}
			}
			string responseMsg = MethodBase.GetCurrentMethod().Name + " request id: " + requestId +
				(responseOk ? " status code: " + statusCode : " status code: " + exceptionStatus);
			LogMsg(responseMsg);
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}

		/// <summary>
		/// Expire the backend server info, if the last configuration request
		/// was made more than 24 hours ago
		/// </summary>
		private static void InvalidateBackendUriIfOld()
		{
			// Setting expiry to now and clearing CDBRequestMade makes the next send ask the
			// configuration service again.
			if (sPersistentAnalyticsData.LastCDBRequestTime.AddHours(24) < DateTime.UtcNow)
			{
				sPersistentAnalyticsData.CDBExprirationTime = DateTime.UtcNow;
				sPersistentAnalyticsData.CDBRequestMade = false;
			}
		}
		
		/// <summary>
		/// Save persistent data to application settings
		/// </summary>
		private static void SavePersistentDataToAppSettings()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				lock (sAppSettingsLock)
				{
					// Remove then Add is used because Add throws on a key that already exists.
					// Save() is not called, so the platform writes the settings when the app
					// closes.
					if (sApplicationSettings.Contains(sPersistentDataKey))
					{
						sApplicationSettings.Remove(sPersistentDataKey);
					}
					sApplicationSettings.Add(sPersistentDataKey, sPersistentAnalyticsData);
				}
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Check for settings in IsolatedStorageSettings.ApplicationSettings
		/// Read the settings into class static fields
		/// </summary>
		private static void RestoreDataFromAppSettings()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				lock (sAppSettingsLock)
				{
					if (sApplicationSettings.Contains(sPersistentDataKey))
					{
						PersistentAnalyticsData analyticsData = sApplicationSettings[sPersistentDataKey] as PersistentAnalyticsData;
						if (analyticsData != null)
						{
							sPersistentAnalyticsData = analyticsData;
						}
						else
						{
							// A stored value of the wrong type is removed so that it does not fail
							// every launch.
							sApplicationSettings.Remove(sPersistentDataKey);
						}
					}
				}
				using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (storage.DirectoryExists(sAnalyticsDataDirectory))
					{
						string[] fileNames = storage.GetFileNames(Path.Combine(sAnalyticsDataDirectory, sAnalyticsEventDataFileSearch));
						sPersistentAnalyticsData.FilesInCache = fileNames.Length;
					}
				}
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// A method to init mAnalyticsData header and common blocks
		/// </summary>
		private void InitAnalyticsData()
		{
			string appType = "app";
			mAnalyticsData.Header = "\"h\": {" + 
				String.Format(" \"ak\":\"{0}\", \"at\":\"{1}\"", new object[] { mAnalyticsData.AppKey, appType }) + "}";
			object deviceName; 
			DeviceExtendedProperties.TryGetValue("DeviceName", out deviceName); 
			object deviceManufacturer; 
			DeviceExtendedProperties.TryGetValue("DeviceManufacturer", out deviceManufacturer); 
			object deviceUniqueId;
			DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out deviceUniqueId);
			sPersistentAnalyticsData.DeviceModel = (deviceManufacturer as string) + " " + deviceName;
			// A missing DeviceUniqueId gives an empty id.
			sPersistentAnalyticsData.DeviceId = Convert.ToBase64String((deviceUniqueId as byte[]) ?? new byte[0]);
			sPersistentAnalyticsData.PlatformName = "WP";
			sPersistentAnalyticsData.PlatformVersion = Environment.OSVersion.Version.ToString();
			string fullName = Assembly.GetExecutingAssembly().FullName;
			AssemblyName assemblyName = new AssemblyName(fullName);
			sPersistentAnalyticsData.AssemblyVersion  = assemblyName.Version.ToString();
			UpdateCommon(sPersistentAnalyticsData.AppLang);
			LogMsg(MethodBase.GetCurrentMethod().Name + " - environment: Device: " + sPersistentAnalyticsData.DeviceModel + 
			       ", DeviceID: " + sPersistentAnalyticsData.DeviceId);
		}
		
		/// <summary>
		/// Check that data is not already queued for sending to eliminate
		/// duplicate data, which can occur because OnNetworkChange can be called 
		/// also when device comes online from power saving mode without active connection,
		/// and the subsequent sends for connection calls
		/// </summary>
		/// <param name="eventDataFilesToSend">
		/// A <see cref="List<System.String>"/>
		/// </param>
		private void RemoveDuplicateDataFiles(List<string> eventDataFilesToSend)
		{
			List<string> queuedFiles = new List<string>();
			lock (sActiveRequestListLock)
			{
				foreach (AnalyticsRequest request in sActiveRequests)
				{
					queuedFiles.AddRange(request.EventDataFiles);
				}
			}
			for (int i = eventDataFilesToSend.Count - 1; i >= 0; i--)
			{
				// Files already in an active request are skipped, so a second send does not upload
				// them twice.
				if (queuedFiles.Contains(eventDataFilesToSend[i]))
				{
					eventDataFilesToSend.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Store session id for unclosed session checking
		/// </summary>
		private void StoreUnclosedSession()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				string settingsKey = String.Format(sAnalyticsUnclosedSessionKey, mAnalyticsData.AppKey);
				lock (sAppSettingsLock)
				{
					if (sApplicationSettings.Contains(settingsKey))
					{
						sApplicationSettings.Remove(settingsKey);
					}
					// Save() runs at once, so the marker survives a crash, which is the case it
					// exists for.
					sApplicationSettings[settingsKey] = mAnalyticsData.SessionId;
					sApplicationSettings.Save();
				}
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Check for a session left unclosed by an earlier run and write
		/// sessionStop for it to the session cache.
		/// </summary>
		private void CheckUnclosedSession()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				String settingsKey = String.Format(sAnalyticsUnclosedSessionKey, mAnalyticsData.AppKey);
				lock (sAppSettingsLock)
				{
					if (sApplicationSettings.Contains(settingsKey))
					{
						string sessionId = sApplicationSettings[settingsKey] as string;
						string currentSessionId = mAnalyticsData.SessionId;
						// Temporarily update sessionId for writing
						mAnalyticsData.SessionId = sessionId;
						LogEventSync(EventTypes.SessionStopEvent, "unfinishedSession", "unfinishedSession");
						WriteDataToIsolatedStorage(mAnalyticsData.Events);
						// Only the recovered stop goes into the file. Clearing the buffer keeps it
						// from also holding events of the current session.
						mAnalyticsData.Events.Clear();
						mAnalyticsData.CurrentEventCount = 0;
						// Update sessionId back
						mAnalyticsData.SessionId = currentSessionId;
						sApplicationSettings.Remove(settingsKey);
					}
				}
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		

		/// <summary>
		/// Remove session id for unclosed session checking
		/// </summary>
		private void RemoveUnclosedSessionId()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			try
			{
				string settingsKey = String.Format(sAnalyticsUnclosedSessionKey, mAnalyticsData.AppKey);
				lock (sAppSettingsLock)
				{
					if (sApplicationSettings.Contains(settingsKey))
					{
						sApplicationSettings.Remove(settingsKey);
					}
				}
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Private test logging method
		/// </summary>
		/// <param name="msgToLog">
		/// A <see cref="System.String"/>
		/// </param>
		private static void LogMsg(string msgToLog)
		{
		}
	}
}
