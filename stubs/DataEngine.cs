// Stand-in for the accounting data engine (Sage.GoldInterop) and its company information service
// (Sage.Business.CRE). A data file's header is read from a plain text file beside the data, named
// after the file with the extension .HDR, holding one "page.FIELD=value" line a field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sage.GoldInterop
{
   public class tsxInstalledApps
   {
      /// <summary>
      /// The abbreviations of the applications installed on this machine.
      /// </summary>
      public static List<string> Installed { get; } = new List<string>();

      public class tsInstalledAppInfo
      {
         public string Abbreviation { get; set; }
      }

      public tsInstalledAppInfo[] GetApplicationInfo()
      {
         return Installed.Select(app => new tsInstalledAppInfo { Abbreviation = app }).ToArray();
      }
   }

   public static class tsxCore
   {
      private static string s_dataFolder;

      /// <summary>
      /// Makes dataFolder the current data folder.
      /// </summary>
      public static void Initialize(string dataFolder, string userID, string password)
      {
         s_dataFolder = dataFolder;
      }

      /// <summary>
      /// The field's value in the file's header in the current data folder; null when the header
      /// lacks the field.
      /// </summary>
      public static string ReadFileHeader(string file, short page, string field)
      {
         string prefix = String.Format("{0}.{1}=", page, field);
         foreach (string line in File.ReadAllLines(Path.Combine(s_dataFolder, file + ".HDR")))
         {
            if (line.StartsWith(prefix))
               return line.Substring(prefix.Length).Trim();
         }
         return null;
      }
   }
}

namespace Sage.Business.CRE
{
   using Sage.GoldInterop;

   public interface ICompanyInfo
   {
      string AccountingMethod { get; }
   }

   public class CompanyInfoServices
   {
      private class CompanyInfo : ICompanyInfo
      {
         public string AccountingMethod { get; set; }
      }

      /// <summary>
      /// The company information of the current data folder, from its CTL header.
      /// </summary>
      public ICompanyInfo GetCompanyInfo()
      {
         return new CompanyInfo { AccountingMethod = tsxCore.ReadFileHeader("CTL", 1, "ACTMTHD") };
      }
   }
}
