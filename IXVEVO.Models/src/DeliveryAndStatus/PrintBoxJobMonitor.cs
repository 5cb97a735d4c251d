/*
 * Runs a polling loop on a pool task. Each pass first removes folders queued by OnNext, then
 * submits every unseen, settled folder one after another, then waits half a second or until Stop
 * cancels. OnNext only enqueues paths, from whatever thread the queue notifies on, so the seen set
 * is used by the loop alone. StartAsync must precede Stop: the lock file and the queue
 * subscription both last from StartAsync until Stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Observe.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Watches the Print Box (AppSettings.JobsDirectory): each new folder, once nothing in it has
    /// changed for a second, becomes a job package of its job configuration files (CustomData XML)
    /// and the source files they name, handed to the manager. A folder without a job configuration
    /// is skipped with a trace warning. Once the queue has purged (Deleted) the last job of a
    /// folder it submitted, the folder is removed. While running it holds a lock file in the Print Box.
    /// </summary>
    public class PrintBoxJobMonitor : IJobMonitor, IHPObserver<IEvent>, IDisposable
    {
        /// <summary>
        /// Kept open with FileShare.None while running, so a second monitor cannot open it. Being a
        /// file, it never shows up among the folders polled.
        /// </summary>
        private const string LOCK_FILE = ".monitor.lock";
        private const int POLL_INTERVAL_MS = 500;
        private static readonly TimeSpan SettleTime = TimeSpan.FromSeconds(1);

        private readonly IContentJobManager<IEvent> _manager;
        /// <summary>
        /// Paths as Directory.GetDirectories returns them; a folder stays here after submission so
        /// it is not submitted again, and leaves only when it is deleted.
        /// </summary>
        private readonly HashSet<string> _seenFolders = new HashSet<string>();
        /// <summary>
        /// Filled by OnNext and drained by the polling loop, so it must allow enqueueing from
        /// another thread.
        /// </summary>
        private readonly ConcurrentQueue<string> _deletedFolders = new ConcurrentQueue<string>();
        private CancelTokenSource _stop;
        private FileStream _lock;

        public PrintBoxJobMonitor(IContentJobManager<IEvent> manager, string jobsDirectory = null)
        {
            Validator.ThrowIfNull(manager, nameof(manager));
            _manager = manager;
            JobsDirectory = jobsDirectory ?? AppSettings.JobsDirectory;
        }

        public string JobsDirectory { get; private set; }

        public Task StartAsync()
        {
            Directory.CreateDirectory(JobsDirectory);
            // Throws if another monitor already holds the lock file.
            _lock = new FileStream(Path.Combine(JobsDirectory, LOCK_FILE), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            _stop = new CancelTokenSource();
            // A local copy, so the running loop keeps its own token source even if _stop is later
            // replaced.
            var stop = _stop;
            // Subscribes before polling starts, so the Deleted event of any job this loop submits
            // reaches OnNext.
            _manager.JobQueue.Subscribe(this);
            return Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    RemoveDeletedFolders();
                    foreach (string folder in Directory.GetDirectories(JobsDirectory).Where(IsNewAndSettled))
                    {
                        // Marked seen before submitting, so a folder that is skipped, refused or
                        // fails is not tried again on later passes.
                        _seenFolders.Add(folder);
                        await SubmitAsync(folder, stop);
                    }
                    // The wait ends early when Stop cancels, so stopping does not sit out the full
                    // 500 ms.
                    stop.Token.WaitHandle.WaitOne(POLL_INTERVAL_MS);
                }
            });
        }

        public void Stop()
        {
            if (_stop != null)
            {
                _stop.Cancel();
                _manager.JobQueue.Unsubscribe(this);
                // Releasing the lock here lets another monitor start even while this loop is still
                // finishing its pass.
                _lock.Dispose();
            }
        }

        /// <summary>
        /// True when this monitor is not running and another one holds the Print Box.
        /// </summary>
        public bool IsAnotherMonitorRunning()
        {
            // A running monitor holds the lock itself, and opening the file again would fail
            // against its own lock, so it answers without trying.
            if (_stop != null && !_stop.IsCancellationRequested)
            {
                return false;
            }
            try
            {
                // Opens and at once releases the lock file, creating it if absent; only a failed
                // open means another holder.
                using (new FileStream(Path.Combine(JobsDirectory, LOCK_FILE), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            var jobState = value as JobStateEvent;
            // Only a Deleted state counts, and only for a job whose configuration came from a
            // file, since that file's folder is what gets removed.
            if (jobState != null && jobState.State == ContentJobState.Deleted && jobState.TypedSource.JobConfiguration.JobConfigFile != null)
            {
                _deletedFolders.Enqueue(Path.GetDirectoryName(jobState.TypedSource.JobConfiguration.JobConfigFile));
            }
        }

        public void OnCompleted(IHPObservable<IEvent> observable) { }

        public void OnError(Exception error, IHPObservable<IEvent> observable) { }

        /// <summary>
        /// Removes each submitted folder whose jobs have all left the queue; runs on the polling
        /// thread, after the queue has released the purged job's package.
        /// </summary>
        private void RemoveDeletedFolders()
        {
            string folder;
            var retry = new List<string>();
            while (_deletedFolders.TryDequeue(out folder))
            {
                // Matches by full path, because the queued path comes from JobConfigFile, which is
                // stored as a full path, while the seen set holds paths as listed.
                string submitted = _seenFolders.FirstOrDefault(f => Path.GetFullPath(f) == folder);
                // Skips folders this monitor did not submit, and folders that still have queued
                // jobs. For example, with jobs from a.xml and b.xml, the first Deleted leaves b's
                // job queued, so the folder waits for b's Deleted.
                if (submitted == null || _manager.JobQueue.Jobs.Values.Any(job => Path.GetDirectoryName(job.JobConfiguration.JobConfigFile) == folder))
                {
                    continue;
                }
                try
                {
                    Directory.Delete(submitted, true);
                    _seenFolders.Remove(submitted);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // a file still open: tried again at the next poll
                    retry.Add(folder);
                }
            }
            // Requeued only after the loop, so one pass does not spin on a folder that stays
            // locked.
            retry.ForEach(_deletedFolders.Enqueue);
        }

        private bool IsNewAndSettled(string folder)
        {
            // Settled means the newest write time among the folder and its direct entries is over
            // a second old; files inside subfolders are not looked at. For example, a file written
            // at 10:00:00.5 is skipped at 10:00:01.2 and submitted at the next poll, about
            // 10:00:01.7.
            return !_seenFolders.Contains(folder) &&
                new DirectoryInfo(folder).GetFileSystemInfos().Select(f => f.LastWriteTime).Concat(new[] { Directory.GetLastWriteTime(folder) }).Max() < DateTime.Now - SettleTime;
        }

        private async Task SubmitAsync(string folder, CancelTokenSource stop)
        {
            // The package is named after the folder and given a fresh Guid, so resubmitting the
            // same folder name gives a new package.
            var package = new JobPackageConfiguration(folder, Path.GetFileName(folder), Guid.NewGuid().ToString());
            // Sorted by path so the jobs of a folder are added in a stable order.
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
            {
                var config = new CustomDataXml();
                string sourceFile;
                string text = File.ReadAllText(file);
                // Other XML files and files that fail to parse are ignored rather than failing the
                // folder.
                if (IsCustomData(text))
                {
                    config.SetXmlString(text);
                    // A configuration counts only if it names a source file, which is taken
                    // relative to the job folder.
                    if (config.GetTagValue("SourceFile", out sourceFile))
                    {
                        package.AddJobConfig(file);
                        package.AddSourceFile(Path.Combine(folder, sourceFile));
                    }
                }
            }
            if (package.JobConfigFiles.Count == 0)
            {
                Trace.TraceWarning("Print Box: skipped {0}: no job configuration", folder);
                return;
            }
            try
            {
                // A null result means the manager refused the package; exceptions, cancellation
                // included, are logged and not rethrown, so the loop keeps polling.
                if (await _manager.CreateJobPackageAsync(package, stop.Token) == null)
                {
                    Trace.TraceWarning("Print Box: {0} was refused by the job manager", folder);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Print Box: {0} was not submitted: {1}", folder, ex.Message);
            }
        }

        private static bool IsCustomData(string xml)
        {
            try
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    // The root element must be named CustomData; the rest of the document is not
                    // checked here.
                    return reader.MoveToContent() == XmlNodeType.Element && reader.Name == "CustomData";
                }
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
