using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace IXVEVO.Models.Core
{

    /// <summary>
    /// Provides a base for application registry settings
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "App", Justification = "Does not align to format settings")]
    public class AppSettings
    {
        // ===========================================================
        // Const Values
        // ===========================================================

        private const string JOBS_PRINT_BOX_DIRECTORY = @"IXVEVO\Print Box\";

        // ===========================================================
        // Private Attributes
        // ===========================================================
        private static readonly AppSettings _instance = new AppSettings();

        private string _homeDir;

        private string _jobsDir;

        private bool _enableEndPointMonitor;
        // ===========================================================
        // Public Properties
        // ===========================================================

        /// <summary>
        /// The home director
        /// </summary>
        public static string HomeDirectory
        {
            get
            {
                return Instance()._homeDir;
            }

            // Only derived classes can set this. Every path reads and writes the one static
            // instance, so a change is seen process-wide.
            protected set
            {
                Instance()._homeDir = value;
            }
        }

        /// <summary>
        /// The directory to store the jobs
        /// </summary>
        public static string JobsDirectory
        {
            get
            {
                return Instance()._jobsDir;
            }

            protected set
            {
                Instance()._jobsDir = value;
            }
        }

        /// <summary>
        /// Determines if Endpoint Monitor should be enabled
        /// </summary>
        public static bool EnableEndPointMonitor
        {
            get
            {
                return Instance()._enableEndPointMonitor;
            }

            set
            {
                Instance()._enableEndPointMonitor = value;
            }
        }
        // ===========================================================
        // Constructor's
        // ===========================================================
        /// <summary>
        /// Protected constructor - part of singleton implementation.
        /// </summary>
        protected AppSettings()
        {
            // Building the singleton changes the process current directory as a side effect. This
            // happens when the static instance is created.
            _homeDir = AdjustCurrentDirectory();
            // Adds a trailing separator unless the path already ends with one. Example: "C:\App"
            // has length 6 and its last separator at index 2, so it becomes "C:\App\". "C:\" has
            // length 3 and 2 + 1 = 3, so it is kept.
            if (_homeDir.Length != _homeDir.LastIndexOf(Path.DirectorySeparatorChar) + 1)
            {
                _homeDir = _homeDir + Path.DirectorySeparatorChar;
            }

            // With DoNotVerify, the profile path is returned even if that folder does not exist.
            // The jobs folder is not created here. The constant ends with a separator, so
            // JobsDirectory does too.
            _jobsDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify), JOBS_PRINT_BOX_DIRECTORY);
            _enableEndPointMonitor = true;
        }

        // ===========================================================
        // public methods
        // ===========================================================
        /// <summary>
        /// Adjust the current directory to the current executing directory
        /// </summary>
        /// <returns>the new current directory</returns>
        public static string AdjustCurrentDirectory()
        {
            // CodeBase is a file URI; it goes through Uri.LocalPath before the file name is
            // stripped, so the directory is a local path on every platform.
            string path = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            if (!String.IsNullOrEmpty(path))
            {
                Directory.SetCurrentDirectory(path);
            }
            // Returns the current directory whether or not it was changed above.
            return Environment.CurrentDirectory;
        }

        // ===========================================================
        // protected methods
        // ===========================================================
        
        /// <summary>
        /// Gets current instance of the object for singleton
        /// </summary>
        /// <returns>instance</returns>
        protected static AppSettings Instance()
        {
            return _instance;
        }
    }
}
