namespace IXVEVO.DeliveryAndStatus.Desktop.ViewModels.Utilities
{
    using System;
    using System.Globalization;

    using Interfaces;
    using IXVEVO.Models.Core;

    /// <summary>
    /// Describes a class for converting bytes to a readable metric.
    /// </summary>
    internal static class BtyesConverter
    {
        private const long ONE_KB = 1024L;
        private const long ONE_MB = ONE_KB * ONE_KB; // 1048576
        private const long ONE_GB = ONE_MB * ONE_KB; // 1073741824
        private const long ONE_TB = ONE_GB * ONE_KB; // 1099511627776

        /// <summary>
        /// Estimates the appropriate displayable estimate metric.
        /// </summary>
        /// <param name="byteValue">The byte count to be converted.</param>
        /// <param name="resources">The related resources collection.</param>
        /// <param name="decimalPlaces">The number of decimal places to return.</param>
        /// <returns>The <paramref name="byteValue"/> with appropriate metric such as b, KB, MB or GB.</returns>
        public static string BytesToMetric(ulong byteValue, IViewModelResources resources, int decimalPlaces = 0)
        {
            Validator.ThrowIfNull(resources, "resources");

            // ReSharper disable PossibleLossOfFraction
            double tbValue = Math.Round(byteValue / (double)ONE_TB, decimalPlaces);
            // Math.Round uses banker's rounding by default: 2.5 GB with 0 decimal places becomes
            // 2, while 3.5 becomes 4.
            double gbValue = Math.Round(byteValue / (double)ONE_GB, decimalPlaces);
            double mbValue = Math.Round(byteValue / (double)ONE_MB, decimalPlaces);
            double kbValue = Math.Round(byteValue / (double)ONE_KB, decimalPlaces);
            // ReSharper restore PossibleLossOfFraction

            // The unit is chosen from the exact count, before rounding, so 1024 bytes read as 1 KB.
            // UI Composition mere concatenation leveraging precreated resources for c10n and localization
            // Assume culture locale and bitness is the same for both events values and localized resources
            string metricStr = byteValue >= ONE_TB
                                     ? string.Format(CultureInfo.CurrentUICulture, resources.GetString("UnitTarabyteTemplate") ?? "??", tbValue)
                                     : (byteValue >= ONE_GB)
                                         ? string.Format(System.Globalization.CultureInfo.CurrentUICulture, resources.GetString("UnitGigabyteTemplate") ?? "??", gbValue)
                                         : (byteValue >= ONE_MB)
                                             ? string.Format(CultureInfo.CurrentUICulture, resources.GetString("UnitMegabyteTemplate") ?? "??", mbValue)
                                             : (byteValue >= ONE_KB)
                                                 ? string.Format(CultureInfo.CurrentUICulture, resources.GetString("UnitKilobyteTemplate") ?? "??", kbValue)
                                                 : string.Format(CultureInfo.CurrentUICulture, resources.GetString("UnitByteTemplate") ?? "??", Math.Round((double)byteValue, decimalPlaces));
            return metricStr;
        }
    }
}
