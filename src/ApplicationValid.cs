/*
 * Decides whether the application named by the required Solution attribute is installed, by
 * comparing that name against the abbreviations of installed applications. The installed list is
 * fetched once through tsxInstalledApps and kept in a static array shared by every instance, so
 * later evaluations only scan it. DoInitializeFromXml must run first, because it copies the parsed
 * Solution value into the field the scan reads. ValueForFolder gives the same answer as
 * PolicyValue.
 */
using System;
using Sage.Activation;
using Sage.GoldInterop;
using Sage.Configuration;
using Sage.Diagnostics;
using Sage.UI.AppShell;
using Sage.LS1.Messaging.Interfaces;

namespace Sage.ApplicationServices.UI.Desktop {
   public class ApplicationValid : BasicPolicyWithInfo, ITaskFolderPolicy {

      public static string POLICY_INFO_ELEMENT = "Application";
      public static string SOLUTION_ATTRIBUTE = "Solution";
      private int m_solutionIdx;
      private string m_Solution;
      // cache of applications that we performed a lookup for
      private static tsxInstalledApps.tsInstalledAppInfo[] m_apps = null;

      public ApplicationValid() : base(POLICY_INFO_ELEMENT) {
         m_solutionIdx = AttributeList.Add(new RequiredPolicyAttribute(SOLUTION_ATTRIBUTE));
      }

      public override void DoInitializeFromXml(IAppShell appshell, string xmlInfo) {
         base.DoInitializeFromXml (appshell, xmlInfo);
         // The attribute list is only filled by the base parse, so the value is copied afterwards.
         m_Solution = AttributeList[m_solutionIdx].Value;
      }

      protected override bool PolicyValue() {
         bool retVal = false;

         // lazy initialize the cached applications
         if( m_apps == null ) {
            tsxInstalledApps apps = new tsxInstalledApps();
            // The list is read once and never reloaded by this class, so later installs are not
            // seen.
            m_apps = apps.GetApplicationInfo();
         }
         
         foreach( tsxInstalledApps.tsInstalledAppInfo app in m_apps ) {
            // Case-insensitive, so a Solution of "gl" matches an abbreviation "GL"; the first
            // match ends the scan.
            if( String.Compare(m_Solution,app.Abbreviation,true) == 0 ) {
               retVal = true;
               break;
            }
         }

         return retVal;
      }

      public override string GetPolicyDescription(bool turnOn) {
         if (turnOn)
            return String.Format(DesktopPolicyStrings.APPLICATION_VALID_ON, m_Solution);

         return String.Format(DesktopPolicyStrings.APPLICATION_VALID_OFF, m_Solution);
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
}
