using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    /// <summary>
    /// The MEF container the view models take their shared parts from; the app creates it once.
    /// </summary>
    public class ViewModelContainer : CompositionContainer
    {
        private static ViewModelContainer _instance;

        public ViewModelContainer(ComposablePartCatalog catalog) : base(catalog)
        {
            _instance = this;
        }

        public static ViewModelContainer GetInstance()
        {
            return _instance;
        }
    }
}
