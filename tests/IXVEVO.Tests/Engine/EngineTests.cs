/*
 * Exercises the content job engine through EngineHarness. The tests cover delivery and purging,
 * ordering with one active job and pausing. They also cover waiting for sign-in, cancelling from
 * the job and from a filter, keep-alive holding, refusal of a bad configuration, and the queue's
 * choice of pending job. Tests that call EvraVelTests.SignIn first expect delivery to run straight
 * through. Tests that skip it expect the job to stop at NeedsAssistance. Each test builds its own
 * harness in a using block, so its manager loop is shut down and awaited before the test ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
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
    [Collection("cloud")]
    public class EngineTests
    {
        private readonly CloudFixture _cloud;

        public EngineTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // Every test starts from a reset fixture, so sign-in left behind by an earlier test
            // does not carry over.
            _cloud.Reset();
        }

        /// <summary>
        /// This XML is handed to the endpoint as its status response in place of an interactive
        /// sign-in; the password text is entity-escaped so the element stays well-formed XML.
        /// </summary>
        private const string Credentials = "<CustomData><ValidateCredentials>Yes</ValidateCredentials><Email>" + CloudFixture.Email + "</Email><Password>secret&amp;&lt;1</Password></CustomData>";

        [Fact]
        public void SubmittedJobIsDeliveredReportedAndPurged()
        {
            EvraVelTests.SignIn();
            using (var engine = new EngineHarness(_cloud))
            {
                var job = engine.Submit(engine.Package("Minutes", CloudFixture.App, "%PDF-1.4 minutes %%EOF"));
                // Waiting for Deleted means waiting past completion until the job has been purged
                // from the queue.
                engine.WaitFor(job, ContentJobState.Deleted);

                // The stored bytes must equal exactly the content that Package wrote into
                // document.pdf.
                Assert.Equal(Encoding.ASCII.GetBytes("%PDF-1.4 minutes %%EOF"), engine.Stored("Minutes"));
                // Only this job's states are kept, in the order they arrived, so the checks below
                // test event ordering.
                var states = engine.States.Where(s => s.Item1 == job.JobConfiguration.Uuid).Select(s => s.Item2).ToList();
                Assert.Equal(ContentJobState.Initialized, states[0]);
                Assert.True(states.IndexOf(ContentJobState.Started) < states.IndexOf(ContentJobState.Sending));
                Assert.True(states.IndexOf(ContentJobState.Sending) < states.IndexOf(ContentJobState.Completed));
                Assert.True(engine.ProgressEvents > 0);
                // After the purge the queue holds no jobs.
                Assert.Empty(engine.Manager.JobQueue.Jobs);
            }
        }

        [Fact]
        public void TwoPackagesAreDeliveredInOrder()
        {
            EvraVelTests.SignIn();
            using (var engine = new EngineHarness(_cloud))
            {
                // With only one active slot, the two jobs must run one after the other.
                engine.Manager.MaxActiveJobs = 1;
                var first = engine.Submit(engine.Package("First", CloudFixture.App, "%PDF first"));
                var second = engine.Submit(engine.Package("Second", CloudFixture.App, "%PDF second"));
                engine.WaitFor(second, ContentJobState.Completed);
                engine.WaitFor(first, ContentJobState.Completed);

                // Distinct keeps the first occurrence, so the list records the order in which the
                // jobs completed and not the order of the waits above.
                var completed = engine.States.Where(s => s.Item2 == ContentJobState.Completed).Select(s => s.Item1).Distinct().ToList();
                Assert.Equal(new[] { first.JobConfiguration.Uuid, second.JobConfiguration.Uuid }, completed);
                Assert.NotNull(engine.Stored("First"));
                Assert.NotNull(engine.Stored("Second"));
            }
        }

        [Fact]
        public void PausedDeliveriesSendNothingUntilResumed()
        {
            EvraVelTests.SignIn();
            // The manager starts paused, so the first job is created in the Paused state.
            using (var engine = new EngineHarness(_cloud, DeliveryPausedState.Paused))
            {
                var held = engine.Submit(engine.Package("Held", CloudFixture.App, "%PDF held"));
                engine.Manager.DeliveryPausedState = DeliveryPausedState.NotPaused;
                // Zero active slots keep the second job from starting before it is paused
                // explicitly.
                engine.Manager.MaxActiveJobs = 0;
                var queued = engine.Submit(engine.Package("Queued", CloudFixture.App, "%PDF queued"));
                Assert.True(queued.Execute(StateOperation.Pause));
                // Raising the limit to 3 frees slots, and the paused jobs must still stay where
                // they are.
                engine.Manager.MaxActiveJobs = 3;
                // The 1.5 s wait gives the loop time to start anything it would start, so the null
                // checks below show that nothing was sent.
                Thread.Sleep(1500);
                Assert.Equal(ContentJobState.Paused, held.State);
                Assert.Equal(ContentJobState.Paused, queued.State);
                Assert.Null(engine.Stored("Held"));
                Assert.Null(engine.Stored("Queued"));

                Assert.True(held.Execute(StateOperation.Resume));
                Assert.True(queued.Execute(StateOperation.Resume));
                engine.WaitFor(held, ContentJobState.Completed);
                engine.WaitFor(queued, ContentJobState.Completed);
                Assert.NotNull(engine.Stored("Held"));
                Assert.NotNull(engine.Stored("Queued"));
            }
        }

        [Fact]
        public void JobWaitsForSignInAsNeedingAssistanceAndPausesUntilResumed()
        {
            // There is no sign-in here, so the job stops at NeedsAssistance.
            using (var engine = new EngineHarness(_cloud))
            {
                var job = engine.Submit(engine.Package("Prompted", CloudFixture.App, "%PDF prompted"));
                engine.WaitFor(job, ContentJobState.NeedsAssistance);

                // The job is paused before the credentials arrive, which shows that supplying them
                // does not send anything while the job is paused.
                Assert.True(job.Execute(StateOperation.Pause));
                Assert.True(job.JobDelivery.EndPoint.SetEndPointStatusResponseXml(Credentials));
                Thread.Sleep(1500);
                Assert.Null(engine.Stored("Prompted"));

                // Resuming is what lets the now-credentialed delivery go through.
                Assert.True(job.Execute(StateOperation.Resume));
                engine.WaitFor(job, ContentJobState.Completed);
                Assert.Equal(Encoding.ASCII.GetBytes("%PDF prompted"), engine.Stored("Prompted"));
            }
        }

        [Fact]
        public void CancelledDeliveryEndsCancelledAndTheNextJobRuns()
        {
            using (var engine = new EngineHarness(_cloud))
            {
                var job = engine.Submit(engine.Package("Dropped", CloudFixture.App, "%PDF dropped"));
                engine.WaitFor(job, ContentJobState.NeedsAssistance);
                // The job is cancelled while it waits for sign-in. The next job then completes
                // after sign-in, which shows the manager keeps running after a cancel.
                Assert.True(job.Execute(StateOperation.Cancel));
                engine.WaitFor(job, ContentJobState.Canceled);

                EvraVelTests.SignIn();
                var next = engine.Submit(engine.Package("Next", CloudFixture.App, "%PDF next"));
                engine.WaitFor(next, ContentJobState.Completed);
                Assert.Null(engine.Stored("Dropped"));
                Assert.NotNull(engine.Stored("Next"));
            }
        }

        [Fact]
        public void DisposingTheRunningManagerShutsItsLoopDown()
        {
            using (var engine = new EngineHarness(_cloud))
            {
                // The manager is disposed while its loop is running, and it must report Shutdown.
                // The harness's own Dispose still runs at the end of the using block.
                engine.Manager.Dispose();
                Assert.Contains(JobManagerState.Shutdown, engine.ManagerStates);
            }
        }

        [Fact]
        public void CancelFromTheFilterSideCancelsTheWholeJob()
        {
            using (var engine = new EngineHarness(_cloud))
            {
                var job = engine.Submit(engine.Package("Filtered", CloudFixture.App, "%PDF filtered"));
                engine.WaitFor(job, ContentJobState.NeedsAssistance);
                // Reflection reads the private _jobFilters field of ContentJob, so renaming that
                // field breaks this test; the first filter is cancelled directly.
                var filters = (System.Collections.IList)typeof(ContentJob).GetField("_jobFilters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(job);
                ((IStateOperation)filters[0]).Execute(StateOperation.Cancel);

                // The delivery waiting for a sign-in is cancelled too, so the job finishes and is purged.
                engine.WaitFor(job, ContentJobState.Deleted);
                Assert.Null(engine.Stored("Filtered"));
            }
        }

        /// <summary>
        /// Holds a job alive until it reports its completion, as the desktop job view model does.
        /// </summary>
        private sealed class HoldUntilCompleted : IHPObserver<IEvent>
        {
            /// <summary>
            /// The keep-alive count is raised once here and lowered in OnCompleted, so the job can
            /// only be let go after it reports completion.
            /// </summary>
            public HoldUntilCompleted(IContentJob<IEvent> job)
            {
                job.Subscribe(this);
                job.IncrementKeepAlive();
            }

            public void OnCompleted(IHPObservable<IEvent> observable)
            {
                ((IContentJob<IEvent>)observable).DecrementKeepAlive();
            }

            public void OnError(Exception error, IHPObservable<IEvent> observable) { }

            public void OnNext(IEvent value, IHPObservable<IEvent> observable) { }
        }

        [Fact]
        public void JobCancelledBeforeItStartsCompletesAndIsPurged()
        {
            using (var engine = new EngineHarness(_cloud, DeliveryPausedState.Paused))
            {
                var job = engine.Submit(engine.Package("Unstarted", CloudFixture.App, "%PDF unstarted"));
                // The holder keeps the job alive until it completes, so the job still has to reach
                // Deleted once its completion lowers the count.
                var holder = new HoldUntilCompleted(job);
                // The package is taken before the cancel, so its state can still be read after the
                // job has been purged.
                var package = engine.Manager.JobQueue.GetJobPackage(job);
                // With the manager paused the job has not started, so this cancels a job that
                // never ran.
                Assert.True(job.Execute(StateOperation.Cancel));
                engine.WaitFor(job, ContentJobState.Deleted);
                // Keeps the holder reachable until after the wait, so it cannot be collected
                // before the job completes.
                GC.KeepAlive(holder);
                Assert.Null(engine.Stored("Unstarted"));
                // its completion after the cancel leaves the package Canceled
                Assert.Equal(ContentJobPackageState.Canceled, package.State);
            }
        }

        [Fact]
        public void UnknownDestinationEndsInErrorAndTheManagerGoesOn()
        {
            EvraVelTests.SignIn();
            using (var engine = new EngineHarness(_cloud))
            {
                // An unknown destination name ends the job in Error instead of stopping the
                // manager, as the next job's completion shows.
                var job = engine.Submit(engine.Package("Lost", "No Such App", "%PDF lost"));
                engine.WaitFor(job, ContentJobState.Error);
                var next = engine.Submit(engine.Package("Found", CloudFixture.App, "%PDF found"));
                engine.WaitFor(next, ContentJobState.Completed);
                Assert.Equal(ContentJobState.Error, job.State);
            }
        }

        [Fact]
        public async Task ConfigurationWithoutDestinationFileIsRefused()
        {
            EvraVelTests.SignIn();
            using (var engine = new EngineHarness(_cloud))
            {
                // DestFile is left out of this configuration.
                var bad = engine.Package("Bad", CloudFixture.App, "%PDF bad", "DestFile");
                using (var cancel = new CancelTokenSource())
                {
                    var factory = (IContentJobFactory)FactorySingleton.GetFactory(typeof(IContentJob<IXVEVO.Models.Events.Interfaces.IEvent>));
                    // Calling the factory directly shows why the configuration is refused: it
                    // throws an ArgumentException whose ParamName is "jobConfig.DestFile".
                    var error = await Assert.ThrowsAnyAsync<ArgumentException>(() => factory.CreateContentJobAsync(bad.JobConfigFiles[0], cancel.Token, DeliveryPausedState.NotPaused));
                    Assert.Equal("jobConfig.DestFile", error.ParamName);
                }
                // Through the manager the same configuration gives no package, so Submit returns
                // null.
                Assert.Null(engine.Submit(bad));

                var next = engine.Submit(engine.Package("Good", CloudFixture.App, "%PDF good"));
                engine.WaitFor(next, ContentJobState.Completed);
            }
        }

        [Fact]
        public async Task QueueOffersTheOldestPendingJobAndHoldsSuspendedPackages()
        {
            using (var engine = new EngineHarness(_cloud, DeliveryPausedState.NotPaused))
            using (var cancel = new CancelTokenSource())
            {
                var factory = (IContentJobFactory)FactorySingleton.GetFactory(typeof(IContentJob<IXVEVO.Models.Events.Interfaces.IEvent>));
                // This is a separate queue that the manager does not run, so its jobs stay Pending
                // while the test inspects it.
                var queue = new ContentJobQueue();
                var packages = new[] { engine.Package("Older", CloudFixture.App, "%PDF"), engine.Package("Newer", CloudFixture.App, "%PDF") }.Select(config =>
                {
                    var package = new ContentJobPackage(config);
                    queue.AddPackage(package);
                    queue.AddPackageJob(package, factory.CreateContentJobAsync(config.JobConfigFiles[0], cancel.Token, DeliveryPausedState.NotPaused).Result);
                    // The pause separates the two packages in time, so one is clearly older than
                    // the other.
                    Thread.Sleep(20);
                    return package;
                }).ToList();
                var older = packages[0].ContentJobs.Values.Single();
                var newer = packages[1].ContentJobs.Values.Single();

                Assert.Same(older, queue.GetQueuedJobByState(ContentJobState.Pending));
                // Once the older package is suspended, its job is passed over and the newer job is
                // offered.
                queue.SuspendJobPackage(packages[0]);
                Assert.Same(newer, queue.GetQueuedJobByState(ContentJobState.Pending));

                // Subscribing the harness to this queue records the state events raised when the
                // suspended package resumes.
                queue.Subscribe(engine);
                await queue.ResumeSuspendedJobsAsync();
                Assert.Same(older, queue.GetQueuedJobByState(ContentJobState.Pending));
                Assert.True(engine.Reached(older, ContentJobState.Pending));
                // The queue is disposed here because it was created by the test and not by the
                // manager.
                queue.Dispose();
            }
        }
    }
}
