using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.Xml;

namespace InAppAnalytics
{
	public partial class Analytics : IDisposable
	{

		/// <summary>
		/// Go through active requests and check if they are still active
		/// If any are still running, abort them.
		/// Remove all active requests from the array
		/// </summary>
		private void AbortRequests()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				// Clearing it in the catch too would be needed for it to be reset on an exception.
				// As written, it stays true if Abort throws.
				sAbortInProgress = true;
				lock (sActiveRequestListLock)
				{
					foreach (AnalyticsRequest request in sActiveRequests)
					{
						// Only requests still waiting are aborted. Their callbacks run with a
						// WebException and leave the files in the cache.
						if (!request.Request.HaveResponse)
						{
							request.Request.Abort();
						}
					}
					sActiveRequests.Clear();
				}
				sAbortInProgress = false;
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Remove data files from isolated storage
		/// </summary>
		/// 
		/// <param name="filesToRemove">
		/// A <see cref="List"/> of files to be removed from Isolated storage.
		/// </param>
		private static void RemoveFilesFromIsolatedStorage(List<string> filesToRemove)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
			{
				foreach (string dataFile in filesToRemove)
				{
					string relativePath = Path.Combine(sAnalyticsDataDirectory, dataFile);
					if (storage.FileExists(relativePath))
					{
						storage.DeleteFile(relativePath);
						// The counter only drops for files that really existed, so it stays in
						// line with the file count read at startup.
						sPersistentAnalyticsData.FilesInCache--;
					}
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// An asynchronous method for writing event cache to storage to avoid
		/// blocking of user interface in case of somehow long blocking time on
		/// very bad network connection
		/// </summary>
		/// <param name="events">
		/// A <see cref="List<System.String>"/>
		/// </param>
		private void WriteDataToIsolatedStorageAsync(List<string> events)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			lock (sWorkQueueLock)
			{
				if (sDataSender != null && sWorkQueue.Contains(sDataSender.Value))
				{
					sWorkQueue.AddBefore(sDataSender, GetBackgroundWorkerForDataWriting(events));
				}
				else
				{
					sWorkQueue.AddLast(GetBackgroundWorkerForDataWriting(events));
				}
				if (sWorkQueue.Count == 1)
				{
					sWorkQueue.First.Value.RunWorkerAsync();
				}
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Background worker for writing data bundle to isolated storage
		/// </summary>
		/// <param name="events">
		/// A <see cref="List<System.String>"/>
		/// </param>
		/// <returns>
		/// A <see cref="LinkedListNode<BackgroundWorker>"/>
		/// </returns>
		private LinkedListNode<BackgroundWorker> GetBackgroundWorkerForDataWriting(List<string>  events)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = GetBackgroundWorker();
			bw.DoWork += (sender, args) =>
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				try
				{
					WriteDataToIsolatedStorage(events);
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
		/// Background worker for sending analytics-data. When exception,
		/// sPersistentAnalyticsData.FilesInCache is not updated, because
		/// the file deletion exception, which last to this exception means
		/// that the files are not removed from directory, which removes the
		/// need for FilesInCache update.
		/// </summary>
		/// <returns>
		/// A <see cref="LinkedListNode<BackgroundWorker>"/>
		/// </returns>
		private LinkedListNode<BackgroundWorker> GetBackgroundWorkerForSendData()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = GetBackgroundWorker();
			bw.DoWork += (sender, args) =>
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				if (bw.CancellationPending)
				{
					args.Cancel = true;
					LogMsg(MethodBase.GetCurrentMethod().Name + " -");
					return;
				}
				try
				{
					lock (sWorkQueueLock)
					{
						// Cleared before the scan, so any bundle written after this point gets a
						// new send queued instead of being missed.
						sDataSender = null;
					}
					using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
					{
						if (storage.DirectoryExists(sAnalyticsDataDirectory))
						{
							List<string> eventDataFilesList = new List<string>(storage.GetFileNames(Path.Combine(sAnalyticsDataDirectory, sAnalyticsEventDataFileSearch)));
							
							if (eventDataFilesList.Count == 0)
							{
								LogMsg(MethodBase.GetCurrentMethod().Name + " -");
								return;
							}
							// With no network the files stay. OnNetworkChange queues a new send
							// later.
							if (!NetworkInterface.GetIsNetworkAvailable()) 
							{
								LogMsg(MethodBase.GetCurrentMethod().Name + " -");
								return;
							}
							// Asks the configuration service when there is no backend and no kill
							// switch, or when the config has expired and not been asked for yet.
							// Sending waits for the reply, which calls SendDataAsync.
							if (((sPersistentAnalyticsData.BackendUri == null && !sPersistentAnalyticsData.IsKillSwitchOn) ||
							     (sPersistentAnalyticsData.CDBExprirationTime < DateTime.UtcNow && !sPersistentAnalyticsData.CDBRequestMade)))
							{
								SendCDBRequest();
								LogMsg(MethodBase.GetCurrentMethod().Name + " -");
								return;
							}
							else if (sPersistentAnalyticsData.CDBExprirationTime < DateTime.UtcNow || sPersistentAnalyticsData.IsKillSwitchOn)
							{
								LogMsg(MethodBase.GetCurrentMethod().Name + " -");
								return;
							}
							if (bw.CancellationPending)
							{
								args.Cancel = true;
								LogMsg(MethodBase.GetCurrentMethod().Name + " -");
								return;
							}
							RemoveDuplicateDataFiles(eventDataFilesList);
							if (eventDataFilesList.Count > 0)
							{
								HttpWebRequest request = WebRequest.Create(sPersistentAnalyticsData.BackendUri) as HttpWebRequest;
								request.Method = "POST";
								AnalyticsRequest analyticsRequest = new AnalyticsRequest(eventDataFilesList, request);
								lock (sActiveRequestListLock)
								{
									// The request is added to the list before it starts, so a
									// callback cannot look for it before it is there.
									sActiveRequests.Add(analyticsRequest);
									request.BeginGetRequestStream(new AsyncCallback(DataSendingRequestCreationCallback), analyticsRequest);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			};
			return new LinkedListNode<BackgroundWorker>(bw);
		}
		
		/// <summary>
		/// Simple common API to get sync background worker
		/// </summary>
		/// <returns>
		/// A <see cref="BackgroundWorker"/>
		/// </returns>
		private static BackgroundWorker GetBackgroundWorker()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker bw = new BackgroundWorker();
			bw.WorkerReportsProgress = false;
			bw.WorkerSupportsCancellation = true;
			bw.RunWorkerCompleted += (sender, args) =>
			{
				LogMsg(MethodBase.GetCurrentMethod().Name + " +");
				try
				{
					lock (sWorkQueueLock)
					{
						// Removed by value, because the queue may already have been cleared by
						// ClearWorkQueue.
						if (sWorkQueue.Contains(bw))
						{
							sWorkQueue.Remove(bw);
						}
						if (sWorkQueue.Count > 0)
						{
							// Chains the next worker. If nothing else starts it, queued work waits
							// until something is added to an empty queue.
							sWorkQueue.First.Value.RunWorkerAsync();
						}
					}
				}
				catch (Exception e)
				{
					LogMsg(e.StackTrace);
				}
				LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			};
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
			return bw;
		}
		
		/// <summary>
		/// Stop all current background worker tasks, if any is in progress
		/// abort waiting maximum 1 second for it to complete
		/// </summary>
		private void ClearWorkQueue()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			BackgroundWorker loggerThread = null;
			lock (sWorkQueueLock)
			{
				if (sWorkQueue.Count > 0)
				{
					loggerThread = sWorkQueue.First.Value;
					// Only the running head worker is cancelled. Workers that have not started are
					// dropped with the queue.
					loggerThread.CancelAsync();
					sWorkQueue.Clear();
				}
			}
			int retryCounter = 0;
			// Waits at most 10 × 100 ms = 1 s. It blocks the calling thread, usually the UI
			// thread.
			while (loggerThread != null &&
			       loggerThread.IsBusy && retryCounter < 10)
			{
				Thread.Sleep(100);
				retryCounter++;
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Send configuration request (CDB request) to get the backend server info
		/// </summary>
		private void SendCDBRequest()
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " + (sCDBRequestInProgress: " + sCDBRequestInProgress + 
			       " AnalyticsData.CDBRequestMade: " + 
			       sPersistentAnalyticsData.CDBRequestMade + ")");
			lock (sCDBRequestLock)
			{
				// Allows only one configuration request at a time, and only one for each expiry
				// period.
				if (sCDBRequestInProgress || sPersistentAnalyticsData.CDBRequestMade)
				{
					LogMsg(MethodBase.GetCurrentMethod().Name + " -");
					return;
				}
				sPersistentAnalyticsData.CDBRequestMade = true;
				sCDBRequestInProgress = true;
			}
			WebClient webClient = new WebClient();
			// Action is type text/xml. Other option would be application/xml as mentioned in specification.
			webClient.Headers[HttpRequestHeader.ContentType] = "text/xml" + ";charset=" + "us-ascii";
			webClient.UploadStringCompleted += new UploadStringCompletedEventHandler(CDBRequestCompleted);
			string CDRequest = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + 
				"<configurationRequest version=\"1.0\" type=\"analyticsEnabler\" " +
				"xmlns=\"http://config-service.example/protocol/configuration/v/1/0\">" +
				"<network mcc=\"\" mnc=\"\" smsc=\"\" currentMcc=\"\" currentMnc=\"\"><serviceProviderName></serviceProviderName></network>" +
				"<client>" +
				"<software type=\"WP\" version=\"" + sPersistentAnalyticsData.AssemblyVersion + "\" id=\"" + sPersistentAnalyticsData.DeviceId + "\">" +
				"<language>" + sPersistentAnalyticsData.AppLang + "</language>" +
				"<details>" +
				"<detail id=\"client_application\" value=\"" + mAnalyticsData.AppKey + "\"/>" +
				"<detail id=\"client-version\" value=\"" + mAnalyticsData.AppVer + "\"/>" +
				"</details>" +
				"</software>" +
				"<hardware><identification>" + sPersistentAnalyticsData.DeviceModel + "</identification>" +
				"<platform>" + sPersistentAnalyticsData.PlatformName + "</platform>" +
				"<firmwareVersion>" + sPersistentAnalyticsData.PlatformVersion + "</firmwareVersion></hardware>" +
				"</client>" +
				"</configurationRequest>";
			LogMsg("Sending following CDB request to " + sCDBUri);
			LogMsg(CDRequest);
			try
			{
				webClient.UploadStringAsync(sCDBUri, CDRequest);
				// Marks the time of the request, not the reply. InvalidateBackendUriIfOld uses it
				// for its 24-hour limit.
				sPersistentAnalyticsData.LastCDBRequestTime = DateTime.UtcNow;
			}
			catch (Exception e)
			{
				LogMsg(e.StackTrace);
			}
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
		
		/// <summary>
		/// Callback for CDB Request. Read and evaluate the data available in HTTP response.
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="UploadStringCompletedEventArgs"/>
		/// </param>
		private void CDBRequestCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			LogMsg(MethodBase.GetCurrentMethod().Name + " +");
			try
			{
				// Result throws if the request failed. The catch below then leaves the config
				// unchanged, and CDBRequestMade stays true until it is next reset.
				string replyText = e.Result;
				LogMsg(replyText);
				using (XmlReader reader = XmlReader.Create(new StringReader(replyText)))
				{
					// Parse the reply in following way:
					// Select
					// config response >
					// assign >
					// client details >
					// details >
					// detail id == analytics_server >
					// detail id == uri > value: string
					reader.ReadToFollowing("configurationResponse");
					string expirationDelta = reader.GetAttribute("expirationDelta");
					if (expirationDelta != null)
					{
						// expirationDelta is in minutes; 30 gives 1800 seconds. With no attribute,
						// the old expiry is kept.
						int expireSeconds = (int.Parse(expirationDelta) * 60);
						sPersistentAnalyticsData.CDBExprirationTime = DateTime.UtcNow.AddSeconds(expireSeconds);
					}
					reader.ReadToFollowing("clientConfiguration");
					reader.ReadToFollowing("details");
					// Set iterator to first detail tag
					reader.ReadToDescendant("detail");
					do
					{
						if (reader.GetAttribute("id") == "analytics_server")
						{
							// Set iterator to first detail tag
							reader.ReadToDescendant("detail");
							do
							{
								if (reader.GetAttribute("id") == "uri")
								{
									// Add servers
									string backendUri = reader.GetAttribute("value");
									if (backendUri != null && backendUri.Length > 0)
									{
										sPersistentAnalyticsData.BackendUri = new Uri(backendUri);
										sPersistentAnalyticsData.IsKillSwitchOn = false;
									}
									else if (backendUri != null && backendUri.Length == 0)
									{
										sPersistentAnalyticsData.BackendUri = null;
										sPersistentAnalyticsData.IsKillSwitchOn = true;
									}
									break;
								}
							} while(reader.ReadToNextSibling("detail"));
							break;
						}
					} while (reader.ReadToNextSibling("detail"));
				}
				if (sPersistentAnalyticsData.BackendUri != null)
				{
					// IMPORTANT: Update the backend server info to settings so that
					// the new data is not lost even if the application is killed
					SavePersistentDataToAppSettings();
					SendDataAsync();
				}
			}
			catch (Exception ex)
			{
				LogMsg(ex.StackTrace);
			}
			// This is also cleared after failures, so a later reset of CDBRequestMade can send a
			// new request.
			sCDBRequestInProgress = false;
			LogMsg(MethodBase.GetCurrentMethod().Name + " -");
		}
	}
}
