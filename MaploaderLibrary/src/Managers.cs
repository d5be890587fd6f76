using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Shell;

namespace MaploaderLibrary
{
    /// <summary>
    /// The map data server: the version list (versions.xml), the region catalogue (catalog.xml)
    /// and the region archives, under Settings.ServerUri.
    /// </summary>
    internal static class MapServer
    {
        /// <summary>
        /// A single client is shared by all requests, since HttpClient allows concurrent requests
        /// on one instance.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        internal static async Task<XElement> GetXmlAsync(string path)
        {
            // The path is resolved against ServerUri by URI rules, so a base without a trailing
            // slash loses its last segment.
            using (HttpResponseMessage response = await client.GetAsync(new Uri(Settings.ServerUri, path)))
            {
                response.EnsureSuccessStatusCode();
                return XElement.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// Appends an archive to a file from the file's length on, so that a download that was
        /// stopped resumes; reports the bytes it holds and the archive's length.
        /// </summary>
        internal static async Task DownloadAsync(string path, Stream target, Action<long, long> progress, CancellationToken token)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(Settings.ServerUri, path));
            // This asks for the bytes from the file's current length on. An empty file asks for
            // the whole archive.
            request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(target.Length, null);
            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
            {
                // Not found is checked before EnsureSuccessStatusCode so that it arrives as
                // FileNotFoundException, which Install answers by deleting the partial file.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new FileNotFoundException("Not on the server: " + path);
                }
                response.EnsureSuccessStatusCode();
                // A server that ignores the range answers 200 with the whole archive, so the bytes
                // already held are dropped rather than followed by a second copy.
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    target.SetLength(0);
                }
                // On 206, the content length counts only the remaining bytes, so the held part is
                // added. For example, 4 MB held plus 6 MB sent gives 10 MB. An unknown length
                // counts as 0.
                long total = target.Length + (response.Content.Headers.ContentLength ?? 0);
                using (Stream body = await response.Content.ReadAsStreamAsync(token))
                {
                    byte[] buffer = new byte[16384];
                    int read;
                    while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        // Progress is reported on the worker thread, not on the caller's context.
                        progress(target.Length, total);
                    }
                }
            }
        }

        /// <summary>
        /// Raises an event on the context the operation was begun on (the UI thread), or here.
        /// </summary>
        internal static void Raise(SynchronizationContext context, Action raise)
        {
            // Without a context, the event runs at once on the worker thread.
            if (context == null)
            {
                raise();
            }
            else
            {
                // Post is asynchronous, so the worker goes on without waiting for the handlers.
                context.Post(_ => raise(), null);
            }
        }
    }

    /// <summary>
    /// The map data versions the server offers.
    /// </summary>
    public class VersionManager
    {
        static readonly VersionManager instance = new VersionManager();

        public static VersionManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The newest version on the server, once the list is loaded.
        /// </summary>
        public string LatestVersion { get; private set; }
        public string ErrorText { get; private set; }

        public event EventHandler<VersionListRetrievedEventArgs> VersionListRetrieved;

        public void LoadVersionsAsync()
        {
            // The context is captured before Task.Run, where it is no longer current, so the event
            // can return to the caller's thread.
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                int error = ErrorCodes.None;
                try
                {
                    // Ids are compared as System.Version, so 10.0 ranks above 9.0 where text order
                    // would not. An empty list or an unparsable id throws into the catch.
                    XElement newest = (await MapServer.GetXmlAsync("versions.xml")).Elements("version").OrderByDescending(v => Version.Parse((string)v.Attribute("id"))).First();
                    LatestVersion = (string)newest.Attribute("id");
                }
                catch (Exception e)
                {
                    Tracer.TraceError(e.Message);
                    error = ErrorCodes.Network;
                    // On failure, LatestVersion keeps its earlier value.
                    ErrorText = e.Message;
                }
                MapServer.Raise(context, () =>
                {
                    if (VersionListRetrieved != null)
                    {
                        VersionListRetrieved(this, new VersionListRetrievedEventArgs { errorCode = error });
                    }
                });
            });
        }
    }

    /// <summary>
    /// The phone's map store: the regions installed in the app's isolated storage, one folder
    /// each (Maps/&lt;id&gt;) with the region's files and its region.xml.
    /// </summary>
    public class ContentFileManager
    {
        internal const string MapsFolder = "Maps";
        static readonly ContentFileManager instance = new ContentFileManager();

        ContentFileManager()
        {
            // The collection must exist before Scan, which locks and refills it.
            InstalledRegions = new ObservableCollection<RegionItem>();
            Scan();
        }

        public static ContentFileManager Instance
        {
            get { return instance; }
        }

        public int OperationError { get; private set; }
        public string ErrorText { get; private set; }
        public ObservableCollection<RegionItem> InstalledRegions { get; private set; }

        /// <summary>
        /// Lists the installed regions again from the store.
        /// </summary>
        internal void Scan()
        {
            List<RegionItem> found = new List<RegionItem>();
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Creating the folder lets a first scan on a new phone find an empty list
                    // rather than fail.
                    store.CreateDirectory(MapsFolder);
                    foreach (string folder in store.GetDirectoryNames(MapsFolder + "/*"))
                    {
                        string manifest = MapsFolder + "/" + folder + "/region.xml";
                        // A folder without region.xml is skipped. Extract writes the manifest last
                        // and Delete removes it last, so a region partly unpacked or partly
                        // deleted is not listed.
                        if (store.FileExists(manifest))
                        {
                            using (Stream stream = store.OpenFile(manifest, FileMode.Open, FileAccess.Read))
                            {
                                found.Add(RegionItem.FromXml(XElement.Load(stream)));
                            }
                        }
                    }
                }
                OperationError = ErrorCodes.None;
                ErrorText = null;
            }
            catch (Exception e)
            {
                // On failure, the regions read before the exception are still listed below.
                OperationError = ErrorCodes.NotFound;
                ErrorText = e.Message;
            }
            // This lock is shared with the copy taken in RemoveAllMapDataAsync, since Scan runs on
            // worker threads.
            lock (InstalledRegions)
            {
                InstalledRegions.Clear();
                foreach (RegionItem region in found.OrderBy(r => r.RegionName))
                {
                    InstalledRegions.Add(region);
                }
            }
        }
    }

    /// <summary>
    /// The region catalogue, and the installation and deletion of regions.
    /// </summary>
    public class RegionManager
    {
        const string DownloadsFolder = "Downloads";
        const string StateKey = "RegionManager.DownloadRegion";
        static readonly RegionManager instance = new RegionManager();
        CancellationTokenSource running;
        Task work = Task.CompletedTask;

        public static RegionManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// True once the catalogue is loaded.
        /// </summary>
        public bool Initialized { get; private set; }
        public int OperationError { get; private set; }
        public string ErrorText { get; private set; }

        /// <summary>
        /// The installed region to delete; null deletes them all.
        /// </summary>
        public RegionItem regionForDeletion;

        /// <summary>
        /// The region to install.
        /// </summary>
        public RegionItem downloadRegion;

        public ulong ArchiveSize
        {
            get { return downloadRegion == null ? 0 : downloadRegion.ArchiveSize; }
        }

        public event EventHandler<RegionCatalogLoadedEventArgs> RegionCatalogLoaded;
        public event EventHandler<InstallationProgressEventArgs> InstallationProgress;
        public event DeletionProgressEventHandler DeletionProgress;

        public void LoadRegionsCatalogAsync()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                try
                {
                    RegionList.Instance.Root = RegionItem.FromXml(await MapServer.GetXmlAsync("catalog.xml"));
                    Initialized = true;
                    OperationError = ErrorCodes.None;
                }
                catch (Exception e)
                {
                    Tracer.TraceError(e.Message);
                    Initialized = false;
                    OperationError = ErrorCodes.Network;
                    ErrorText = e.Message;
                }
                MapServer.Raise(context, () =>
                {
                    if (RegionCatalogLoaded != null)
                    {
                        RegionCatalogLoaded(this, new RegionCatalogLoadedEventArgs { errorCode = OperationError });
                    }
                });
            });
        }

        public RegionItem GetRegionItem(int id)
        {
            // The catalogue is tried first; installed regions cover ids it lacks, for example
            // before it has loaded. The result is null if neither holds the id.
            return RegionList.Instance.Find(id) ?? ContentFileManager.Instance.InstalledRegions.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Keeps the version of the map data on the server as that of the installed maps.
        /// </summary>
        public void WriteMapDataVersion()
        {
            Settings.MapVersionString = VersionManager.Instance.LatestVersion;
        }

        public void SelectRegionForDeletion(string regionName)
        {
            regionForDeletion = ContentFileManager.Instance.InstalledRegions.FirstOrDefault(r => r.RegionName == regionName);
        }

        public void ClearRegionForDeletion()
        {
            regionForDeletion = null;
        }

        public void SetDownloadRegion(int regionId)
        {
            downloadRegion = GetRegionItem(regionId);
        }

        /// <summary>
        /// Runs one operation at a time, after the one before it has stopped.
        /// </summary>
        void Start(Func<CancellationToken, Task> operation)
        {
            // running always holds the source of the latest operation, and that is the one
            // StopInstallation and StoreState cancel.
            CancellationTokenSource cancel = new CancellationTokenSource();
            running = cancel;
            Task before = work;
            work = Task.Run(async () =>
            {
                // The previous operation is waited for, so store operations never overlap.
                await before;
                await operation(cancel.Token);
            });
        }

        /// <summary>
        /// Downloads the download region's archive (resuming one begun before) and installs it
        /// into the map store, reporting each step.
        /// </summary>
        public void InstallRegion()
        {
            // The region is captured now, so a later SetDownloadRegion does not change the queued
            // install.
            RegionItem region = downloadRegion;
            Start(token => Install(region, token));
        }

        async Task Install(RegionItem region, CancellationToken token)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                ulong free = (ulong)store.AvailableFreeSpace;
                // The unpacked size is checked before downloading, and the shortfall is reported.
                // For example, 500 MB needed with 300 MB free reports 200 MB missing.
                if (region.InstalledSize > free)
                {
                    Report(ProgressState.RegionSet, ErrorCodes.NotEnoughStorage, 0, 0, region.InstalledSize - free);
                    return;
                }
                Report(ProgressState.RegionSet, ErrorCodes.None, 0, 0);
                string archive = DownloadsFolder + "/" + region.Id + ".zip";
                store.CreateDirectory(DownloadsFolder);
                // An archive left by a paused install means the download resumes.
                bool resuming = store.FileExists(archive);
                Report(ProgressState.DownloadPending, ErrorCodes.None, 0, (long)region.ArchiveSize);
                try
                {
                    using (Stream file = store.OpenFile(archive, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        // Seeking to the end makes DownloadAsync append after the bytes already
                        // held.
                        file.Seek(0, SeekOrigin.End);
                        Report(resuming ? ProgressState.DownloadResuming : ProgressState.DownloadStatus, ErrorCodes.None, (long)TransferStatus.Transferring, 0);
                        Report(ProgressState.Downloading, ErrorCodes.None, file.Length, (long)region.ArchiveSize);
                        await MapServer.DownloadAsync(region.Archive, file, (done, total) => Report(ProgressState.DownloadProgress, ErrorCodes.None, done, total), token);
                        // The stream is rewound so that ZipArchive reads from the start.
                        file.Seek(0, SeekOrigin.Begin);
                        Extract(store, region, file, token);
                    }
                    // The archive is deleted only after extraction has finished.
                    store.DeleteFile(archive);
                    ContentFileManager.Instance.Scan();
                    Report(ProgressState.InstallationCompleted, ErrorCodes.None, 0, 0);
                }
                catch (OperationCanceledException)
                {
                    // Paused by StoreState: the archive stays for InstallRegion to resume.
                }
                catch (FileNotFoundException e)
                {
                    // The partial archive is dropped because the server no longer has it, so a
                    // later attempt starts from empty.
                    store.DeleteFile(archive);
                    Fail(ErrorCodes.NotFound, e.Message);
                }
                catch (Exception e)
                {
                    Fail(ErrorCodes.Network, e.Message);
                }
            }
        }

        void Fail(int error, string text)
        {
            OperationError = error;
            ErrorText = text;
            // Failures end in the same InstallationCompleted state as success, told apart only by
            // the error code.
            Report(ProgressState.InstallationCompleted, error, 0, 0);
        }

        /// <summary>
        /// Unpacks the archive into the region's folder, with its region.xml last.
        /// </summary>
        void Extract(IsolatedStorageFile store, RegionItem region, Stream archive, CancellationToken token)
        {
            string folder = ContentFileManager.MapsFolder + "/" + region.Id;
            store.CreateDirectory(folder);
            // leaveOpen keeps the file stream open for the caller's using block to close.
            using (ZipArchive zip = new ZipArchive(archive, ZipArchiveMode.Read, true))
            {
                long done = 0;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Cancel is checked between entries. A paused install can leave files unpacked
                    // but no region.xml, so Scan does not list the region.
                    token.ThrowIfCancellationRequested();
                    using (Stream source = entry.Open())
                    using (Stream target = store.OpenFile(folder + "/" + entry.Name, FileMode.Create))
                    {
                        source.CopyTo(target);
                    }
                    // Compressed bytes are counted against the whole archive length, which also
                    // holds headers and the central directory, so the value stays below the
                    // maximum.
                    done += entry.CompressedLength;
                    Report(ProgressState.Installing, ErrorCodes.None, done, archive.Length);
                }
            }
            // The manifest is written after all files, so its presence marks a complete region.
            using (Stream manifest = store.OpenFile(folder + "/region.xml", FileMode.Create))
            {
                new XElement("region", new XAttribute("id", region.Id), new XAttribute("name", region.RegionName), new XAttribute("description", region.Description ?? ""), new XAttribute("size", region.InstalledSize)).Save(manifest);
            }
        }

        void Report(ProgressState state, int error, long current, long maximum, ulong missing = 0)
        {
            // The event is raised on the worker thread, not posted to a context.
            if (InstallationProgress != null)
            {
                InstallationProgress(this, new InstallationProgressEventArgs { currentState = state, errorCode = error, currentValue = current, maximumValue = maximum, MissingFreeSpace = missing });
            }
        }

        /// <summary>
        /// Stops the installation under way; InstallationCompleted then reports the cancel.
        /// </summary>
        public void StopInstallation(bool deleteDownloadArchive)
        {
            RegionItem region = downloadRegion;
            // running is null until the first operation has been started.
            if (running != null)
            {
                running.Cancel();
            }
            // This is queued behind the cancelled operation, so the archive is deleted only after
            // that operation has stopped writing it.
            Start(token =>
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string archive = DownloadsFolder + "/" + (region == null ? 0 : region.Id) + ".zip";
                    if (deleteDownloadArchive && store.FileExists(archive))
                    {
                        store.DeleteFile(archive);
                    }
                }
                // A cancel is reported as InstallationCompleted with the Cancelled code.
                Fail(ErrorCodes.Cancelled, null);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Deletes the region selected for deletion.
        /// </summary>
        public void DeleteSelectedRegion()
        {
            RegionItem region = regionForDeletion;
            // With nothing selected, the array is empty and missing is true, so no files are
            // deleted and the completion reports NotFound.
            Start(token => Task.Run(() => Delete(region == null ? new RegionItem[0] : new[] { region }, region == null, token)));
        }

        /// <summary>
        /// Deletes every installed region.
        /// </summary>
        public void RemoveAllMapDataAsync()
        {
            RegionItem[] regions;
            // The list is copied under the lock so that a Scan on another thread cannot change it
            // during the copy.
            lock (ContentFileManager.Instance.InstalledRegions)
            {
                regions = ContentFileManager.Instance.InstalledRegions.ToArray();
            }
            Start(token => Task.Run(() => Delete(regions, false, token)));
        }

        /// <summary>
        /// Deletes the regions' files, each region's region.xml last, reporting each file; a
        /// region that is not installed is error 2.
        /// </summary>
        void Delete(RegionItem[] regions, bool missing, CancellationToken token)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                List<string> files = new List<string>();
                foreach (RegionItem region in regions)
                {
                    string folder = ContentFileManager.MapsFolder + "/" + region.Id;
                    if (!store.DirectoryExists(folder))
                    {
                        missing = true;
                        continue;
                    }
                    // OrderBy puts false before true, so region.xml comes last among a region's
                    // files. The folder follows its files because a directory must be empty to be
                    // deleted.
                    files.AddRange(store.GetFileNames(folder + "/*").OrderBy(f => f == "region.xml").Select(f => folder + "/" + f));
                    files.Add(folder);
                }
                ReportDeletion(ProgressState.deleteInitialized, ErrorCodes.None, 0, files.Count);
                for (int i = 0; i < files.Count; i++)
                {
                    // A cancel stops between files, with no completion report and no Scan.
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (store.DirectoryExists(files[i]))
                    {
                        store.DeleteDirectory(files[i]);
                    }
                    else
                    {
                        store.DeleteFile(files[i]);
                    }
                    // Each region counts its files plus its folder. For example, two files and
                    // region.xml give steps 1 to 4 of 4.
                    ReportDeletion(ProgressState.contentDeleted, ErrorCodes.None, i + 1, files.Count);
                }
            }
            // The rescan drops the deleted regions from InstalledRegions before completion is
            // reported.
            ContentFileManager.Instance.Scan();
            ReportDeletion(ProgressState.deletionCompleted, missing ? ErrorCodes.NotFound : ErrorCodes.None, 0, 0);
        }

        void ReportDeletion(ProgressState state, int error, long current, long maximum)
        {
            if (DeletionProgress != null)
            {
                DeletionProgress(this, new DeletionProgressEventArgs { currentState = state, errorCode = error, currentValue = current, maximumValue = maximum });
            }
        }

        /// <summary>
        /// The app is deactivated: the work under way is paused, and the regions it works on are
        /// kept in the app's transient state.
        /// </summary>
        public void StoreState()
        {
            if (running != null)
            {
                running.Cancel();
            }
            // Ids are stored rather than RegionItems, with -1 standing for no region.
            PhoneApplicationService.Current.State[StateKey] = new[] { downloadRegion == null ? -1 : downloadRegion.Id, regionForDeletion == null ? -1 : regionForDeletion.Id };
        }

        /// <summary>
        /// The app is activated again: a preserved instance still holds its regions; otherwise
        /// they are taken from the transient state. The pages start the paused work again.
        /// </summary>
        public void RestoreState(bool isApplicationInstancePreserved)
        {
            object stored;
            // A preserved instance still has its fields, so the state is read only when the
            // instance was not preserved.
            if (!isApplicationInstancePreserved && PhoneApplicationService.Current.State.TryGetValue(StateKey, out stored))
            {
                // ids[0] is the download region and ids[1] the deletion region, in the order
                // StoreState writes them. Before the catalogue loads, only installed regions can
                // be found.
                int[] ids = (int[])stored;
                downloadRegion = GetRegionItem(ids[0]);
                regionForDeletion = GetRegionItem(ids[1]);
            }
        }
    }
}
