namespace IXVEVO.SUDFClient.Common
{
    /// <summary>
    /// Define the constants that used in the solution.
    /// </summary>
    class LocalConstants
    {
        /// <summary>
        /// IXVEVO company name.
        /// </summary>
        internal const string HP_COMPANY_NAME = "Velvito-Calmelix";
        /// <summary>
        /// the server api host.
        /// </summary>
        internal const string SERVER_Host = @"sudf-api.cloud.vendor.example/v3";
        /// <summary>
        /// the message content host.
        /// </summary>
        internal const string MESSAGE_OBJECT_URL = "content.files.cloudhost.example";
        /// <summary>
        /// Meesages url location.
        /// </summary>
        internal const string MESSAGE_DETECTION_LOACTION = @"messages/{0}/Detections.cab";
        /// <summary>
        /// Meesages cab url location.
        /// </summary>
        internal const string MESSAGE_CAB_LOACTION = @"messages/{0}/Message.cab";
        /// <summary>
        /// the update meta file name.
        /// </summary>
        internal const string SUDF_UPDATE_FILE_NAME = "UpdatesMeta.json";
        /// <summary>
        /// the message meta file name.
        /// </summary>
        internal const string SUDF_MESSAGE_FILE_NAME = "MessagesMeta.json";
        /// <summary>
        /// to record downloaded library file name and the library file hash value.
        /// </summary>
        internal const string SUDF_DOWNLOADED_Resource_FILE_NAME = "DownloadedResource.json";

        /// <summary>
        /// the sudf package file json element value "Type"
        /// </summary>
        internal const string UPDATE_TYPE_DRIVER = "Driver";
        /// <summary>
        /// the sudf package file json element value "Type"
        /// </summary>
        internal const string UPDATE_TYPE_BIOS = "Bios";
        /// <summary>
        /// the sudf package file json element value "Type"
        /// </summary>
        internal const string UPDATE_TYPE_APPLICATION = "Application";

        /// <summary>
        /// start message to download update files
        /// </summary>
        internal const string START_DOWNLOAD_SUDF_UPDATE_FILES = "Start download SUDF update files.";
        /// <summary>
        /// start message to download update files
        /// </summary>
        internal const string END_DOWNLOAD_SUDF_UPDATE_FILES = "End download SUDF update files.";
        /// <summary>
        /// start message to download message files
        /// </summary>
        internal const string START_DOWNLOAD_SUDF_MESSAGE_FILES = "Start download SUDF message files.";
        /// <summary>
        /// end message to download message files
        /// </summary>
        internal const string END_DOWNLOAD_SUDF_MESSAGE_FILES = "End download SUDF message files.";
        /// <summary>
        /// start of detect SUDF updates
        /// </summary>
        internal const string START_DETECT_SUDF_UPDATES = "Start detect SUDF updates.";
        /// <summary>
        /// end of detect SUDF updates
        /// </summary>
        internal const string END_DETECT_SUDF_UPDATES = "End detect SUDF updates.";
        /// <summary>
        /// start of detect SUDF messages
        /// </summary>
        internal const string START_DETECT_SUDF_MESSAGES = "Start detect SUDF messages.";
        /// <summary>
        /// end of detect SUDF messages
        /// </summary>
        internal const string END_DETECT_SUDF_MESSAGES = "End detect SUDF messages.";
        /// <summary>
        /// start of save update files
        /// </summary>
        internal const string START_SAVE_SUDF_FILES = "Start Save SUDF files.";
        /// <summary>
        /// start message to download library files
        /// </summary>
        internal const string START_DOWNLOAD_SUDF_RESOURCE_FILES = "Start download SUDF resources files.";
        /// <summary>
        /// end the message to download library files
        /// </summary>
        internal const string END_DOWNLOAD_SUDF_RESOURCE_FILES = "End download SUDF resources files.";
        /// <summary>
        /// start message to download message files
        /// </summary>
        internal const string START_DOWNLOAD_SUDF_MESSAGE_CAB_FILES = "Start download SUDF message cab files.";
        /// <summary>
        /// end message to download message files
        /// </summary>
        internal const string END_DOWNLOAD_SUDF_RESOURCE_MESSAGE_CAB_FILES = "End download SUDF message cab files.";




