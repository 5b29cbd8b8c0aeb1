/*
 * Shows or hides tasks by reading one header field of a data file and comparing it with a hide
 * value. DoInitializeFromXml copies the File, Header, Field and HideValue attributes, and also the
 * data folder, user and password from the app shell data. PolicyValue points tsxCore at that
 * folder and reads the field, or for the file CTL takes it from company info. The result is true
 * when the read value differs from the hide value. A failed or empty read is logged and returns
 * the last successful result, which starts as false.
 */
using System;

using Sage.GoldInterop;
using Sage.Diagnostics;
using Sage.UI.AppShell;
using Sage.Business.CRE;

namespace Sage.ApplicationServices.UI.Desktop
{
	public class HeaderSettingPolicyBase : BasicPolicyWithInfo
   {
      public static readonly string HEADER_INFO_ELEMENT = "HeaderSettingInfo";
      public static readonly string FILE_ATTRIBUTE     = "File";
      public static readonly string HEADER_ATTRIBUTE   = "Header";
      public static readonly string FIELD_ATTRIBUTE    = "Field";
      public static readonly string HIDEVALUE_ATTRIBUTE = "HideValue";
      
      /// <summary>
      /// With the default, a header value of "0" turns the policy off.
      /// </summary>
      public static readonly string DEFAULT_HIDE_VALUE = "0";

      private string m_file;
      private string m_header;
      private string m_field;

      protected string File
      {
         get
         {
            return m_file;
         }
      }


      protected string Header
      {
         get
         {
            return m_header;
         }
      }


      protected string Field
      {
         get
         {
            return m_field;
         }
      }

      /// <summary>
      /// Overwritten in DoInitializeFromXml by the optional attribute, whose own default is this
      /// same value.
      /// </summary>
      private string m_hideValue = DEFAULT_HIDE_VALUE;

      protected string HideValue
      {
         get
         {
            return m_hideValue;
         }
      }

      private string m_dataFolder;
      /// <summary>
      /// Settable so a derived policy can replace the folder when the shell's data folder changes.
      /// </summary>
      protected string DataFolder
      {
         get
         {
            return m_dataFolder;
         }

         set
         {
            m_dataFolder = value;
         }
      }

      private string m_uid;
      /// <summary>
      /// Stays null when the shell holds no data folder or no user entry.
      /// </summary>
      protected string UserID
      {
         get
         {
            return m_uid;
         }      
      }

      private string m_password;
      protected string Password
      {
         get
         {
            return m_password;
         }      
      }
 
      // TaskPolicy string attributes
      private int m_hideValueIdx = -1;
      private int m_fileIdx      = -1;
      private int m_headerIdx    = -1;
      private int m_fieldIdx     = -1;

      // Keep the last policy val calculated
      private bool lastPolicyVal = false;

      protected static readonly string DATAFOLDER_KEY = "DataFolder";
      protected static readonly string UID_KEY        = "UserID";
      protected static readonly string PASSWORD_KEY   = "Password";

      /// <summary>
      /// The index returned by each Add call is what the fields above later use to look up parsed
      /// values.
      /// </summary>
      public HeaderSettingPolicyBase() : base(HEADER_INFO_ELEMENT)
      {
         m_fileIdx       = AttributeList.Add( new RequiredPolicyAttribute( FILE_ATTRIBUTE ) );
         m_headerIdx     = AttributeList.Add( new RequiredPolicyAttribute( HEADER_ATTRIBUTE ) );
         m_fieldIdx      = AttributeList.Add( new RequiredPolicyAttribute( FIELD_ATTRIBUTE ) );
         m_hideValueIdx  = AttributeList.Add( new OptionalPolicyAttribute( HIDEVALUE_ATTRIBUTE, DEFAULT_HIDE_VALUE));
      }

