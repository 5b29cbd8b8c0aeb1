/*
 * True when the shell's global data store has an entry keyed by the shell ID followed by
 * "DataFolder"; the description shows that stored folder.
 */
using System;
using Sage.UI.AppShell;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class DataFolderValid : BasicPolicy
   {
      private IAppShell _appshell;

      public DataFolderValid()
		{
      }

      #region ITaskPolicyProvider Members
      public override void DoInitialize(IAppShell appshell)
      {
         // Kept so PolicyValue and GetPolicyDescription can reach the data store.
         _appshell = appshell;
         base.DoInitialize(appshell);
      }
      #endregion

      protected override bool PolicyValue()
      {
         return _appshell.GlobalDataStore.Contains(_appshell.ID + "DataFolder");
      }

      public override string GetPolicyDescription(bool turnOn)
      {
         if (turnOn)
            return String.Format(DesktopPolicyStrings.DATAFOLDER_VALID_ON, _appshell.GlobalDataStore.GetData(_appshell.ID + "DataFolder"));
   
         return DesktopPolicyStrings.DATAFOLDER_VALID_OFF;
      }
   }
}
