using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using IXVEVO.Models.Cancellation.Interfaces;
using IXVEVO.Models.Core;
using IXVEVO.Models.Core.Interfaces;
using IXVEVO.Models.DeliveryAndStatus.Interfaces;
using IXVEVO.Models.Factory;
using IXVEVO.Models.Streams;
using IXVEVO.Models.Streams.Interfaces;

namespace IXVEVO.Models.DeliveryAndStatus
{
    /// <summary>
    /// Content source base class
    /// </summary>
    public class ContentSource : IContentSource
    {
        /// <summary>
        /// Protected read-only documents source
        /// </summary>
        protected List<IDocument> _sourceDocs;

        /// <summary>
        /// Protected read-only settings
        /// </summary>
        protected ISettings _settings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings">Settings for the content source</param>
        public ContentSource(ISettings settings)
        {
            // Settings must be supplied; the document list always starts empty, so Documents is
            // never null.
            Validator.ThrowIfNull(settings, "settings");
            _sourceDocs = new List<IDocument>();
            _settings = settings;
        }

        /// <summary>
        /// List of documents
        /// </summary>
        public List<IDocument> Documents => _sourceDocs;

        /// <summary>
        /// Create a single read stream that contains the entire source
        /// </summary>
        /// <param name="cancelToken">ICancelToken with which to signal asynchronous cancellation.</param>
        /// <returns>A Task containing a DataReadStream when the method has completed</returns>
        public async Task<IDisposableDataReadStream> CreateStreamAsync(ICancelToken cancelToken)
        {
            Validator.ThrowIfNull(cancelToken, "cancelToken");

            IDisposableDataReadStream dataReadStr = await Task.Run(() =>
            {
                IDisposableDataReadStream retVal = null;

                // With no documents neither branch runs and the task yields null rather than
                // throwing.
                if (_sourceDocs.Count == 1)
                {
                    // The stream factory is looked up by the System.IO.Stream type key; if it is
                    // absent or of another type, the result is null.
                    IStreamFactory strFactory = (FactorySingleton.GetFactory(typeof(System.IO.Stream))) as IStreamFactory;
                    if (strFactory != null && !cancelToken.IsCancellationRequested)
                    {
                        // Cancellation is checked again just before the input stream is opened, so
                        // a late cancel still yields null.
                        System.IO.Stream inputStr = (cancelToken.IsCancellationRequested ? null : strFactory.CreateInputStream(_sourceDocs[0].Source));
                        retVal = inputStr == null ? null : new DisposableDataReadStream(inputStr, null);
                    }
                }
                else if (_sourceDocs.Count > 1)
                {
                    // Derived classes must override this for multi-document sources; the base
                    // version throws NotSupportedException, and that surfaces through the awaited
                    // task.
                    retVal = CreateMultiDocumentStream(cancelToken);
                }

                return retVal;
            });
            return dataReadStr;
        }

        /// <summary>
        /// Adds a document to the end of the documents list, ignored if doc already on the list
        /// </summary>
        /// <param name="doc">Document to add</param>
        public void AddDocument(IDocument doc)
        {
            Validator.ThrowIfNull(doc, "doc");

            // Membership is checked with Contains, which uses the document's equality; with the
            // default reference equality, two Document objects for the same file are both kept.
            if (!_sourceDocs.Contains(doc))
            {
                _sourceDocs.Add(doc);
            }
        }

        /// <summary>
        /// Virtual method that must be overridden by derived classes that support
        /// multiple input documents.
        /// </summary>
        /// <param name="cancelToken">ICancelToken with which to signal asynchronous cancellation.</param>
        /// <returns>An IDisposableReadStream on success, null on failure</returns>
        protected virtual IDisposableDataReadStream CreateMultiDocumentStream(ICancelToken cancelToken)
        {
            throw new NotSupportedException();
        }
    }
}
