using System;
using System.ComponentModel.Composition;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using Microsoft.Win32;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Services
{
    /// <summary>
    /// The user's queue settings, kept between runs under HKCU\Software\IXVEVO\Delivery Queue.
    /// </summary>
    [Export(typeof(IUserSettings))]
    public class UserSettings : IUserSettings
    {
        public const string RegistryKey = @"Software\IXVEVO\Delivery Queue";

        public QueueViewingMode DeliveryQueueViewingMode
        {
            get
            {
                QueueViewingMode mode;
                // A missing key or value, a non-string value or unparsable text gives the default.
                // Enum.TryParse also accepts a numeric string.
                return Enum.TryParse(Read("DeliveryQueueViewingMode"), out mode) ? mode : QueueViewingMode.PreviewTileGridView;
            }
            set { Write("DeliveryQueueViewingMode", value.ToString()); }
        }

        public bool IsPauseAllDeliveries
        {
            // bool.ToString writes "True". The match is case-sensitive, so any other text, or no
            // value, reads as false.
            get { return Read("IsPauseAllDeliveries") == bool.TrueString; }
            set { Write("IsPauseAllDeliveries", value.ToString()); }
        }

        private static string Read(string name)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryKey))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        private static void Write(string name, string value)
        {
            // Creates the key on the first write. Reads made before that get null from OpenSubKey.
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