      public override  void DoInitializeFromXml(IAppShell appshell, string xmlInfo)
      {
         base.DoInitializeFromXml(appshell, xmlInfo);

         // Copied once, so later reads use these fields and not the attribute list.
         m_file      = AttributeList[m_fileIdx].Value;
         m_header    = AttributeList[m_headerIdx].Value;
         m_field     = AttributeList[m_fieldIdx].Value; 
         m_hideValue = AttributeList[m_hideValueIdx].Value;

         // Get the target data folder directly from the app shell if it exists
         // When there is no data folder, a policy policy value should be false
         // and it is not necessary to initialize the user id and password
         if( AppShellContainsData( DATAFOLDER_KEY ) ) {
            // With no data folder entry, DataFolder stays null and PolicyValue's non-null check on
            // it fails.
            DataFolder = AppShellData(DATAFOLDER_KEY);
            if( AppShellContainsData(UID_KEY) ){
               m_uid = AppShellData(UID_KEY);
            }
            if( AppShellContainsData(PASSWORD_KEY) ) {
               m_password = AppShellData(PASSWORD_KEY);
            }
         }
      }


      #region IPolicyProvider Members

      public override string GetPolicyDescription(bool turnOn)
      {
         if (turnOn)
            return String.Format(DesktopPolicyStrings.HEADER_SETTINGS_ON, m_file);

         return String.Format(DesktopPolicyStrings.HEADER_SETTINGS_OFF, m_file);
      }
   
      protected override bool PolicyValue()
      {
         // Starting from the cached value makes every failure path below return the previous
         // result.
         bool retVal = lastPolicyVal;

         // This runs outside the try, so whatever it raises is not caught by the catch below.
         ArgumentValidator.ValidateNonNullReference(DataFolder, "DataFolder", "Desktop");

         // Set the data folder as the current data folder
         tsxCore.Initialize( DataFolder,  m_uid, m_password );
        
         try {
		
            string headerVal = null;
            // For CTL, Header is a page number. Only page 1 with field ACTMTHD yields a value; any
            // other combination leaves headerVal null and is logged below.
            if( m_file == "CTL" ) {
               // SPECIAL HANDLING - some file headers are part of page 2 system info record row
               CompanyInfoServices infoServices = new CompanyInfoServices();
               ICompanyInfo companyInfo = infoServices.GetCompanyInfo();
               // A non-numeric header or a value over 32767 makes Convert.ToInt16 throw, and the
               // catch below logs it.
               short page = System.Convert.ToInt16(m_header);
               if( page == 1 ) {
                  // Account Method is part of Accounting page 1            	
               	if (m_field == "ACTMTHD")
						headerVal = companyInfo.AccountingMethod.ToString();               	
               }
            }
            else {
               // next try the "raw" GoldInterop headers
               headerVal = tsxCore.ReadFileHeader( m_file, System.Convert.ToInt16(m_header), m_field );
            }

            // An empty read logs a warning with no exception and keeps the cached result.
            if( (headerVal == null) || (headerVal.Length == 0) ) {
               LogProblems(null);
            }
            else {
               // Policy value is true (show task) if current header value is not equal 
               // to the hideValue
               retVal = !(headerVal == m_hideValue);
               // Only successful reads update the cache.
               lastPolicyVal = retVal;
            }
         }
         catch( Exception e ) {
            // Any exception is swallowed after logging, so callers get the cached result.
            LogProblems(e);
         }

         return retVal;
      }

      private void LogProblems( Exception error)
      {
         // For example, "Unable to read ACTMTHD in CTL".
         string errPart1 = String.Format("Unable to read {0} in {1}", m_field, m_file);
         if (error == null) {
            EventLogger.WriteMessage("Catalog header setting policy", errPart1, MessageType.Warning);
         }
         else {
            string errMsg = String.Format("{0}\n{1}",errPart1,error.Message);
            EventLogger.WriteMessage("Catalog header setting policy", errMsg, MessageType.Warning);
         }
      }
      #endregion
   }
}
