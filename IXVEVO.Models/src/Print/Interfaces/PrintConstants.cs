/*
 * Shared string constants for print settings, including registry subkey paths used for printer
 * driver data.
 */
namespace IXVEVO.Models.Print.Interfaces
{
    public class PrintConstants
    {
        public const string BACKSLASH = "\\";
        public const string COUNT = "Count";
        public const string STATIC_DESTINATIONS = "StaticDestinations";

        /// <summary>
        /// The {0} placeholder must be filled with string.Format using the printer's key name under
        /// Printers.
        /// </summary>
        public const string PRINTER_DRIVER_DATA_SUBKEY = @"SYSTEM\CurrentControlSet\Control\Print\Printers\{0}\PrinterDriverData";
        public const string STATIC_PRINTER_DRIVER_DATA_SUBKEY = PRINTER_DRIVER_DATA_SUBKEY + @"\StaticDestinations";
    }
}
