using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    public static class ResourcesHelper
    {
        /// <summary>
        /// The display name of a delivery type: the string "&lt;type&gt;ServiceName", else the type.
        /// </summary>
        public static string GetServiceTypeName(IViewModelResources resources, string serviceType)
        {
            return resources.GetString(serviceType + ResourceKeyParts.ServiceName) ?? serviceType;
        }

        /// <summary>
        /// Reads an image fully, so the file is not kept locked, and freezes it for any thread.
        /// </summary>
        public static ImageSource CreateBitmapFromUri(Uri uri)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = uri;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
