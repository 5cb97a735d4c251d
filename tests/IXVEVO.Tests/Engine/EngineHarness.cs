/*
 * Runs the content job engine in-process for tests and records every job-state, manager-state and
 * progress event it publishes. The constructor creates the factory singleton and builds a manager
 * over a new queue. It subscribes to both, starts the manager loop and blocks until the manager
 * reports ProcessingJobs, so callers can submit jobs at once. Package writes a job folder on disk
 * and Submit hands it to the manager. Reached and WaitFor check the recorded states, and Stored
 * reads what arrived in the store folder. Dispose shuts the loop down and waits for it before
 * disposing the manager.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Delivery.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Events;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Events.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Observe.Interfaces;
using IXVEVO.Tests.Cloud;
using Xunit;

namespace IXVEVO.Tests.Engine
{
    /// <summary>
    /// The engine as the program joins it: the factories, a manager over a queue, running, with
    /// every job and manager event recorded.
    /// </summary>
    public sealed class EngineHarness : IHPObserver<IEvent>, IDisposable
    {
        private readonly CloudFixture _cloud;
        /// <summary>
        /// This is the task returned by StartAsync; Dispose waits on it, so a loop that does not
        /// stop fails the test.
        /// </summary>
        private readonly Task<bool> _loop;

        /// <summary>
        /// Holds pairs of job Uuid and state in arrival order. The queue is concurrent because
        /// events are enqueued from the engine's threads while tests read it.
        /// </summary>
        public readonly ConcurrentQueue<Tuple<Guid, ContentJobState>> States = new ConcurrentQueue<Tuple<Guid, ContentJobState>>();
        public readonly ConcurrentQueue<JobManagerState> ManagerStates = new ConcurrentQueue<JobManagerState>();
        /// <summary>
        /// Incremented with Interlocked in OnNext and read by tests once the job has finished.
        /// </summary>
        public int ProgressEvents;

        public EngineHarness(CloudFixture cloud, DeliveryPausedState pausedState = DeliveryPausedState.NotPaused, Func<ContentJobManager, IJobMonitor> monitor = null)
        {
            _cloud = cloud;
            // The instance is discarded at once, so only the work done by its constructor matters
            // here.
            new ContentFactorySingleton();
            Manager = new ContentJobManager(new ContentJobQueue()) { DeliveryPausedState = pausedState };
            // Subscriptions are made before StartAsync, so the ProcessingJobs event that the wait
            // below depends on cannot be missed.
            Manager.Subscribe(this);
            Manager.JobQueue.Subscribe(this);
            // The optional monitor is built from the manager that has just been made; without one,
            // null is passed.
            _loop = Manager.StartAsync(monitor == null ? null : monitor(Manager));
            CloudFixture.WaitUntil(() => ManagerStates.Contains(JobManagerState.ProcessingJobs));
        }

        public ContentJobManager Manager { get; private set; }

        /// <summary>
        /// Writes a job package (configuration, document, print ticket) for the destination and
        /// returns its configuration; leaves out the tags named in omit.
        /// </summary>
        public JobPackageConfiguration Package(string name, string destination, string content, params string[] omit)
        {
            // Every package gets its own GUID-named folder, so the same job name can be used twice
            // without clashing.
            string folder = Path.Combine(_cloud.Folder, "jobs", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "document.pdf"), content);
            File.WriteAllText(Path.Combine(folder, "ticket.xml"), EvraVelTests.Ticket);
            // These are the configuration tags. Any tag named in omit is left out; for example,
            // omit "DestFile" drops that element to produce a configuration that is refused.
            var tags = new[]
            {
                Tuple.Create("MimeType", "application/pdf"), Tuple.Create("JobName", name + ".pdf"),
                Tuple.Create("SourceFile", "document.pdf"), Tuple.Create("DestFile", name + ".pdf"),
                Tuple.Create("JobTicketFile", "ticket.xml"), Tuple.Create("DeliveryType_t", "JetAdvantage"),
                Tuple.Create("Address_t", "cloud"), Tuple.Create("DisplayAddress_t", destination),
                Tuple.Create("JobDeliveryModule_t", "EvraVel.ZalbeVelEndPoint, EvraVel"), Tuple.Create("DESTNAME", destination)
            };
            // Builds one flat CustomData element, with the tag values inserted exactly as given.
            File.WriteAllText(Path.Combine(folder, "job.xml"), "<CustomData>" +
                string.Concat(tags.Where(t => !omit.Contains(t.Item1)).Select(t => "<" + t.Item1 + ">" + t.Item2 + "</" + t.Item1 + ">")) + "</CustomData>");
            var package = new JobPackageConfiguration(folder, name, Guid.NewGuid().ToString());
            package.AddJobConfig(Path.Combine(folder, "job.xml"));
            package.AddSourceFile(Path.Combine(folder, "document.pdf"));
            return package;
        }

        public IContentJob<IEvent> Submit(JobPackageConfiguration package)
        {
            using (var cancel = new CancelTokenSource())
            {
                // Blocks on the async creation; a null package means the manager refused the
                // configuration, and Single requires exactly one job per package.
                var created = Manager.CreateJobPackageAsync(package, cancel.Token).Result;
                return created == null ? null : created.ContentJobs.Values.Single();
            }
        }

        public bool Reached(IContentJob<IEvent> job, ContentJobState state)
        {
            // Tuples compare by value, so this matches any recorded event with the same Uuid and
            // state, whenever it arrived.
            return States.Contains(Tuple.Create(job.JobConfiguration.Uuid, state));
        }

        public void WaitFor(IContentJob<IEvent> job, ContentJobState state)
        {
            CloudFixture.WaitUntil(() => Reached(job, state), 30);
        }

        public byte[] Stored(string name)
        {
            string file = Path.Combine(_cloud.StoreFolder, name);
            // Returns null when nothing was delivered, which tests use to assert that nothing was
            // sent.
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void OnCompleted(IHPObservable<IEvent> observable) { }

        public void OnError(Exception error, IHPObservable<IEvent> observable) { }

        /// <summary>
        /// Each type check stands on its own, so an event is recorded under every kind it matches.
        /// </summary>
        public void OnNext(IEvent value, IHPObservable<IEvent> observable)
        {
            var jobState = value as JobStateEvent;
            if (jobState != null)
            {
                States.Enqueue(Tuple.Create(jobState.TypedSource.JobConfiguration.Uuid, jobState.State));
            }
            var managerEvent = value as ContentJobManagerEvent;
            if (managerEvent != null)
            {
                ManagerStates.Enqueue(managerEvent.State);
            }
            if (value is JobProgressEvent)
            {
                System.Threading.Interlocked.Increment(ref ProgressEvents);
            }
        }

        /// <summary>
        /// The order is needed: Shutdown stops the loop, the wait confirms the loop ended, and only
        /// then is the manager disposed.
        /// </summary>
        public void Dispose()
        {
            Manager.Shutdown();
            Assert.True(_loop.Wait(20000));
            Manager.Dispose();
        }
    }
}
