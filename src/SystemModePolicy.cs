/*
 * True when the accounting system mode matches the mode named by the required Mode attribute. At
 * XML initialization ExectutionMode turns that name into a SystemModeEnum value, so a missing or
 * unknown name fails there. It then compares the value against Paths.Accounting.SystemMode each
 * time the policy is evaluated. Descriptions reuse the name as given, and ValueForFolder returns
 * the same check.
 */
using System;

using Sage.Configuration;
using Sage.UI.AppShell;
using Sage.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class SystemModePolicy : BasicPolicyWithInfo, ITaskFolderPolicy
	{
		public static string POLICY_INFO_ELEMENT = "SystemMode";
		public static string MODE_ATTRIBUTE = "Mode";

		// System modes
		private enum Mode { Enterprise, Workstation, Offline };
		private string [] _modes = new string[] { "Enterprise", "Workstation", "Offline"};

		/// <summary>
		/// Set only in DoInitializeFromXml, which must run before PolicyValue or
		/// GetPolicyDescription.
		/// </summary>
		private ExectutionMode m_executionMode;

		private int m_modeIdx;
		public SystemModePolicy() : base(POLICY_INFO_ELEMENT)
		{
			// We support three modes now -- enterprise, workstation and offline
			m_modeIdx = AttributeList.Add( new RequiredPolicyAttribute(MODE_ATTRIBUTE));
		}

		public override void DoInitializeFromXml(IAppShell appshell, string xmlInfo)
		{
			base.DoInitializeFromXml (appshell, xmlInfo);
			// Parsing here means a bad Mode raises ArgumentException while the policy is being
			// initialized.
			m_executionMode = new ExectutionMode(AttributeList[m_modeIdx].Value);
		}

		protected override bool PolicyValue()
		{
			return m_executionMode.IsCurrentMode();
		}

		public override string GetPolicyDescription(bool turnOn)
		{

			if (turnOn)
				return String.Format(DesktopPolicyStrings.SYSTEM_MODE_ON, m_executionMode.ModeName);

			return String.Format(DesktopPolicyStrings.SYSTEM_MODE_OFF, m_executionMode.ModeName);
		}

		#region ITaskFolderPolicy Members

		public bool ValueForFolder
		{
			get
			{
				return PolicyValue();
			}
		}

		#endregion
	}

	// Abstraction of the mode in which a task should be executed 
   internal class ExectutionMode
   {
      private Sage.Configuration.SystemModeEnum m_referencedMode;
      private string m_modeName;


      /// <summary>
      /// Matching is exact and case-sensitive, so "workstation" is rejected; a null mode fails with
      /// the parameter name xmlInfo.
      /// </summary>
      public ExectutionMode( string mode )
      {
         if( mode == null) {
            string msg = "The SystemMode policy must include the Mode attribute.";
            throw new ArgumentException( msg, "xmlInfo" );
         }
         
         switch ( mode) {

            case "Workstation":
               m_referencedMode = SystemModeEnum.Workstation;
               break;

            case "Enterprise":
               m_referencedMode = SystemModeEnum.Enterprise;
               break;

            case "Offline":
               m_referencedMode = SystemModeEnum.Offline;
               break;

            default:
               throw new ArgumentException("Invalid mode provided for policy");
         }

         // Stored as given, so the description shows the exact spelling that was configured.
         m_modeName = mode;
      }
    
      public bool IsCurrentMode()
      {
         // Read on every call rather than cached here.
         return ( Paths.Accounting.SystemMode == m_referencedMode );
      }

      public string ModeName
      {
         get
         {
            return m_modeName;
         }
      }
   }
}
