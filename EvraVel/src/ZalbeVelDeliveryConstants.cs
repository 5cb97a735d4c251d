using System;

namespace EvraVel
{
    /// <summary>
    /// Various constants provided for easier reference and maintenance for the ZalbeVelOnDemandDeliveryMethod.
    /// The constants in this class are largely tied to the HPDeliveryManager.
    /// </summary>
    public class ZalbeVelDeliveryConstants
    {
        /// <summary>
        /// Tag names and values read from the status XML in SetEndPointStatusResponseXml. The
        /// comparisons there are exact and case-sensitive.
        /// </summary>
        public const String VALIDATE_CREDENTIALS = "ValidateCredentials";
        public const String YES = "Yes";
        public const String NO = "No";
        public const String USER_EMAIL = "Email";
        public const String PASSWORD = "Password";
        public const String REMEMBER_ME = "RememberMe";

    }    
}
