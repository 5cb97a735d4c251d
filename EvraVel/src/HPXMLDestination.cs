/*
 * Holds public constant strings for XML element names, attribute names and one version value; it
 * has no state or methods, so callers reference these members instead of repeating the literals.
 */
using System;

namespace EvraVel {
   public class HPXMLDestination {
      /// <summary>
      /// Element names start with a capital letter, unlike the attribute names below.
      /// </summary>
      public const String kDestinationElement = "Destination";
      public const String kPrinterElement = "Printer";
      public const String kNameElement = "Name";
      public const String kAddressElement = "Address";
      public const String kLocationElement = "Location";
      public const String kCommentElement = "Comment";
      public const String kModelElement = "Model";
      public const String kImageElement = "Image";
      public const String kHPOnDemandElement = "HPOnDemand";
      public const String kUUIDElement = "UUID";

      public const String kVersionAttribute = "version";
      /// <summary>
      /// Unlike its neighbours, this is a value, not a name.
      /// </summary>
      public const String kVersionNumber = "2.0";
      public const String kDllResIdAttribute = "dllResId";
      public const String kEulaLocation = "eulaLocation";
      public const String kDeliveryPathAttribute = "deliveryPath";
      public const String kDeliveryAPIUrl = "apiUrl";
      public const String kConfigurationUrl = "configurationUrl";
   }
}
