/*
 * Application security policy whose XML initialization always goes through DoInitFromXml with
 * false as its leading flag.
 */
using Sage.UI.AppShell;
using Sage.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class AppSecurityFolderPolicy : AppSecurityPolicy
	{
		public AppSecurityFolderPolicy()
		{
		}

      public override void DoInitializeFromXml(IAppShell appshell, string xmlInfo) {
         DoInitFromXml (false, appshell, xmlInfo);
      }
   }
}
