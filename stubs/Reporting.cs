// Stand-in for the reporting system (Sage.Business.Reporting) and the desktop's dynamic task
// providers: their interfaces, and one provider for each that answers from the reports, inquiry
// designs and dynamic tasks that the desktop states in its static members.
using System.Collections.Generic;
using Sage.UI.AppShell;

namespace Sage.Business.Reporting
{
   public interface IReportElementInfo
   {
      string Activity { get; }
   }

   public class SQLReportInfo : IReportElementInfo
   {
      public SQLReportInfo(string activity, string filePath)
      {
         Activity = activity;
         FilePath = filePath;
      }

      public string Activity { get; }
      public string FilePath { get; }
   }

   public interface IReportElementInfoCollection
   {
      IReportElementInfo Find(string activity);
   }

   public class ReportElementInfoCollection : List<IReportElementInfo>, IReportElementInfoCollection
   {
      public IReportElementInfo Find(string activity)
      {
         return Find(report => report.Activity == activity);
      }
   }

   public interface IReportInfoProvider
   {
      IReportElementInfoCollection GetReportElements(string appAbbreviation);
   }

   public class ReportInfoProvider : IReportInfoProvider
   {
      /// <summary>
      /// The reports of each application, by its abbreviation.
      /// </summary>
      public static Dictionary<string, ReportElementInfoCollection> Reports { get; } = new Dictionary<string, ReportElementInfoCollection>();

      public IReportElementInfoCollection GetReportElements(string appAbbreviation)
      {
         ReportElementInfoCollection reports;
         return Reports.TryGetValue(appAbbreviation, out reports) ? reports : new ReportElementInfoCollection();
      }
   }

   public interface IDesignInfo
   {
      string SubMenu { get; }
      string Title { get; }
   }

   public class DesignInfo : IDesignInfo
   {
      public DesignInfo(string subMenu, string title)
      {
         SubMenu = subMenu;
         Title = title;
      }

      public string SubMenu { get; }
      public string Title { get; }
   }

   public interface IDesignInfoCollection
   {
      bool Find(string subMenu, string title, out IDesignInfo design);
   }

   public class DesignInfoCollection : List<IDesignInfo>, IDesignInfoCollection
   {
      public bool Find(string subMenu, string title, out IDesignInfo design)
      {
         design = Find(d => d.SubMenu == subMenu && d.Title == title);
         return design != null;
      }
   }

   public interface IDesignInfoProvider
   {
      bool UserFileExists(string appAbbreviation);
      IDesignInfoCollection DesignsFromAppAbbreviation(string appAbbreviation);
   }

   public class DesignInfoProvider : IDesignInfoProvider
   {
      /// <summary>
      /// The inquiry designs in each application's user file, by its abbreviation; an
      /// application that is not listed has no user file.
      /// </summary>
      public static Dictionary<string, DesignInfoCollection> UserFiles { get; } = new Dictionary<string, DesignInfoCollection>();

      public bool UserFileExists(string appAbbreviation)
      {
         return UserFiles.ContainsKey(appAbbreviation);
      }

      public IDesignInfoCollection DesignsFromAppAbbreviation(string appAbbreviation)
      {
         return UserFiles[appAbbreviation];
      }
   }
}

namespace Sage.UI.AppShell
{
   public interface ITaskInfo
   {
      string TaskName { get; }
      int TimberlineTaskID { get; }
   }

   public class TaskInfo : ITaskInfo
   {
      public TaskInfo(string taskName, int timberlineTaskID)
      {
         TaskName = taskName;
         TimberlineTaskID = timberlineTaskID;
      }

      public string TaskName { get; }
      public int TimberlineTaskID { get; }
   }

   public class TaskInfoList
   {
      public List<ITaskInfo> TaskList { get; } = new List<ITaskInfo>();
   }

   public interface ITaskInfoProvider
   {
      void Initialize(IAppShell appShell);
      void Load(TaskInfoList taskInfoList);
   }

   public class TaskInfoProvider : ITaskInfoProvider
   {
      /// <summary>
      /// The dynamic tasks that the provider lists now.
      /// </summary>
      public static List<ITaskInfo> Tasks { get; } = new List<ITaskInfo>();

      public void Initialize(IAppShell appShell)
      {
      }

      public void Load(TaskInfoList taskInfoList)
      {
         taskInfoList.TaskList.AddRange(Tasks);
      }
   }
}
