/*
 * Checks each desktop policy type by building a shell, initializing a policy from an XML info
 * string, then reading either ValueForFolder or the task state left by ApplyTaskPolicy. Helpers
 * write temporary data folders, store the folder path in the shell's global data store, and set
 * the static security switches, rights and user preference. Several tests then change the folder,
 * a header file or the security settings and send the matching message, to show that a task
 * already applied is re-evaluated, in some cases only once other active tasks have ended.
 */
using System;
using System.IO;
using System.Xml;
using Sage.ApplicationServices.UI.Desktop;
using Sage.Business.Reporting;
using Sage.Configuration;
using Sage.GoldInterop;
using Sage.UI.AppShell;
using Xunit;

// The stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
   public class PolicyTests
   {
      // A data folder holding the given files, each "NAME=content".
      private static string Folder(params string[] files)
      {
         // Each call gets a new, empty temporary directory, so files written by one test are never
         // seen by another.
         string folder = Directory.CreateTempSubdirectory().FullName;
         foreach (string file in files)
         {
            // Only the first '=' splits, so content may itself hold '=': "GL.HDR=1.POSTING=1"
            // gives file GL.HDR with content "1.POSTING=1". An entry without '=' yields one part,
            // and parts[1] throws IndexOutOfRangeException.
            string[] parts = file.Split('=', 2);
            File.WriteAllText(Path.Combine(folder, parts[0]), parts[1]);
         }
         return folder;
      }

      private static DesktopShell Shell(string dataFolder = null)
      {
         DesktopShell shell = new DesktopShell("S");
         // With a null folder, SDataFolder is never set. Tests rely on this for the no-folder
         // cases: DataFolderValid comes out disabled and HeaderSetting throws
         // ArgumentNullException.
         if (dataFolder != null)
            shell.GlobalDataStore.SetData("SDataFolder", dataFolder);
         return shell;
      }

      private static void ChangeFolder(DesktopShell shell, string dataFolder)
      {
         // The new path is stored before DATA_FOLDER_CHANGED is sent, so any policy reacting to
         // the message reads the new folder rather than the old one.
         shell.GlobalDataStore.SetData("SDataFolder", dataFolder);
         shell.LocalMessageDispatcher.SendMessage("DATA_FOLDER_CHANGED", null);
      }

      private static T Init<T>(DesktopShell shell, string action, string info, DesktopTask task = null) where T : BasicPolicy, new()
      {
         // Action is set before DoInitializeFromXml because initialization may rewrite it. The
         // "Custom" tests read the rewritten Action back. Without a task argument, a fresh task
         // named "Task" is used.
         T policy = new T { Task = task ?? new DesktopTask("Task"), Action = action };
         policy.DoInitializeFromXml(shell, info);
         return policy;
      }

      private static DesktopTask Applied(BasicPolicy policy)
      {
         // The same task object is returned, so a test can keep it and watch its Visible, Enabled
         // or CanExecute change after later messages.
         policy.ApplyTaskPolicy();
         return policy.Task;
      }

      private static DesktopTask Task(string name, string property, object value)
      {
         DesktopTask task = new DesktopTask(name);
         task.Properties[property] = value;
         return task;
      }

      private static XmlNode Node(string xml)
      {
         XmlDocument document = new XmlDocument();
         document.LoadXml(xml);
         // The root element is returned. Tests store it as the task's ExtendedTaskDataNode, which
         // the inquiry and report policies read their App, SubMenu, Title and Activity attributes
         // from.
         return document.DocumentElement;
      }

      private static void Security(bool enabled, bool loggedIn, params string[] rights)
      {
         SecuritySystem.Enabled = enabled;
         SecuritySystem.LoggedIn = loggedIn;
         // PrefersDisabled is reset here because TaskSecurityCustomActionFollowsUserPreference
         // sets it to true, and that value would otherwise leak into later tests.
         SecuritySystem.PrefersDisabled = false;
         // Rights are replaced, not added to, so each test starts with exactly the rights it
         // lists.
         SecuritySystem.Rights.Clear();
         SecuritySystem.Rights.UnionWith(rights);
      }

      private static void ChangeSecurity(bool enabled, bool loggedIn, params string[] rights)
      {
         Security(enabled, loggedIn, rights);
         // Security only sets the static values. SettingsChanged is what tells already-applied
         // policies to re-check, as the TaskSecurity tests expect.
         SecuritySystem.SettingsChanged();
      }

      /// <summary>
      /// {0} is filled by String.Format with the provider's full type name. An unknown name makes
      /// the report policy throw ArgumentException.
      /// </summary>
      private const string ProviderInfo = "<DynamicProvider ActivationType=\"DotNet\" Assembly=\"StandIns\" Type=\"{0}\" Codebase=\"\" />";

      [Fact]
      public void ApplicationValidFindsInstalledApplicationIgnoringCase()
      {
         // "GL" is added with no later removal, so it stays installed for the rest of the run. The
         // lowercase "gl" in the XML still matches it.
         tsxInstalledApps.Installed.Add("GL");
         Assert.True(Init<ApplicationValid>(Shell(), "Show", "<Application Solution=\"gl\" />").ValueForFolder);
         Assert.False(Init<ApplicationValid>(Shell(), "Show", "<Application Solution=\"PR\" />").ValueForFolder);
      }

      [Fact]
      public void AppSecurityChecksSolutionOnlyForHideAndShow()
      {
         Security(true, true, "GL");
         Assert.True(Applied(Init<AppSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" />")).Visible);
         Assert.False(Applied(Init<AppSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"AP\" />")).Visible);
         // The folder form returns false for Hide without the AP right. For Enable it returns true
         // for the same solution, because the solution check only applies to Hide and Show.
         Assert.False(Init<AppSecurityFolderPolicy>(Shell(), "Hide", "<SecurityInfo Solution=\"AP\" />").ValueForFolder);
         Assert.True(Init<AppSecurityFolderPolicy>(Shell(), "Enable", "<SecurityInfo Solution=\"AP\" />").ValueForFolder);
         // A SecurityInfo without a Solution attribute throws ArgumentException.
         Assert.Throws<ArgumentException>(() => Init<AppSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
      }

      [Fact]
      public void DataFileExistsFollowsDataFolder()
      {
         DesktopShell shell = Shell(Folder("GL.DAT=data"));
         // DataFileName and DataFileType together name GL.DAT, which exists in the folder. A
         // missing DataFileType throws at initialization.
         DesktopTask task = Applied(Init<DataFileExistsPolicy>(shell, "Show", "<DataFileExistsInfo DataFileName=\"GL\" DataFileType=\"DAT\" />"));
         Assert.True(task.Visible);
         // After the switch to an empty folder, the task already applied turns invisible without
         // another ApplyTaskPolicy call.
         ChangeFolder(shell, Folder());
         Assert.False(task.Visible);
         Assert.Throws<ArgumentException>(() => Init<DataFileExistsPolicy>(shell, "Show", "<DataFileExistsInfo DataFileName=\"GL\" />"));
      }

      [Fact]
      public void DataFolderValidNeedsDataFolder()
      {
         // The path is never created on disk, yet the task is enabled, so only the presence of
         // SDataFolder is required. The path also appears in the policy description.
         DataFolderValid policy = Init<DataFolderValid>(Shell("/data/acme"), "Enable", "");
         Assert.True(Applied(policy).Enabled);
         Assert.Contains("/data/acme", policy.GetPolicyDescription(true));
         Assert.False(Applied(Init<DataFolderValid>(Shell(), "Enable", "")).Enabled);
      }

      [Fact]
      public void DynamicTaskMustStillBeListedAndKeepsItsID()
      {
         TaskInfoProvider.Tasks.Clear();
         TaskInfoProvider.Tasks.Add(new TaskInfo("Balance", 105));
         string info = String.Format(ProviderInfo, "Sage.UI.AppShell.TaskInfoProvider");
         // The task starts with ID "100". The listed TaskInfo for "Balance" carries 105, and after
         // applying, the property holds the string "105".
         DesktopTask listed = Applied(Init<DynamicTaskExecutePolicy>(Shell(), "", info, Task("Balance", "TimberlineTaskID", "100")));
         Assert.True(listed.CanExecute);
         Assert.Equal("105", listed.Properties["TimberlineTaskID"]);
         // A task name absent from the provider's list cannot execute.
         Assert.False(Applied(Init<DynamicTaskExecutePolicy>(Shell(), "", info, new DesktopTask("Gone"))).CanExecute);
      }

      [Fact]
      public void HeaderSettingReappliesOnHeaderWrittenTaskEndedAndFolderChanged()
      {
         string folder = Folder("GL.HDR=1.POSTING=1");
         DesktopShell shell = Shell(folder);
         // The header file holds header 1 with POSTING=1, which makes the task visible.
         DesktopTask task = Applied(Init<HeaderSettingPolicy>(shell, "Show", "<HeaderSettingInfo File=\"GL\" Header=\"1\" Field=\"POSTING\" />"));
         Assert.True(task.Visible);

         File.WriteAllText(Path.Combine(folder, "GL.HDR"), "1.POSTING=0");
         // While another task is active, the WriteHeader message leaves the task unchanged. The
         // new POSTING=0 value takes effect only at TaskEnded.
         shell.ActiveTaskRegistry.TaskStarted("Other");
         shell.GlobalMessageDispatcher.SendMessage("FileIO.WriteHeader.GL", null);
         Assert.True(task.Visible);
         shell.ActiveTaskRegistry.TaskEnded("Other");
         Assert.False(task.Visible);

         // With no task active, a header write is applied at once.
         File.WriteAllText(Path.Combine(folder, "GL.HDR"), "1.POSTING=1");
         shell.GlobalMessageDispatcher.SendMessage("FileIO.WriteHeader.GL", null);
         Assert.True(task.Visible);

         ChangeFolder(shell, Folder("GL.HDR=1.POSTING=0"));
         Assert.False(task.Visible);
      }

      [Fact]
      public void HeaderSettingFolderReadsAccountingMethodFromCompanyInfo()
      {
         // HideValue="Cash" yields false when ACTMTHD equals Cash and true for any other value,
         // such as Accrual.
         string info = "<HeaderSettingInfo File=\"CTL\" Header=\"1\" Field=\"ACTMTHD\" HideValue=\"Cash\" />";
         Assert.True(Init<HeaderSettingFolderPolicy>(Shell(Folder("CTL.HDR=1.ACTMTHD=Accrual")), "Show", info).ValueForFolder);
         Assert.False(Init<HeaderSettingFolderPolicy>(Shell(Folder("CTL.HDR=1.ACTMTHD=Cash")), "Show", info).ValueForFolder);
      }

      [Fact]
      public void HeaderSettingErrorPaths()
      {
         string info = "<HeaderSettingInfo File=\"GL\" Header=\"1\" Field=\"POSTING\" />";
         // Without a data folder, reading the value throws ArgumentNullException.
         Assert.Throws<ArgumentNullException>(() => Init<HeaderSettingFolderPolicy>(Shell(), "Show", info).ValueForFolder);

         // A field that can't be read keeps the last good value and logs a warning.
         string folder = Folder("GL.HDR=1.POSTING=1");
         HeaderSettingFolderPolicy policy = Init<HeaderSettingFolderPolicy>(Shell(folder), "Show", info);
         Assert.True(policy.ValueForFolder);
         // The file now lacks POSTING, so the read fails. The previous true is kept, and a warning
         // naming the field and file goes to Console.Error.
         File.WriteAllText(Path.Combine(folder, "GL.HDR"), "1.OTHER=0");
         StringWriter log = new StringWriter();
         TextWriter error = Console.Error;
         Console.SetError(log);
         try
         {
            Assert.True(policy.ValueForFolder);
         }
         finally
         {
            // Console.Error is restored in finally so later tests do not write into the captured
            // log, even if the assertion fails.
            Console.SetError(error);
         }
         Assert.Contains("Warning", log.ToString());
         Assert.Contains("Unable to read POSTING in GL", log.ToString());
      }

      [Fact]
      public void InquiryTaskNeedsUserFileAndDesign()
      {
         // User files are keyed by application. Only AP has a design, so PR fails, and AP fails
         // too when no Title matches.
         DesignInfoProvider.UserFiles["AP"] = new DesignInfoCollection { new DesignInfo("Vendors", "Open") };
         string info = "<DynamicProvider ActivationType=\"COM\" Assembly=\"\" Type=\"Sage.Business.Reporting.DesignInfoProvider\" Codebase=\"\" />";
         Func<string, bool> canExecute = data => Applied(Init<InqMnuTaskExecutePolicy>(Shell(), "", info,
            Task("Inquiry", "ExtendedTaskDataNode", Node(data)))).CanExecute;
         Assert.True(canExecute("<Data App=\"AP\" SubMenu=\"Vendors\" Title=\"Open\" />"));
         Assert.False(canExecute("<Data App=\"AP\" SubMenu=\"Vendors\" Title=\"Closed\" />"));
         Assert.False(canExecute("<Data App=\"PR\" SubMenu=\"Vendors\" Title=\"Open\" />"));
         // A task without ExtendedTaskDataNode throws ArgumentException when applied.
         Assert.Throws<ArgumentException>(() => Applied(Init<InqMnuTaskExecutePolicy>(Shell(), "", info)));
      }

      [Fact]
      public void ReportTaskNeedsSqlReportWithFile()
      {
         string folder = Folder("TB.rpt=SELECT 1");
         ReportInfoProvider.Reports["GL"] = new ReportElementInfoCollection
         {
            new SQLReportInfo("TB", Path.Combine(folder, "TB.rpt")), new SQLReportInfo("AR", Path.Combine(folder, "AR.rpt"))
         };
         string info = String.Format(ProviderInfo, "Sage.Business.Reporting.ReportInfoProvider");
         Func<string, bool> canExecute = activity => Applied(Init<ReportTaskExecutePolicy>(Shell(), "", info,
            Task("Report", "ExtendedTaskDataNode", Node("<Data App=\"GL\" GroupPath=\"R\" Title=\"T\" Activity=\"" + activity + "\" />")))).CanExecute;
         Assert.True(canExecute("TB"));
         Assert.False(canExecute("AR"));
         Assert.False(canExecute("ZZ"));
         Assert.Throws<ArgumentException>(() => Applied(Init<ReportTaskExecutePolicy>(Shell(), "", info)));
         // An unknown provider type throws ArgumentException rather than just refusing execution.
         Assert.Throws<ArgumentException>(() => Applied(Init<ReportTaskExecutePolicy>(Shell(), "",
            String.Format(ProviderInfo, "No.Such.Provider"), Task("Report", "ExtendedTaskDataNode", Node("<Data />")))));
      }

      [Fact]
      public void SystemModeFollowsCurrentModeAndRejectsBadMode()
      {
         // SystemMode is static and is read again on each ValueForFolder, so changing it flips an
         // existing policy's result.
         Paths.Accounting.SystemMode = SystemModeEnum.Workstation;
         SystemModePolicy policy = Init<SystemModePolicy>(Shell(), "Show", "<SystemMode Mode=\"Workstation\" />");
         Assert.True(policy.ValueForFolder);
         Paths.Accounting.SystemMode = SystemModeEnum.Offline;
         Assert.False(policy.ValueForFolder);
         // Mode parsing is case-sensitive: "workstation" is rejected, and so is a missing Mode.
         Assert.Throws<ArgumentException>(() => Init<SystemModePolicy>(Shell(), "Show", "<SystemMode Mode=\"workstation\" />"));
         Assert.Throws<ArgumentException>(() => Init<SystemModePolicy>(Shell(), "Show", "<SystemMode />"));
      }

      [Fact]
      public void TaskSecurityTakesTaskIDFromFeatureOrTask()
      {
         // Rights take the form "Solution:TaskID". Here the ID comes from FeatureID or, when that
         // is absent, from the task's TimberlineTaskID.
         Security(true, true, "GL:105");
         Assert.True(Applied(Init<TaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" FeatureID=\"105\" />")).Visible);
         Assert.True(Applied(Init<TaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" />", Task("T", "TimberlineTaskID", "105"))).Visible);
         Assert.False(Applied(Init<TaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" FeatureID=\"106\" />")).Visible);
         // TaskSecurityPolicy needs a numeric FeatureID, so "6000,1" throws FormatException.
         // DynamicTaskSecurityPolicy accepts the same value.
         Assert.Throws<FormatException>(() => Applied(Init<TaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" FeatureID=\"6000,1\" />")));
      }

      [Fact]
      public void TaskSecurityCustomActionFollowsUserPreference()
      {
         Security(true, true);
         // "Custom" becomes "Show" by default, or "Enable" once the user prefers disabling.
         Assert.Equal("Show", Init<TaskSecurityPolicy>(Shell(), "Custom", "<SecurityInfo FeatureID=\"1\" />").Action);
         SecuritySystem.PrefersDisabled = true;
         Assert.Equal("Enable", Init<TaskSecurityPolicy>(Shell(), "Custom", "<SecurityInfo FeatureID=\"1\" />").Action);
      }

      [Fact]
      public void TaskSecurityChangeAppliedAtOnceOrWhenTasksEnd()
      {
         Security(true, true, "GL:105");
         DesktopShell shell = Shell();
         DesktopTask task = Applied(Init<TaskSecurityPolicy>(shell, "Show", "<SecurityInfo Solution=\"GL\" FeatureID=\"105\" />"));
         // With no other task active, losing the right hides the task immediately.
         ChangeSecurity(true, true);
         Assert.False(task.Visible);

         // While another task runs, regaining the right has no visible effect until that task
         // ends.
         shell.ActiveTaskRegistry.TaskStarted("Other");
         ChangeSecurity(true, true, "GL:105");
         Assert.False(task.Visible);
         shell.ActiveTaskRegistry.TaskEnded("Other");
         Assert.True(task.Visible);
      }

      [Fact]
      public void DynamicTaskSecurityTakesFeatureOrSecurableTaskName()
      {
         Security(true, true, "GL:6000,1.Report");
         Assert.True(Applied(Init<DynamicTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" FeatureID=\"6000,1\" />")).Visible);
         Assert.True(Applied(Init<DynamicTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" />",
            Task("T", "SecurableTaskName", "6000,1.Report"))).Visible);
         // With neither FeatureID nor a SecurableTaskName on the task, applying throws
         // ArgumentNullException.
         Assert.Throws<ArgumentNullException>(() => Applied(Init<DynamicTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo Solution=\"GL\" />")));
      }

      [Fact]
      public void AdminAndUserExistsNeedLoginWhileSecurityIsOn()
      {
         // With security off, both policies pass without a login.
         Security(false, false);
         Assert.True(Init<AdminTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
         Assert.True(Init<UserExistsSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
         // Security on but nobody logged in fails for Show even with the administrator right.
         // UserExists still passes for the Enable action.
         Security(true, false, "XS_ADMINISTRATOR");
         Assert.False(Init<AdminTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
         Assert.False(Init<UserExistsSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
         Assert.True(Init<UserExistsSecurityPolicy>(Shell(), "Enable", "<SecurityInfo />").ValueForFolder);
         Security(true, true, "XS_ADMINISTRATOR");
         Assert.True(Init<AdminTaskSecurityPolicy>(Shell(), "Show", "<SecurityInfo ProgID=\"Sage.UI.AppShell.SecuritySystem\" />").ValueForFolder);
         Assert.True(Init<UserExistsSecurityPolicy>(Shell(), "Show", "<SecurityInfo />").ValueForFolder);
      }

      [Fact]
      public void TaskSecurityActiveFollowsSecuritySwitch()
      {
         Security(true, true);
         // Enabled mirrors SecuritySystem.Enabled and is re-applied when SettingsChanged runs.
         DesktopTask task = Applied(Init<TaskSecurityActive>(Shell(), "Enable", ""));
         Assert.True(task.Enabled);
         ChangeSecurity(false, true);
         Assert.False(task.Enabled);
      }
   }
}
