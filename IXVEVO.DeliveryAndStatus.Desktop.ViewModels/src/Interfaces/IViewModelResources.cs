using System;
using System.Drawing;
namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces
{
    /// <summary>
    /// Implementations of this interface give view models (or other classes) acces to resources
    /// </summary>
    public interface IViewModelResources
    {
        /// <summary>
        /// get a string value from a key
        /// </summary>
        /// <param name="key">the name of the key</param>
        /// <returns>The value associated with key.</returns>
        String GetString(String key);

        /// <summary>
        /// Get an image from a key
        /// </summary>
        /// <param name="key">the name of the key</param>
        /// <returns>A (System.Drawing) Bitmap.</returns>
        Bitmap GetBitmap(String key);
        
    }

}
