/*
 * Represents one destination as a list view item that carries its XML description, display details
 * and named attributes. CreateToolTip turns the details into the item's text, and Save and Load
 * persist the XML and attributes under a current-user registry subkey named after the item.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace EvraVel
{
    public class HPDestination : ListViewItem
    {
        protected const string kXmlSource = "";

        protected Dictionary<string, string> fAttributes;

       
        /// <summary>
        /// The name is both the display text and the Name that picks the registry subkey; terms
        /// start accepted.
        /// </summary>
        public HPDestination(string name, string xml) : base(name)
        {
            XML = xml;

            Name = name;

            AcceptedTerms = true;

            fAttributes = new Dictionary<string, string>();
        }

        public bool AcceptedTerms { get; set; }
        public string XML { get; set; }
        public string Address { get; set; }
        public string Location { get; set; }
        public string Comment { get; set; }

        public string Model { get; set; }

        public uint PluginIndex { get; set; }

        public bool ToggleSelection { get; set; }

        /// <summary>
        /// Joins the non-empty Model, Address, Location and Comment in that order, one per line,
        /// and uses the result as tooltip and as display text, replacing the name. Example: only
        /// Model "M" and Location "L" give "M" and "L" on two lines.
        /// </summary>
        public void CreateToolTip()
        {
            StringBuilder tt = new StringBuilder();

            if (!string.IsNullOrEmpty(Model))
            {
                AddToolTipText(tt, Model);
            }

            if (!string.IsNullOrEmpty(Address))
            {
                AddToolTipText(tt, Address);
            }

            if (!string.IsNullOrEmpty(Location))
            {
                AddToolTipText(tt, Location);
            }

            if (!string.IsNullOrEmpty(Comment))
            {
                AddToolTipText(tt, Comment);
            }

            this.ToolTipText = tt.ToString();

            this.Text = this.ToolTipText;
        }

        protected void AddToolTipText(StringBuilder tt, string text)
        {
            if (tt.Length > 0) { tt.AppendLine(); }
            tt.Append(text);
        }

        public void AddAttribute(string key, string value)
        {
            // A repeated key overwrites the earlier value instead of throwing.
            fAttributes[key] = value;
        }

        public Dictionary<string, string> GetAttributes()
        {
            // Returns the live dictionary, so callers' changes affect what Save writes.
            return fAttributes;
        }

        public bool Save()
        {
            bool saved = false;

            try
            {
                // Saving again overwrites values of the same names but leaves other stored values
                // in place.
                using (var regKey = GetRegKey(true))
                {
                    if (regKey != null)
                    {
                        regKey.SetValue(string.Empty, XML);

                        foreach (var kvp in fAttributes)
                        {
                            regKey.SetValue(kvp.Key, kvp.Value);
                        }

                        saved = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(HPDestination) + "::" + nameof(Save) + "()", ex.Message);
            }

            return saved;
        }

        public bool Load()
        {
            bool loaded = false;

            try
            {
                // Opened read-only; a missing subkey gives null, and Load returns false with
                // nothing changed.
                using (var regKey = GetRegKey(false))
                {
                    if (regKey != null)
                    {
                        XML = (string)regKey.GetValue(string.Empty, XML);

                        var attributes = regKey.GetValueNames();

                        foreach (var attr in attributes)
                        {
                            // A non-string value throws, is logged, and Load returns false with
                            // the attributes read so far already merged.
                            var value = (string)regKey.GetValue(attr);

                            fAttributes[attr] = value;
                        }
                        loaded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HPProgram.OnDemandLog(HPProgram.LogType.LOG_ERROR, nameof(HPDestination) + "::" + nameof(Load) + "()", ex.Message);
            }

            return loaded;
        }

        protected RegistryKey GetRegKey( bool create)
        {
            string registryKey = @"Software\HP\HP Print Settings\HP JetAdvantage On Demand\" + Name;

            if(!create)
            {
                return Registry.CurrentUser.OpenSubKey(registryKey);
            }

            return Registry.CurrentUser.CreateSubKey(registryKey);
        }
    }
}
