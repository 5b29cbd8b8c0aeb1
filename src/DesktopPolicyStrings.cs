/*
 * Format templates for policy descriptions, in ON/OFF pairs, where {0} takes a file name, mode
 * name, application name or folder.
 */
namespace Sage.ApplicationServices.UI.Desktop
{
	public class DesktopPolicyStrings
	{
		public DesktopPolicyStrings()
		{
		}

      public static string DATA_FILE_EXISTS_ON = "- {0} exists";
      public static string DATA_FILE_EXISTS_OFF = "- {0} does not exist";
      public static string HEADER_SETTINGS_ON = "- Result of {0} settings";
      /// <summary>
      /// Static initializers run in textual order, so this copies the ON text already set above;
      /// both states read the same, and a later change to ON does not carry over.
      /// </summary>
      public static string HEADER_SETTINGS_OFF = HEADER_SETTINGS_ON;
      public static string TASK_SECURITY_ON = "- You are authorized by the security system";
      public static string TASK_SECURITY_OFF = "- You are not authorized by the security system";
      public static string SECURITY_ACTIVE_ON = "- Security is active";
      public static string SECURITY_ACTIVE_OFF = "- Security is not active";
      public static string SYSTEM_MODE_ON = "- You are in {0} system mode";
      public static string SYSTEM_MODE_OFF = "- You are not in {0} system mode";
      public static string APPLICATION_VALID_ON = "- The {0} application is currently available";
      public static string APPLICATION_VALID_OFF = "- The {0} application is not currently available";
      public static string DATAFOLDER_VALID_ON = "- The current Timberline data folder is set to {0}";
      public static string DATAFOLDER_VALID_OFF = "- No active Timberline data folder was selected";
   }
}
