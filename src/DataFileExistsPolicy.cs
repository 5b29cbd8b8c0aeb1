/*
 * Checks whether a data file exists in the current data folder. The file's name and extension come
 * from two required attributes, and the folder is read from the app shell data on each evaluation.
 * DoInitialize subscribes to the DATA_FOLDER_CHANGED message, so a folder switch re-applies the
 * policy against the new location.
 */
using System.IO;
using Sage.UI.AppShell;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class DataFileExistsPolicy : BasicPolicyWithInfo
   {
      protected static string DATA_FILE_EXISTS_INFO = "DataFileExistsInfo";
      protected static string DATA_FILE_NAME_ATTRIB = "DataFileName";
      protected static string DATA_FILE_TYPE_ATTRIB = "DataFileType";
      private static string DATAFOLDER_KEY = "DataFolder";
      private int m_DataFileNameIdx;
      private int m_DataFileTypeIdx;

      public DataFileExistsPolicy() : base(DATA_FILE_EXISTS_INFO)
      {
         m_DataFileNameIdx = AttributeList.Add(new RequiredPolicyAttribute(DATA_FILE_NAME_ATTRIB));
         m_DataFileTypeIdx = AttributeList.Add(new RequiredPolicyAttribute(DATA_FILE_TYPE_ATTRIB));
      }

      protected override bool PolicyValue()
      {
         string fileName = AttributeList[m_DataFileNameIdx].Value;
         string fileType = AttributeList[m_DataFileTypeIdx].Value;
         // Read on every evaluation rather than cached, so the most recent folder is always used.
         string dataFolder = AppShellData(DATAFOLDER_KEY);

         // For example, folder C:\Data, name GL and type DAT give C:\Data\GL.DAT; the separator is
         // the platform's own.
         string dataFile = string.Format("{0}{1}{2}.{3}", dataFolder, Path.DirectorySeparatorChar, fileName, fileType);
         // File.Exists returns false rather than throwing for a missing file or a malformed path.
         return File.Exists(dataFile);
      }

      public override void DoInitialize(IAppShell appshell)
      {
         base.DoInitialize(appshell);
         // The handler is named by string, so that string must keep matching the private method
         // below.
         LocalMessageDispatcher.RegisterMessageTargetDelegate
            ("DATA_FOLDER_CHANGED", this, "OnDataFolderChanged");
      }

      public override string GetPolicyDescription(bool turnOn)
      {
         string fileName = AttributeList[m_DataFileNameIdx].Value;
         string fileType = AttributeList[m_DataFileTypeIdx].Value;
         // Only name.type is shown, for example GL.DAT, without the folder.
         string dataFile = string.Format("{0}.{1}", fileName, fileType);

         if (turnOn)
            return string.Format(DesktopPolicyStrings.DATA_FILE_EXISTS_ON, dataFile);

         return string.Format(DesktopPolicyStrings.DATA_FILE_EXISTS_OFF, dataFile);
      }

      private void OnDataFolderChanged(string xmlTypeDescriptor, object argument)
      {
         // The folder itself is re-read inside PolicyValue, so only a re-evaluation is needed
         // here.
         this.ApplyTaskPolicy();
      }
   }
}