        /// <summary>
        /// [1] - [Active Check launch]
        /// </summary>
        internal const string HPSA_SCRIPT_PHASE_ONE = @"[1] - [Active Check launch]";
        /// <summary>
        /// [2] - [Check for updates]
        /// </summary>
        internal const string HPSA_SCRIPT_PHASE_TWO = @"[2] - [Check for updates]";
        /// <summary>
        /// [3] - [Collecting standard inventory]
        /// </summary>
        internal const string HPSA_SCRIPT_PHASE_THREE = @"[3] - [Collecting standard inventory]";
        /// <summary>
        /// [4] - [Detecting SysID objects]
        /// </summary>
        internal const string HPSA_SCRIPT_PHASE_FOUR = @"[4] - [Detecting SysID objects]";
        /// <summary>
        /// [5] - [End of the process]
        /// </summary>
        internal const string HPSA_SCRIPT_PHASE_FIVE = @"[5] - [End of the process]";

        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\HPSATest
        /// </summary>
        internal const string TEST_SERVER_REGISTRY_PATH = @"Velvito-Calmelix\HPSATest";
        /// <summary>
        /// GET EQ Machines Info from registry. "HARDWARE\DESCRIPTION\System"
        /// </summary>
        internal const string System_REGISTRY_PATH = @"HARDWARE\DESCRIPTION\System";
        /// <summary>
        /// GET EQ Machines Info from registry. "HARDWARE\DESCRIPTION\System\BIOS"
        /// </summary>
        internal const string BIOS_REGISTRY_PATH = @"HARDWARE\DESCRIPTION\System\BIOS";
        /// <summary>
        /// GET Windows Os Product Name. "Microsoft\Windows NT\CurrentVersion"
        /// </summary>
        internal const string WINDOWS_OS_PRODUCT_NAME_PATH = @"Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPSF\Targeting
        /// will be create/
        /// "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Targeting"
        /// </summary>
        internal const string TARGETING_HIVE = @"Velvito-Calmelix\HPActiveSupport\HPSF\Targeting";
        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPSF\Progress
        /// "Velvito-Calmelix\\HPActiveSupport\\HPSF\\Progress"
        /// </summary>
        internal const string PROGRESS_HIVE = @"Velvito-Calmelix\HPActiveSupport\HPSF\Progress";
        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPHC
        /// will be created by hpsf for own sudf.
        /// "Velvito-Calmelix\\HPActiveSupport\\HPHC"
        /// </summary>
        internal const string HPHC_HIVE = @"Velvito-Calmelix\HPActiveSupport\HPHC";
        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\HPActiveSupport
        /// will write LastRun key.
        /// "Velvito-Calmelix\\HPActiveSupport"
        /// </summary>
        internal const string HPActiveSupport_HIVE = @"Velvito-Calmelix\HPActiveSupport";
        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix\TCS
        /// </summary>
        internal const string TCS_HIVE = @"Velvito-Calmelix\TCS";
        /// <summary>
        /// HKLM\SOFTWARE\Velvito-Calmelix
        /// will write SSF version key. which is required.
        /// "Velvito-Calmelix\\HPSSF"
        /// </summary>
        internal const string HPSSF_HIVE = @"Velvito-Calmelix\HPSSF";

        
        /// <summary>
        /// detections.exe will kill the process after timeout
        /// </summary>
        internal const int DETECTION_EXE_TIMEOUT = 3 * 60 * 1000;


