using System.ComponentModel.Composition;
using System.Drawing;
using System.Resources;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;

namespace IXVEVO.DeliveryAndStatus.Desktop.App.Services
{
    /// <summary>
    /// The view models' strings, from Resources/Strings.resx; no bitmaps are kept.
    /// </summary>
    [Export(typeof(IViewModelResources))]
    public class ViewModelResources : IViewModelResources
    {
        /// <summary>
        /// The base name must equal the compiled name of the Strings.resx resource in this
        /// assembly.
        /// </summary>
        private static readonly ResourceManager Strings = new ResourceManager("IXVEVO.DeliveryAndStatus.Desktop.App.Resources.Strings", typeof(ViewModelResources).Assembly);

        public string GetString(string key)
        {
            // Returns null for a key the resources lack.
            return Strings.GetString(key);
        }

        public Bitmap GetBitmap(string key)
        {
            return null;
        }
    }
}
