/*
 * Names the string keys, delivery type values and default links shared by delivery code. Keys and
 * values are compared as exact strings, so stored settings must use these values as they stand.
 */
using System.Timers;
using IXVEVO.Models.Core;

namespace IXVEVO.Models.DeliveryAndStatus.Delivery
{
    public class JobDeliveryConstants
    {
        /// <summary>
        /// Key under which a job's delivery attributes are kept.
        /// </summary>
        public const string JOB_DELIVERY_ATTRIBUTES = "JobDeliveryAttributes";

        public const string DELIVERY_CONFIG_FILE = "DeliveryConfigFile_t";

        /// <summary>
        /// NetworkDeliveryService.CanDeliverJob reads the destination address from the delivery
        /// attribute properties under this key.
        /// </summary>
        public const string ADDRESS = "Address_t";
        public const string OUTPUT_FILE = "OuputFile_t";
        public const string DELIVERY_TYPE = "DeliveryType_t";
        public const string DELIVERY_MODULE = "JobDeliveryModule_t";
        public const string DISPLAY_ADDRESS = "DisplayAddress_t";

        /// <summary>
        /// Delivery type names; each identifies one kind of destination that delivery code can tell
        /// apart by exact match.
        /// </summary>
        public const string TYPE_EPRINT_CLOUD_PIN = "EPrintCloudPin";
        public const string TYPE_EPRINT_CLOUD_OATH2 = "EPrintCloudOath2";
        public const string TYPE_ENTERPRISE_PPL_SERVICE = "EnterprisePPLService";
        public const string TYPE_PPL_SERVICE = "PPLService";
        public const string TYPE_TCPIP_PRINTER = "TCPIPPrinter";
        public const string TYPE_IPP_PRINTER = "IPPPrinter";
        public const string TYPE_JET_ADVANTAGE = "JetAdvantage";
        public const string TYPE_WIRELESS_DIRECT = "WirelessDirect";
        public const string TYPE_WIFI_DIRECT = "WiFiDirect";
        public const string TYPE_SDK_DELIVERY = "SDKDelivery";

        /// <summary>
        /// Default links for delivery and support pages.
        /// </summary>
        public const string DEFAULT_DELIVERY_URL = "http://www.vendor.example";
        public const string DEFAULT_DELIVERY_SUPPORT_URL = "http://www.vendor.example/support/";

        /// <summary>
        /// Keys for a device identifier and for IPP credential and certificate-warning settings.
        /// </summary>
        public const string DEVICE_UUID = "DeviceUUID";
        public const string IPP_CREDENTIAL = "IPPCredential";
        public const string IPP_CERTIFICATE_WARNING_SHOWN = "IPPCertificateWarningShown";
    }
}
