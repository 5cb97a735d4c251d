/*
 * Covers two desktop app services. User settings are stored under a current-user registry key and
 * must reappear in a new UserSettings instance. The prompt chooser picks a prompt kind from the
 * end point's state together with the delivery type name.
 */
using EvraVel;
using IXVEVO.DeliveryAndStatus.Desktop.App.Services;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using IXVEVO.Models.EndPoints.Interfaces;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.Tests.ViewModels
{
    public class DesktopAppTests
    {
        [Fact]
        public void UserSettingsAreKeptBetweenRuns()
        {
            // Passing false means no error is raised when the key is missing. The test therefore
            // starts from default values, and the finally block removes the key again.
            Registry.CurrentUser.DeleteSubKeyTree(UserSettings.RegistryKey, false);
            try
            {
                // The defaults are a preview tile grid with deliveries not paused.
                var first = new UserSettings();
                Assert.Equal(QueueViewingMode.PreviewTileGridView, first.DeliveryQueueViewingMode);
                Assert.False(first.IsPauseAllDeliveries);
                first.DeliveryQueueViewingMode = QueueViewingMode.DetailsGridView;
                first.IsPauseAllDeliveries = true;

                // No save call is made, so setting a property must already write it to the
                // registry for this new instance to read it.
                var next = new UserSettings();
                Assert.Equal(QueueViewingMode.DetailsGridView, next.DeliveryQueueViewingMode);
                Assert.True(next.IsPauseAllDeliveries);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(UserSettings.RegistryKey, false);
            }
        }

        [Fact]
        public void PromptFollowsTheEndPointsStateAndDeliveryType()
        {
            using (var endPoint = new ZalbeVelEndPoint("Office"))
            {
                // A null end point or one in its starting state needs no prompt.
                Assert.Equal(UserPromptKind.None, UserPromptChooser.Choose(null, "JetAdvantage"));
                Assert.Equal(UserPromptKind.None, UserPromptChooser.Choose(endPoint, "JetAdvantage"));
                endPoint.Status.State = EndPointState.NeedsCredentials;
                Assert.Equal(UserPromptKind.CloudSignIn, UserPromptChooser.Choose(endPoint, "JetAdvantage"));
                // The same NeedsCredentials state yields a different prompt depending on the
                // delivery type: a sign-in prompt for JetAdvantage and an email registration
                // prompt for EPrintCloudPin.
                Assert.Equal(UserPromptKind.CloudEmailRegistration, UserPromptChooser.Choose(endPoint, "EPrintCloudPin"));
                endPoint.Status.State = EndPointState.NeedsPin;
                Assert.Equal(UserPromptKind.CloudPinRegistration, UserPromptChooser.Choose(endPoint, "EPrintCloudPin"));
                endPoint.Status.State = EndPointState.NeedsPassphrase;
                Assert.Equal(UserPromptKind.WirelessDirectPassphrase, UserPromptChooser.Choose(endPoint, "WiFiDirect"));
                // An offline TCP/IP printer asks the user to check the device.
                endPoint.Status.State = EndPointState.Offline;
                Assert.Equal(UserPromptKind.CheckDevice, UserPromptChooser.Choose(endPoint, "TCPIPPrinter"));
            }
        }
    }
}
