/*
 * Turns catalog entries, given as dictionaries of JSON values, into destination XML documents and
 * parses such XML back into HPDestination objects. BuildXMLFromJSONEntry filters entries by their
 * single app type and passes accepted ones to ParseJSONElement, which writes a Destination element
 * with name, comment, UUID, image, fixed delivery sections and an HPOnDemand element holding
 * collected attributes. CreateDestinationsFromXML walks XML with a forward-only reader, builds one
 * HPDestination per Destination or Printer element and reports each through the IParsedDestination
 * callback. Failures are logged and give null or the count reached so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace EvraVel
{
    public class HPDestinationXMLBuilder
    {
        /// <summary>
        /// Matched case-sensitively by the switch in ParseJSONElement.
        /// </summary>
        public const string kJSONAppTypes = "appTypes";
        public const string kJSONPrintAppType = "print";
        public const string kJSONDataCollection = "data";
        public const string kJSONFullyQualifiedName = "fqName";
        public const string kJSONTitle = "title";
        public const string kJSONSubTile = "subTitle";
        public const string kJSONIconSmallUrl = "iconSmallUrl";
        public const string kJSONIconMediumUrl = "iconMediumUrl";
        public const string kJSONIconLargeUrl = "iconLargeUrl";
        public const string kJSONApiUrl = "apiUrl";
        public const string kJSONConfigUrl = "configurationUrl";
        public const string kJSONEulaAccepted = "eulaAccepted";
        public const string kJSONEulaContentsLocation = "eulaContentsLocation";
        public const string kJSONEulaPageLocation = "eulaPageLocation";

        protected const string HPATLASCONNECTOR = "HPOnDemandUI.dll";
        protected const string HPDELIVERYEXPORT = "DeliverPrintJob";

        protected string fDeliveryDll;
        protected string fDeliveryExportName;
        protected string fTermsUrl;
        protected string fDestinationJCT;
        /// <summary>
        /// When true, entries of any single app type are accepted, not only print.
        /// </summary>
        protected bool fAllowAllOfferings;

        public HPDestinationXMLBuilder(string deliveryDll = HPATLASCONNECTOR, string dllExportName = HPDELIVERYEXPORT)
        {
            fDeliveryDll = deliveryDll;
            fDeliveryExportName = dllExportName;
            fTermsUrl = "https://terms.example/login#/terms-of-use";
            fDestinationJCT = @"%PROGRAMFILES%\HP\HP ePrint\HPOnDemandJCT.xml";
            fAllowAllOfferings = false;
        }
        /// <summary>
        /// Accepts an entry only when appTypes exists and holds exactly one value; zero or several
        /// types, or a non-print type while fAllowAllOfferings is false, give null. The comparison
        /// ignores case and the lower-cased type is passed on. A value of an unexpected runtime
        /// type throws, is logged and also gives null.
        /// </summary>
        public string BuildXMLFromJSONEntry(Dictionary<string, object> jsonElement)
        {
            string xmlName = null;

            try
            {
                object appTypesObj = null;

                if (jsonElement.TryGetValue(kJSONAppTypes, out appTypesObj) && appTypesObj != null)
                {
                    System.Collections.ArrayList appTypes = (System.Collections.ArrayList)appTypesObj;

                    if (appTypes.Count == 1)
                    {
                        string appType = (string)appTypes[0];

                        if (fAllowAllOfferings || String.Compare(appType, kJSONPrintAppType, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            xmlName = ParseJSONElement(jsonElement, appType.ToLower());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(BuildXMLFromJSONEntry) + "()", ex.Message);
            }

            return xmlName;
        }

        /// <summary>
        /// Name, Comment and UUID are written as the entry's keys are enumerated, so they follow
        /// the dictionary's order, while Image, the fixed sections and HPOnDemand always come last.
        /// Output is returned only when the entry had both apiUrl and title; otherwise null is
        /// returned and the partial document is dropped.
        /// </summary>
        protected string ParseJSONElement( Dictionary<string, object> jsonElement, string appType)
        {
            string entryValue = null;

            try
            {
                var sw = new StringWriter();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.OmitXmlDeclaration = false;

                var writer = XmlWriter.Create(sw, settings);

                string destinationName = null;
                bool validEntry = false;
                string image = null;
                // The fully qualified name is appended later, e.g. app type "print" and fqName
                // "abc" give HPOD-print-2.0-abc.
                string uuid = "HPOD-" + appType + "-2.0";
                bool eulaAccepted = true;
                string eulaContentsLocation = null;

                // Collects what becomes the HPOnDemand attributes; Add throws on a repeated key,
                // but each key here comes from a different source.
                Dictionary<string, string> attr = new Dictionary<string, string>();

                writer.WriteStartDocument();

                writer.WriteStartElement("Destination");
                writer.WriteStartAttribute("version");
                writer.WriteValue("2.0");
                writer.WriteEndAttribute();

                foreach (var kvp in jsonElement)
                {
                    switch (kvp.Key)
                    {
                        case kJSONFullyQualifiedName:

                            attr.Add(kvp.Key, (string)kvp.Value);

                            writer.WriteStartElement("UUID");
                            uuid += ("-" + (string)kvp.Value);
                            writer.WriteValue(uuid);
                            writer.WriteEndElement();

                            break;

                        // The small icon always wins; medium or large is taken only while no image
                        // is set, so between those two the first key met is kept. Example: keys
                        // large then medium keep the large URL unless a small one is present.
                        case kJSONIconSmallUrl:

                            image = (string)kvp.Value;

                            break;

                        case kJSONIconMediumUrl:

                            if (image != null) { break; }

                            image = (string)kvp.Value;

                            break;

                        case kJSONIconLargeUrl:

                            if (image != null) { break; }

                            image = (string)kvp.Value;

                            break;

                        case kJSONConfigUrl:

                            attr.Add(kJSONConfigUrl, (string)kvp.Value);

                            break;

                        case kJSONApiUrl:

                            // apiUrl is the only key that marks the entry valid.
                            attr.Add(kJSONApiUrl, (string)kvp.Value);

                            validEntry = true;

                            break;

                        case kJSONTitle:

                            writer.WriteStartElement("Name");
                            destinationName = (string)kvp.Value;
                            writer.WriteValue(destinationName);
                            writer.WriteEndElement();

                            break;

                        case kJSONSubTile:
                            writer.WriteStartElement("Comment");
                            writer.WriteValue((string)kvp.Value);
                            writer.WriteEndElement();

                            break;

                        case kJSONEulaAccepted:

                            // The cast needs a boolean; any other value type throws and the whole
                            // entry is dropped.
                            if ((bool)kvp.Value)
                            {
                                break;
                            }

                            eulaAccepted = false;
                            break;

                        case kJSONEulaContentsLocation:

                            eulaContentsLocation = (string)kvp.Value;

                            break;

                        case kJSONEulaPageLocation:

                            attr.Add(kvp.Key, (string)kvp.Value);

                            break;
                    }
                }

                if (validEntry && destinationName != null)
                {
                    // Carried only for unaccepted entries; CreateDestinationsFromXML uses this
                    // attribute's presence to set AcceptedTerms to false.
                    if (!eulaAccepted && !string.IsNullOrEmpty(eulaContentsLocation))
                    {
                        attr.Add("eulaLocation", eulaContentsLocation);
                    }

                    if (image != null)
                    {
                        writer.WriteStartElement("Image");
                        writer.WriteValue(image);
                        writer.WriteEndElement();
                    }

                    // WriteRaw inserts these fragments unescaped; the JCT path keeps its
                    // environment variable unexpanded.
                    writer.WriteRaw(@"<JCT type=""file"">" + fDestinationJCT + @"</JCT>");
                    writer.WriteRaw(@"<Address type=""jobdelivery"">" + Resources._string.IDS_AUTHENTICATION_TITLE + @"</Address>");

                    writer.WriteRaw("<PDLs  default=\"hpps:application-pdf\" >\r\n\t<PDL  name =\"hpps:application-pdf\"  version=\"1.4\"  priority=\"0\" /></PDLs>\r\n");
                    writer.WriteRaw("<JobDelivery>\r\n\t<JobDeliveryAgent type=\"JetAdvantage\">JetAdvantage</JobDeliveryAgent>\r\n</JobDelivery>\r\n");

                    // Ends with the lower-cased app type, e.g. /v2/documents/print.
                    attr.Add("deliveryPath", "/v2/documents/" + appType);

                    writer.WriteStartElement("HPOnDemand");

                    foreach (var kvp in attr)
                    {
                        writer.WriteStartAttribute(kvp.Key);
                        writer.WriteValue(kvp.Value);
                        writer.WriteEndAttribute();
                    }

                    writer.WriteEndElement();

                    // Closes Destination with an explicit end tag.
                    writer.WriteFullEndElement();

                    writer.WriteEndDocument();
                    writer.Close();

                    // Read after Close so the writer's buffered output has reached the
                    // StringWriter.
                    entryValue = sw.ToString();
                }

            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(ParseJSONElement) + "()", ex.Message);
            }

            return entryValue;
        }

        /// <summary>
        /// Returns how many destinations were reported to parseDest; with a null parseDest the
        /// result is 0. Each HPDestination receives the whole input XML, not just its own element,
        /// plus the given plugin index.
        /// </summary>
        public static int CreateDestinationsFromXML( string xml, uint pluginIndex, IParsedDestination parseDest, IParsedDestinationImage parseImage = null)
        {
            int validDestinations = 0;

            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // True between the start and end tags of a Destination or Printer element;
                    // text and attributes outside one are ignored.
                    bool validDestination = false;

                    HPDestination newDestination = null;

                    // Name of the latest start element, used to route the following text node.
                    string element = null;

                    string image = null;

                    while(reader.Read())
                    {
                        System.Threading.Thread.Sleep(13);

                        switch( reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                if (reader.Name == "Destination" || reader.Name == "Printer")
                                {
                                    validDestination = true;
                                }
                                else if (validDestination && reader.Name == "Image")
                                {
                                    // The dllResId attribute, possibly null, is held for the Image
                                    // text that follows and passed to the image callback as-is.
                                    image = reader.GetAttribute("dllResId");
                                }
                                else if(validDestination && reader.Name == "HPOnDemand")
                                {
                                    // Attributes are kept only if a Name text has already created
                                    // the destination, so Name must come before HPOnDemand;
                                    // ParseJSONElement always writes HPOnDemand last.
                                    for(int i = 0; i < reader.AttributeCount; i++)
                                    {
                                        reader.MoveToAttribute(i);

                                        if( newDestination != null)
                                        {
                                            newDestination.AddAttribute(reader.Name, reader.Value);

                                            if ("eulaLocation" == reader.Name)
                                            {
                                                newDestination.AcceptedTerms = false;
                                            }
                                        }
                                    }

                                    // Moves back from the attributes so reader.Name names the
                                    // element again when recorded below.
                                    reader.MoveToElement();
                                }

                                element = reader.Name;

                                break;

                            case XmlNodeType.Text:

                                if (validDestination)
                                {
                                    switch (element)
                                    {
                                        case "Name":

                                            // A Name text starts a new destination; Address,
                                            // Location, Comment or Model text before it is
                                            // dropped, and a second Name inside one element
                                            // replaces the first.
                                            newDestination = new HPDestination(reader.Value, xml);
                                            if( newDestination != null)
                                            {
                                                newDestination.PluginIndex = pluginIndex;
                                            }

                                            break;

                                        case "Address":

                                            if (newDestination != null)
                                            {
                                                newDestination.Address = reader.Value;
                                            }

                                            break;

                                        case "Location":

                                            if (newDestination != null)
                                            {
                                                newDestination.Location = reader.Value;
                                            }

                                            break;

                                        case "Comment":

                                            if (newDestination != null)
                                            {
                                                newDestination.Comment = reader.Value;
                                            }

                                            break;

                                        case "Model":

                                            if (newDestination != null)
                                            {
                                                newDestination.Model = reader.Value;
                                            }

                                            break;

                                        case "Image":

                                            if (parseImage != null)
                                            {
                                                // The destination passed may still be null if Image
                                                // came before Name.
                                                parseImage.AddImageToImageList(Environment.ExpandEnvironmentVariables(reader.Value), newDestination, image);
                                            }

                                            break;
                                    }
                                }

                                break;

                            case XmlNodeType.EndElement:

                                if (validDestination)
                                {
                                    if (reader.Name == "Destination" || reader.Name == "Printer")
                                    {
                                        // Reporting at the end tag means the callback sees every
                                        // field set inside the element.
                                        validDestination = false;

                                        if(newDestination != null && parseDest != null)
                                        {
                                            parseDest.ParsedDestination(newDestination);

                                            validDestinations++;
                                        }
                                    }
                                }

                                break;

                            case XmlNodeType.Attribute:

                                break;

                            case XmlNodeType.ProcessingInstruction:

                                break;

                            case XmlNodeType.EndEntity:

                                break;

                            case XmlNodeType.XmlDeclaration:

                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_INFO, "HPChooseDestination::AddXMLDestination()", "Exception caught: " + ex.Message);
            }

            return validDestinations;
        }
    }
}
