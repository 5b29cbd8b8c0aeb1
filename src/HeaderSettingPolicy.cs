using System;

namespace Sage.ApplicationServices.UI.Desktop
{
	/// <summary>
	/// Header policy that recomputes when the data folder changes, when the target header is
	/// written elsewhere, or when the last running task ends.
	/// </summary>
	public class HeaderSettingPolicy : HeaderSettingPolicyBase
	{
      // File header changed message
      private static readonly string FILE_IO_WRITE_HEADER = "FileIO.WriteHeader.{0}";
      /// <summary>
      /// The same message name is used by DataFileExistsPolicy for data folder switches.
      /// </summary>
      private static readonly string DATA_FOLDER_CHANGED = "DATA_FOLDER_CHANGED";

      // Local flag that keeps track if any of the target file headers have changed
      private bool m_headerChanged = false;
      protected bool HeaderChanged
      {
         get
         {
            return m_headerChanged;
         }

         set
         {
            m_headerChanged = value;
         }
      }

		public HeaderSettingPolicy()
		{
		}

      public override  void DoInitializeFromXml(Sage.UI.AppShell.IAppShell appshell, string xmlInfo)
      {
         base.DoInitializeFromXml(appshell, xmlInfo);
         RegisterMessageHandlers();
      }

      protected override bool PolicyValue()
      {
         // The lock is on the type, so header reads from every instance are serialized, because
         // the base call sets the shared core data folder.
         lock(typeof(HeaderSettingPolicy))
         {
            bool retVal = base.PolicyValue();

            // Policy calc is done, so reset cached changed flag
           m_headerChanged = false;

           return retVal;
         }
      }

      private void RegisterMessageHandlers()
      {
         // subscribe to the message that desktop broadcasts when the data folder changes
         LocalMessageDispatcher.RegisterMessageTargetDelegate( DATA_FOLDER_CHANGED, this, "OnDataFolderChanged" );

         // subscribe to global changes to the target header
         string headerChangedMessage = String.Format( FILE_IO_WRITE_HEADER, File.ToUpper() );
         // The message name carries the file in upper case, for example "FileIO.WriteHeader.GL".
         GlobalMessageDispatcher.RegisterMessageTargetDelegate(headerChangedMessage, this, "OnHeaderChanged");

         // recalculate the policy once no tasks are running anymore

         Sage.UI.AppShell.IActiveTaskRegistryProvider provider = (Sage.UI.AppShell.IActiveTaskRegistryProvider)AppShell;
         provider.ActiveTaskRegistry.RegistryChanged +=new Sage.UI.AppShell.ActiveTaskRegistryChangedHandler(RegistryChanged);
      }

      /// <summary>
      /// A header change seen while tasks were running is applied here, after the last task has
      /// finished.
      /// </summary>
      private void RegistryChanged(object sender, Sage.UI.AppShell.ActiveTaskRegistryChangedArgs arguments)
      {
         // See if any tasks are running - if none are, then recalc if we shoud enable or disable the
         // tasks controlled by this policy
         if (!AnyActiveTasks())
            if (m_headerChanged)
               ApplyTaskPolicy();
      }

      private void DataFolderChanged()
      {
         DataFolder = AppShellData(DATAFOLDER_KEY);
         this.ApplyTaskPolicy();
      }

      private void OnHeaderChanged(string xmlTypeDescriptor, object argument)
      {
         // The cached current setting needs to be updated here since the task data folder may or may not have changed
         m_headerChanged = true;
         // While tasks are running the change is only flagged and is applied later by
         // RegistryChanged.
         if (!AnyActiveTasks())
            ApplyTaskPolicy();
      }

      private void OnDataFolderChanged(string xmlTypeDescriptor, object argument)
      {
         DataFolderChanged();
      }   
   }
}
