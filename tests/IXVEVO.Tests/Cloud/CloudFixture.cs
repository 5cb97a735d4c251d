/*
 * Test fixture shared by the "cloud" collection. It picks a free loopback port by opening and
 * closing a listener on port 0, then starts the CloudServer there with one user and one app. It
 * writes the server's address into this user's registry key. Reset runs at construction and from
 * the EvraVelTests constructor: it deletes the key, so any stored sign-in and destinations are
 * gone, rewrites the two addresses and empties the store folder. The static helpers poll every 50
 * ms until a deadline and run code on a control's UI thread. The assembly attribute runs tests one
 * at a time, because they all share the registry key and the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CloudService;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Tests.Cloud
{
    /// <summary>
    /// Starts the cloud stand-in on a free loopback port with one user and one print app, and
    /// points the registry settings of this user at it, with no stored sign-in.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public const string RegistryKey = @"Software\HP\HP Print Settings\HP JetAdvantage On Demand";
        public const string Email = "user@example.com";
        /// <summary>
        /// Holds &amp; and &lt;, which the end point test has to escape when it sends the password
        /// inside XML.
        /// </summary>
        public const string Password = "secret&<1";
        public const string App = "Office Printer";

        public CloudFixture()
        {
            // Port 0 lets the system choose a free port. The probe is stopped so that the server
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Folder = Path.Combine(Path.GetTempPath(), "ixvevo-" + Guid.NewGuid().ToString("N"));
            StoreFolder = Path.Combine(Folder, "store");
            Directory.CreateDirectory(Path.Combine(Folder, "splash"));
            Server = new CloudServer(port, new Dictionary<string, string> { { Email, Password } }, new List<string> { App }, StoreFolder, Path.Combine(Folder, "splash"));
            Server.Start();
            Reset();
        }

        public CloudServer Server { get; private set; }

        public string Folder { get; private set; }

        public string StoreFolder { get; private set; }

        /// <summary>
        /// Forgets the stored sign-in and destinations and points the service address here.
        /// </summary>
        public void Reset()
        {
            // The false argument makes a missing key not an error, so Reset also works on the
            // first run.
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue("OnDemandServer", Server.Url);
                key.SetValue("DynamicSplashServer", Server.Url + "/splash/");
            }
            foreach (var file in Directory.GetFiles(StoreFolder))
            {
                File.Delete(file);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(RegistryKey, false);
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Waits for an open form of type T and returns it.
        /// </summary>
        public static T WaitForForm<T>(int seconds = 20) where T : Form
        {
            // A form counts only once its handle exists and it is visible, so that Invoke on it
            // can work.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
            {
                T form = null;
                try
                {
                    // Other threads may open or close forms while OpenForms is enumerated, which
                    // can throw. The catch below then just polls again.
                    form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.IsHandleCreated && f.Visible);
                }
                catch (InvalidOperationException)
                {
                    // The collection changed while it was read.
                }
                if (form != null)
                {
                    return form;
                }
            }
            throw new TimeoutException("no " + typeof(T).Name + " opened");
        }

        public static Control Find(Form form, string name)
        {
            // Searches nested controls too. Single throws unless exactly one control has the name.
            return form.Controls.Find(name, true).Single();
        }

        public static void OnUi(Control control, Action action)
        {
            // Control.Invoke runs the action on the thread that owns the control's handle and
            // blocks until it ends. The tests need this because each dialog runs on a thread of
            // its own.
            control.Invoke(action);
        }

        public static T OnUi<T>(Control control, Func<T> func)
        {
            return (T)control.Invoke(func);
        }

        /// <summary>
        /// Waits until the condition holds.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(50))
            {
                // The condition is checked before the deadline, so a condition that already holds
                // returns at once. Otherwise the assertion fails the test once the time has
                // passed.
                Assert.True(DateTime.Now < end, "timed out");
            }
        }
    }

    /// <summary>
    /// Every test class marked with the "cloud" collection gets the same CloudFixture, created once
    /// for all of them.
    /// </summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture>
    {
    }
}
