using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Provides additional XML fields as defined by the caller
    /// </summary>
    public class CustomDataXml
    {
        // ===========================================================
        // Tags Values
        // ===========================================================
        private const string XML_FRONT_START_TAG = "<";
        private const string XML_FRONT_ENDTAG = "</";
        private const string XML_BACK_END_TAG = ">";
        private const string CUSTOM_DATA = "CustomData";

        // ===========================================================
        // Private Attributes
        // =========================================================== 
        private Dictionary<string, string> _customData = new Dictionary<string, string>();

        // ===========================================================
        // public methods
        // ===========================================================
        /// <summary>
        /// Init the object with xml string
        /// </summary>
        /// <param name="xml">the customXml provided by the client</param>
        public void SetXmlString(string xml)
        {
            // Null counts as empty and leaves the stored data unchanged. Parsing adds to or
            // overwrites existing entries and never clears them.
            ParseXml(xml ?? string.Empty);
        }

        /// <summary>
        /// Generate the custom xml that shall be returned to the client
        /// </summary>
        /// <returns>a string with the xml</returns>
        public string GetXmlString()
        {
            return Serialize();
        }

        /// <summary>
        /// Add a tag and key value to the data
        /// </summary>
        /// <param name="tag">the tag</param>
        /// <param name="value">the key</param>
        /// <returns></returns>
        public bool AddTagValue(string tag, string value)
        {
            // A whitespace-only tag is also rejected. A null value throws, but an empty value is
            // allowed.
            Validator.ThrowIfNullOrEmpty(tag, "tag");
            Validator.ThrowIfNull(value, "value");
            // The indexer overwrites an existing tag. Tags are compared case-sensitively.
            _customData[tag] = value;
            return true;
        }

        /// <summary>
        /// Retrieves the tag value
        /// </summary>
        /// <param name="tag">the tag</param>
        /// <param name="value">the key</param>
        /// <returns>true if the tag exists, otherwise false</returns>
        public bool GetTagValue(string tag, out string value)
        {
            Validator.ThrowIfNullOrEmpty(tag, "tag");
            // When the tag is missing, value comes back as null.
            bool found = _customData.TryGetValue(tag, out value);

            return found;
        }

        /// <summary>
        /// Removes a tag
        /// </summary>
        /// <param name="tag">the tag</param>
        /// <returns></returns>
        public bool RemoveTag(string tag)
        {
            Validator.ThrowIfNullOrEmpty(tag, "tag");
            var removeTag = _customData.Keys.Contains(tag);
            // Returns true both when the tag was removed and when it was not present.
            return !removeTag || _customData.Remove(tag);
        }

        // ===========================================================
        // private methods
        // ===========================================================

        /// <summary>
        /// Will parse the input xmlString to generate the Dictionary. Will fail silently
        /// for an non-xml input.
        /// </summary>
        /// <param name="xml">the custom xml</param>
        private void ParseXml(string xml)
        {
            // An empty input adds nothing.
            if (!string.IsNullOrEmpty(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    string currentKey = null;
                    // On malformed XML, parsing stops at the error, and entries read before it
                    // stay in the dictionary.
                    try
                    {
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    {
                                        // Each element start replaces the pending key. For
                                        // <a><b>x</b></a>, only b=x is stored, because b replaces
                                        // a before any text is read.
                                        currentKey = reader.Name;
                                    }
                                    break;

                                case XmlNodeType.Text:
                                    {
                                        if (currentKey != null && reader.HasValue)
                                        {
                                            // If an element name repeats, the later text
                                            // overwrites the earlier one.
                                            _customData[currentKey] = reader.Value;
                                            // Clearing the key records only the first text node
                                            // after an element. An element with no text, such as
                                            // <a/>, stores nothing.
                                            currentKey = null;
                                        }
                                    }
                                    break;

                                case XmlNodeType.Attribute:
                                    break;

                                case XmlNodeType.ProcessingInstruction:
                                    break;

                                case XmlNodeType.EndElement:
                                    break;

                                case XmlNodeType.EndEntity:
                                    break;

                                case XmlNodeType.XmlDeclaration:
                                    break;
                            }
                        }
                    }
                    catch (XmlException)
                    {
                        // silently Fail
                    }
                }
            }
        }

        /// <summary>
        /// Generates the XML from the stored dictionary
        /// </summary>
        /// <returns></returns>
        private string Serialize()
        {
            // Example: {Job: "5"} serializes to <CustomData><Job>5</Job></CustomData>. Entries
            // follow the dictionary's enumeration order.
            string serialized = XML_FRONT_START_TAG + CUSTOM_DATA + XML_BACK_END_TAG;
            foreach (string key in _customData.Keys)
            {
                serialized = serialized + XML_FRONT_START_TAG + key + XML_BACK_END_TAG;
                // Values are escaped, so & and < in them survive the parse.
                serialized = serialized + System.Security.SecurityElement.Escape(string.Format(CultureInfo.CurrentCulture, "{0}", _customData[key]));
                serialized = serialized + XML_FRONT_ENDTAG + key + XML_BACK_END_TAG;
            }

            serialized = serialized + XML_FRONT_ENDTAG + CUSTOM_DATA + XML_BACK_END_TAG;
            return serialized;
        }
    }
}
