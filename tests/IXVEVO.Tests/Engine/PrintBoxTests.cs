/*
 * Runs the print box end to end against the shared cloud fixture. Package folders moved into the
 * box are expected to be delivered and then removed from it. A folder without a job configuration
 * must stay in place and raise a trace warning, which a listener captures for the assertion. A
 * second engine over the same box must record no job states. Once both engines are disposed, a
 * fresh monitor must report that no other monitor is running.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Tests.Cloud;
using Xunit;

namespace IXVEVO.Tests.Engine
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so the Reset in the constructor
    /// cannot disturb another cloud test mid-run.
    /// </summary>
    [Collection("cloud")]
    public class PrintBoxTests
    {
        private readonly CloudFixture _cloud;

        public PrintBoxTests(CloudFixture cloud)
        {
            _cloud = cloud;
            // xUnit builds a new instance for each test, so the fixture is reset before every
            // test.
            _cloud.Reset();
        }

        /// <summary>
        /// Keeps every traced line so the test can look for the engine's warning afterwards; the
        /// queue can be filled from engine threads while the test thread reads it.
        /// </summary>
        private class Warnings : TraceListener
        {
            public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();

            /// <summary>
            /// Only whole lines are checked, so partial writes are dropped.
            /// </summary>
            public override void Write(string message) { }

            public override void WriteLine(string message)
            {
                Lines.Enqueue(message);
            }
        }

        [Fact]
        public void FoldersDroppedIntoThePrintBoxAreDeliveredPurgedAndRemoved()
        {
            EvraVelTests.SignIn();
            string box = Path.Combine(_cloud.Folder, "Print Box");
            var warnings = new Warnings();
            // Trace.Listeners is process-wide, which is why the listener is removed again in the
            // finally block.
            Trace.Listeners.Add(warnings);
            PrintBoxJobMonitor monitor = null;
            try
            {
                using (var engine = new EngineHarness(_cloud, monitor: manager => monitor = new PrintBoxJobMonitor(manager, box)))
                {
                    // Folders can only be moved in once the box directory exists, so the test
                    // waits for it after starting the engine.
                    CloudFixture.WaitUntil(() => Directory.Exists(box));
                    // Moving the package's configuration folder puts the whole job into the box in
                    // one step, under the package's name.
                    Action<JobPackageConfiguration> drop = package =>
                        Directory.Move(package.ConfigSource, Path.Combine(box, package.Name));
                    drop(engine.Package("Alone", CloudFixture.App, "%PDF alone"));
                    // This folder holds only a text file and no job configuration, so it must be
                    // skipped with a warning rather than delivered.
                    Directory.CreateDirectory(Path.Combine(box, "Empty"));
                    File.WriteAllText(Path.Combine(box, "Empty", "notes.txt"), "no job here");
                    drop(engine.Package("Pair1", CloudFixture.App, "%PDF pair one"));
                    drop(engine.Package("Pair2", CloudFixture.App, "%PDF pair two"));

                    CloudFixture.WaitUntil(() => engine.Stored("Alone") != null && engine.Stored("Pair1") != null && engine.Stored("Pair2") != null, 30);
                    // An empty job queue alone could mean nothing has started yet, so at least one
                    // recorded state is also required.
                    CloudFixture.WaitUntil(() => engine.Manager.JobQueue.Jobs.IsEmpty && engine.States.Count > 0, 30);
                    Assert.Contains(warnings.Lines, line => line.Contains("Empty") && line.Contains("no job configuration"));
                    // While the first engine runs, a second monitor on the same box must see it as
                    // running.
                    Assert.True(new PrintBoxJobMonitor(engine.Manager, box).IsAnotherMonitorRunning());
                    // Delivered folders are removed, so only the Empty folder should be left.
                    CloudFixture.WaitUntil(() => Directory.GetDirectories(box).Length == 1);
                    Assert.True(Directory.Exists(Path.Combine(box, "Empty")));
                }
                using (var engine = new EngineHarness(_cloud, monitor: manager => new PrintBoxJobMonitor(manager, box)))
                {
                    // The wait gives the second engine time to pick up anything left in the box;
                    // only the skipped folder remains, so no state may appear.
                    System.Threading.Thread.Sleep(2500);
                    Assert.Empty(engine.States);
                }
                // With both engines disposed, a monitor built on a brand-new manager must find no
                // running monitor for the box.
                Assert.False(new PrintBoxJobMonitor(new ContentJobManager(new ContentJobQueue()), box).IsAnotherMonitorRunning());
            }
            finally
            {
                Trace.Listeners.Remove(warnings);
            }
        }
    }
}
