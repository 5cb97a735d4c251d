/*
 * Tests desktop view-model helpers. Engine job states are mapped to view statuses. A weak event
 * stops calling a handler once the handler is removed or collected. Byte counts are formatted with
 * resource templates. The about box shows the assembly version. Finally, a sign-in prompt drives a
 * cloud end point from NeedsCredentials to a successful connect. The Resources stub supplies the
 * format strings these view models read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using EvraVel;
using IXVEVO.DeliveryAndStatus.Desktop.App.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Events;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Utilities;
using IXVEVO.Models.Cancellation;
using IXVEVO.Models.DeliveryAndStatus;
using IXVEVO.Models.DeliveryAndStatus.Delivery;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using IXVEVO.Models.Network;
using IXVEVO.Tests.Cloud;
using Xunit;

namespace IXVEVO.Tests.ViewModels
{
    [Collection("cloud")]
    public class ViewModelTests
    {
        private readonly CloudFixture _cloud;

        public ViewModelTests(CloudFixture cloud)
        {
            _cloud = cloud;
            _cloud.Reset();
        }

        /// <summary>
        /// Resource stub that returns null for any unknown key and for every bitmap; the strings
        /// cover only the version and byte-unit templates.
        /// </summary>
        private class Resources : IViewModelResources
        {
            public readonly Dictionary<string, string> Strings = new Dictionary<string, string>
            {
                { "VersionText", "Version {0}.{1}.{2}.{3}" }, { "UnitByteTemplate", "{0} B" }, { "UnitKilobyteTemplate", "{0} KB" },
                { "UnitMegabyteTemplate", "{0} MB" }, { "UnitGigabyteTemplate", "{0} GB" }, { "UnitTarabyteTemplate", "{0} TB" }
            };

            public string GetString(string key)
            {
                string value;
                return Strings.TryGetValue(key, out value) ? value : null;
            }

            public Bitmap GetBitmap(string key)
            {
                return null;
            }
        }

        [Fact]
        public void EngineJobStatesShowAsTheirViewStatus()
        {
            // Lists every state the test expects to be mapped. Several engine states share one
            // view status, for example Canceling, Canceled and Shutdown all show as Canceled.
            var expected = new Dictionary<ContentJobState, ViewJobStatus>
            {
                { ContentJobState.Initialized, ViewJobStatus.Pending }, { ContentJobState.Pending, ViewJobStatus.Pending },
                { ContentJobState.Started, ViewJobStatus.Processing }, { ContentJobState.Processing, ViewJobStatus.Processing },
                { ContentJobState.Sending, ViewJobStatus.Delivering }, { ContentJobState.Completed, ViewJobStatus.Successful },
                { ContentJobState.Pausing, ViewJobStatus.Paused }, { ContentJobState.Paused, ViewJobStatus.Paused },
                { ContentJobState.Canceling, ViewJobStatus.Canceled }, { ContentJobState.Canceled, ViewJobStatus.Canceled },
                { ContentJobState.Shutdown, ViewJobStatus.Canceled }, { ContentJobState.Error, ViewJobStatus.Error },
                { ContentJobState.FatalError, ViewJobStatus.FatalError }, { ContentJobState.Offline, ViewJobStatus.Offline },
                { ContentJobState.NeedsAssistance, ViewJobStatus.UserInteractionRequired }
            };
            foreach (var pair in expected)
            {
                Assert.Equal(pair.Value, pair.Key.ToViewStatus());
            }
        }

        [Fact]
        public void WeakEventCallsHandlersWhileTheirWrapperAndLifetimeObjectLive()
        {
            var weakEvent = new WeakEvent<EventArgs>();
            int calls = 0;
            var lifetime = new object();
            // The handler stays reachable through the local variable, and its lifetime object is
            // kept alive by the KeepAlive at the end.
            var handler = new DirectedEventHandler<EventArgs>((s, e) => calls++, lifetime);
            weakEvent.AddHandler(handler);
            weakEvent.RaiseEvent(this, EventArgs.Empty);
            Assert.Equal(1, calls);

            // After removal the raise must not call the handler, so the count stays at 1.
            weakEvent.RemoveHandler(handler);
            weakEvent.RaiseEvent(this, EventArgs.Empty);
            Assert.Equal(1, calls);

            // The handler is added from a separate method so that nothing on this frame refers to
            // it. After a full collection it must be gone, and the count stays at 1.
            AddUnheldHandler(weakEvent, () => calls++);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            weakEvent.RaiseEvent(this, EventArgs.Empty);
            Assert.Equal(1, calls);
            // Keeps the lifetime object reachable through the whole test, so the first raises
            // cannot lose the handler to a collection.
            GC.KeepAlive(lifetime);
        }

        private static void AddUnheldHandler(WeakEvent<EventArgs> weakEvent, Action action)
        {
            // The fresh lifetime object is referenced only by the handler wrapper, so both can be
            // collected.
            weakEvent.AddHandler(new DirectedEventHandler<EventArgs>((s, e) => action(), new object()));
        }

        [Fact]
        public void ByteSizesTakeTheUnitOfTheExactCount()
        {
            var resources = new Resources();
            // 1023 stays in bytes, and 1024 is exactly 1 KB. 1572864 is 1.5 × 1048576, shown as
            // 1.5 MB with the extra argument of 1. 2UL << 30 is 2147483648, which is 2 GB.
            Assert.Equal("1023 B", BtyesConverter.BytesToMetric(1023, resources));
            Assert.Equal("1 KB", BtyesConverter.BytesToMetric(1024, resources));
            Assert.Equal("1.5 MB", BtyesConverter.BytesToMetric(1572864, resources, 1));
            Assert.Equal("2 GB", BtyesConverter.BytesToMetric(2UL << 30, resources));
        }

        [Fact]
        public void AboutShowsTheAssemblyVersion()
        {
            var version = typeof(AboutViewModel).Assembly.GetName().Version;
            // The expected text builds the Resources VersionText template from all four version
            // parts.
            Assert.Equal(string.Format("Version {0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision),
                new AboutViewModel(new Resources()).Version);
        }

        [Fact]
        public async Task SignInPromptAnswersTheCloudEndPointThroughItsStatusXml()
        {
            var config = new JobConfiguration { Uuid = Guid.NewGuid(), JobName = "Report.pdf", MimeType = "application/pdf" };
            using (var endPoint = new ZalbeVelEndPoint(CloudFixture.App))
            using (var cancel = new CancelTokenSource())
            {
                // The end point is set up for this job, and then connect is started without
                // awaiting it. Waiting for NeedsCredentials shows that connect is held up until
                // the user signs in.
                endPoint.InitializeEndPoint(new DeliveryAttributes(config), new SystemNetworkConnectivityService());
                var prompt = (JetAdvantageLoginViewModel)JetAdvantageLoginViewModel.Create(endPoint);
                var connect = endPoint.ConnectAsync(cancel.Token);
                CloudFixture.WaitUntil(() => endPoint.Status.State == EndPointState.NeedsCredentials);

                // OK stays disabled until the prompt text is an email address.
                prompt.UserPromptText = "not an address";
                Assert.False(prompt.OkCommand.CanExecute(null));
                prompt.UserPromptText = CloudFixture.Email;
                Assert.True(prompt.OkCommand.CanExecute(null));

                // What OK does once it has read the password box, short of closing the window.
                typeof(JetAdvantageLoginViewModel).GetField("_password", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(prompt, CloudFixture.Password);
                // HandleLogin is private and returns Task<bool>; its success must also let the
                // pending connect finish with true.
                var login = (Task<bool>)typeof(JetAdvantageLoginViewModel).GetMethod("HandleLogin", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(prompt, null);
                Assert.True(await login);
                Assert.True(await connect);
                // After the login the prompt is no longer validating, its status is back to
                // Unknown, and a non-empty credential token shows the sign-in was stored.
                Assert.False(prompt.ValidatingInput);
                Assert.Equal(UserPromptStatus.Unknown, prompt.Status);
                Assert.False(string.IsNullOrEmpty(HPCredential.Create().Token));
            }
        }
    }
}
