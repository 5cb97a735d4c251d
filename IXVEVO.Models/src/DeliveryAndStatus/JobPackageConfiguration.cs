using System;
using IXVEVO.Models.Core;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using System.Collections.Generic;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Public JobPackageConfiguration class implementation
    /// </summary>
    public class JobPackageConfiguration : IJobPackageConfiguration
    {
        /// <summary>
        /// Protected job config file paths
        /// </summary>
        protected List<string> _jobConfigFiles;

        /// <summary>
        /// Protected source file paths
        /// </summary>
        protected List<string> _sourceFiles;

        /// <summary>
        /// Public package UUID
        /// </summary>
        public Guid Uuid { get; protected set; }

        /// <summary>
        /// Public package name
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Public packate configuration file paths
        /// </summary>
        public List<string> JobConfigFiles { get => _jobConfigFiles; }

        /// <summary>
        /// Public source file paths
        /// </summary>
        public List<string> SourceFiles { get => _sourceFiles; }

        /// <summary>
        /// Public configuration source file path
        /// </summary>
        public string ConfigSource { get; protected set; }

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="sourcePath">Path to the configuration source</param>
        /// <param name="name">Package name</param>
        /// <param name="uuid">Package UUID</param>
        public JobPackageConfiguration(string sourcePath, string name, string uuid)
        {
            // Only null is rejected here; empty strings are accepted. The uuid string must still
            // parse as a Guid.
            Validator.ThrowIfNull(sourcePath, "sourcePath");
            Validator.ThrowIfNull(name, "name");
            Validator.ThrowIfNull(uuid, "uuid");

            ConfigSource = sourcePath;
            Name = name;
            // new Guid throws FormatException when the uuid text does not parse, so the object is
            // never created with a malformed id.
            Uuid = new Guid(uuid);
            // Both lists always start empty and are exposed directly through properties, so
            // callers can change them without the duplicate checks.
            _jobConfigFiles = new List<string>();
            _sourceFiles = new List<string>();
        }

        /// <summary>
        /// Public method to add the job config file path
        /// </summary>
        /// <param name="jobConfig">Job config file path</param>
        public void AddJobConfig(string jobConfig)
        {
            Validator.ThrowIfNull(jobConfig, "jobConfig");

            // Paths are compared as exact, case-sensitive strings, so the same file written two
            // ways is added twice.
            if (!_jobConfigFiles.Contains(jobConfig))
            {
                _jobConfigFiles.Add(jobConfig);
            }
        }

        /// <summary>
        /// Public method to add the source file path
        /// </summary>
        /// <param name="sourceFile">Source file path</param>
        public void AddSourceFile(string sourceFile)
        {
            Validator.ThrowIfNull(sourceFile, "sourceFile");

            // Order of first addition is kept; the content source factory later creates its
            // documents in this order.
            if (!_sourceFiles.Contains(sourceFile))
            {
                _sourceFiles.Add(sourceFile);
            }
        }
    }
}
