using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Xml.XPath;
using IXVEVO.Models.Core;
using IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Interfaces;
using Microsoft.Practices.Prism.Mvvm;

namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels
{
    public class AboutViewModel : BindableBase
    {
        #region Private Members
        private readonly string _version;
        private readonly string _copyRight;
        #endregion
        #region Constructor
        public AboutViewModel(IViewModelResources resources)
        {
            Validator.ThrowIfNull(resources, nameof(resources));
            var assembly = Assembly.GetExecutingAssembly();

            Version version = assembly.GetName().Version;
            _version = string.Format(resources.GetString("VersionText"),
                                     version.Major,
                                     version.Minor,
                                     version.Build,
                                     version.Revision);

            // The file's version resource at the assembly's location is a separate source from the
            // assembly version read above.
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            _copyRight = versionInfo.LegalCopyright;
        }
        #endregion
        #region Public Members
        public string Version => _version;
        public string Copyright => _copyRight;
        #endregion
    }
}
