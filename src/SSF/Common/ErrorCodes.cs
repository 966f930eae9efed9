/*
 * Holds the error codes shared across the framework as static readonly strings, so every caller
 * reports the same text.
 */
namespace IXVEVO.SSF.Common
{
    public class ErrorCodes
    {
        public static readonly string DeviceDetectionError = "device_detection_error";
        public static readonly string AclmXmlExmpty = "aclm_xml_empty";
        public static readonly string AclmParseError = "aclm_xml_parse_error";
        public static readonly string AclmUnknownError = "aclm_unknown_error";
        public static readonly string IdfClientError = "idfclient_error";
        public static readonly string PitError = "pit_error";

        /// <summary>
        /// Unlike the other codes, this one ends in an underscore, so it serves as a prefix for a
        /// more specific code appended after it.
        /// </summary>
        public static readonly string DeviceDetectionErrorCode = "device_detection_error_";

        public static readonly string MalformedOrigin = "malformed_origin";
        public static readonly string OriginNotHp = "origin_not_hp";
        public static readonly string InvalidJsonpCallback = "invalid_jsonp_callback";
        public static readonly string ActionNotFound = "action_not_found";
        public static readonly string ActionFailed = "action_failed";
        public static readonly string ControllerNotFound = "controller_not_found";
        public static readonly string ControllerNotProvided = "controller_not_provided";
        public static readonly string UnknownErrorOccurred = "unknown_error_occurred";
    }
}
