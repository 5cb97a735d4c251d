namespace IXVEVO.Models.Events
{
    using Core;
    using IXVEVO.Models.Core.Interfaces;

    /// <summary>
    /// End point monitor event
    /// </summary>
    /// <seealso cref="XMLStatusEvent" />
    public class EndPointMonitorEvent : XMLStatusEvent
    {
        /// <summary>
        /// The status message
        /// </summary>
        private string _statusMessage;

        /// <summary>
        /// The parsed XML
        /// </summary>
        private bool _parsedXml;

        /// <summary>
        /// The custom XML
        /// </summary>
        private CustomDataXml _customXml;

        /// <summary>
        /// The status message key
        /// </summary>
        private string _statusMessageKey;

        /// <summary>
        /// The device name key
        /// </summary>
        private string _deviceNameKey;

        /// <summary>
        /// The device name
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Initializes a new instance of the <see cref="EndPointMonitorEvent"/> class.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="source">The source.</param>
        /// <param name="xml">The XML.</param>
        public EndPointMonitorEvent(PhysicalEndPointState state, object source, string xml, string statusMessageKey = null, string deviceNameKey = null)
            : base(source, xml)
        {
            // The keys only name tags to look up; nothing is parsed until one of the values is
            // first read.
            State = state;
            // A null key means that value is never looked up, so StatusMessage stays null.
            _statusMessageKey = statusMessageKey;
            // A null key here likewise leaves DeviceName null.
            _deviceNameKey = deviceNameKey;
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public PhysicalEndPointState State { get; private set; }

        /// <summary>
        /// Gets the status message.
        /// </summary>
        /// <value>
        /// The status message.
        /// </value>
        public string StatusMessage
        {
            // The first read parses the whole XML once; later reads return the cached value.
            get
            {
                // The null-key rules from the constructor apply here.
                ParseXMLStatus();
                // Null when the key is null or when the tag is not found by GetTagValue.
                return _statusMessage;
            }
        }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName
        {
            // Shares one parse with StatusMessage and GetXMLValue, so no call order is required.
            get
            {
                // Parsing is done at most once per event because of the _parsedXml flag.
                ParseXMLStatus();
                // Null when no device name key was given.
                return _deviceName;
            }
        }

        /// <summary>
        /// Gets the XML value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool GetXMLValue(string key, out string value)
        {
            // Attempt to ensure the status is parsed into XML
            ParseXMLStatus();
            // Return the value from the CustomXML
            return _customXml.GetTagValue(key, out value);
        }

        /// <summary>
        /// Parses the XML status.
        /// </summary>
        protected virtual void ParseXMLStatus()
        {
            // If the XML has not been parsed
            if (!_parsedXml)
            {
                // Flag the XML as parsed
                _parsedXml = true;

                // Initialize the XML
                _customXml = new CustomDataXml();
                // The flag is set before parsing, so if SetXmlString throws, the next read does
                // not retry and _customXml holds no parsed data.
                _customXml.SetXmlString(XML);

                // The status message is looked up only when a key was given.
                if (_statusMessageKey != null)
                {
                    // Get the status message
                    _customXml.GetTagValue(_statusMessageKey, out _statusMessage);
                }

                // The device name is looked up only when a key was given.
                if (_deviceNameKey != null)
                {
                    // Get the DeviceName
                    _customXml.GetTagValue(_deviceNameKey, out _deviceName);
                }
            }
        }
    }
}