        /// <summary>
        /// The success exit code for detections.exe.
        /// </summary>
        internal const string SUCCESS_EXITCODE = "1";//Done, the detection exe is running succcessfully.
        /// <summary>
        /// The failed exit code for detections.exe return code.
        /// </summary>
        internal const string FAILED_EXITCODE = "0";//Done with errors, something is going wrong, detections.exe may be crashed or etc.
        /// <summary>
        /// When PNP components comes back without any issue to be fixed.
        /// thsi happen when a link tag has a PNP component, in this case we will count the success criteria as a bar of computation for the detection results.
        /// </summary>
        internal const string ERROR_CODE_PNP = "U_1";
        /// <summary>
        /// When registry components comes back without any issue to be fixed.
        /// </summary>
        internal const string ERROR_CODE_REGESTRY = "U_2";
        /// <summary>
        /// When bios components comes back without any issue to be fixed.
        /// </summary>
        internal const string ERROR_CODE_BIOS = "U_3";
        /// <summary>
        /// When no not found any update to be installed.
        /// </summary>
        internal const string ERROR_CODE_NO_UPDATE_META = "U_4";
        /// <summary>
        /// Could not load update meta json file.
        /// </summary>
        internal const string ERROR_CODE_LOAD_UPDATE_META = "U_5";
        /// <summary>
        /// Could not save update meta json file.
        /// </summary>
        internal const string ERROR_CODE_SAVE_UPDATE_META = "U_6";
        /// <summary>
        /// Could not download update meta json file.
        /// </summary>
        internal const string ERROR_CODE_DOWNLOAD_UPDATE_META = "U_7:{0}";
        /// <summary>
        /// An error occurred these cannot be known.
        /// </summary>
        internal const string ERROR_CODE_GENERAL_UPDATE = "U_8:{0}";


        /// <summary>
        /// The detection exe has exits before return a code.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_DETECTION_EXITCODE = "M_1";
        /// <summary>
        /// Could not download message detection cab file from network.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_DETECTION_CAB_DOWNLOAD = "M_2";
        /// <summary>
        /// An error on network: Could not download library cab file from network.
        /// </summary>
        internal const string ERROR_CODE_COMMON_CAB_DOWNLOAD = "M_3";
        /// <summary>
        /// An error occurred while extracting library cab file.
        /// </summary>
        internal const string ERROR_CODE_COMMON_CAB_EXTRACT = "M_4";
        /// <summary>
        /// An signature error occurred while extracting library cab file.
        /// </summary>
        internal const string ERROR_CODE_COMMON_CAB_SIGNATURE = "M_5";
        /// <summary>
        /// An error occurred while extracting message detection cab file.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_DETECTION_CAB_EXTRACT = "M_6";
        /// <summary>
        /// An signature error occurred while extracting message detection cab file.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_DETECTION_CAB_SIGNATURE = "M_7";
        /// <summary>
        /// No detection needed.
        /// </summary>
        internal const string ERROR_CODE_NO_MESSAGE_META = "M_8";
        /// <summary>
        /// Could not load message meta json file.
        /// </summary>
        internal const string ERROR_CODE_LOAD_MESSAGE_META = "M_9";
        /// <summary>
        /// An timeout error happened while execute detection program, only when run in default solution.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_DETECTION_TIMEOUT = "M_10";
        /// <summary>
        /// Could not download message cab file, only when run in Default Solution.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_CAB_DOWNLOAD = "M_11";
        /// <summary>
        /// A error like unzip issue while extracting message cab file, only when run in Default Solution.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_CAB_EXTRACT = "M_12";
        /// <summary>
        /// Could not validate the signature of the message cab file, only when run in Default Solution.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_CAB_SIGNATURE = "M_13";
        /// <summary>
        /// Could not save message meta json file, only when run in Default Solution.
        /// </summary>
        internal const string ERROR_CODE_SAVE_MESSAGE_META = "M_14";
        /// <summary>
        /// No any detection cab found; a client error if the message meta file is not a default file.
        /// </summary>
        internal const string ERROR_CODE_MESSAGE_NO_DETECTION_CAB = "M_15";
        /// <summary>
        /// Could not download message meta json file.
        /// </summary>
        internal const string ERROR_CODE_DOWNLOAD_MESSAGE_META = "M_16:{0}";
        /// <summary>
        /// An error occurred these cannot be known.
        /// </summary>
        internal const string ERROR_CODE_GENERAL_MESSAGE = "M_17:{0}";
    }
}
