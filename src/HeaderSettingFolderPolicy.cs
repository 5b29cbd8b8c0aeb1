/*
 * Header-setting policy that also serves folders: ValueForFolder runs the inherited header check
 * anew on every read.
 */
using Sage.GoldInterop;
using Sage.Diagnostics;
using Sage.UI.AppShell;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class HeaderSettingFolderPolicy : HeaderSettingPolicyBase, ITaskFolderPolicy
	{             
		public HeaderSettingFolderPolicy()
		{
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
