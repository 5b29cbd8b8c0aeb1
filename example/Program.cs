// The example plays the desktop: it reads a desktop file, loads each policy by its type name,
// applies the task policies, then reads commands from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Sage.Activation;
using Sage.Business.Reporting;
using Sage.Configuration;
using Sage.GoldInterop;
using Sage.UI.AppShell;

namespace Example
{
   /// <summary>
   /// Keeps the shell and the loaded entries in static fields shared by Main, Run, KnownTask and
   /// List, so Main must fill both before the first command is read.
   /// </summary>
   class Program
   {
      /// <summary>
      /// Pairs a loaded folder or task with the policies that loaded for it.
      /// </summary>
      private class Entry
      {
         public DesktopTask Item;
         public bool IsFolder;
         /// <summary>
         /// Holds only the policies whose creation and initialization succeeded, in the order of
         /// their Policy elements.
         /// </summary>
         public List<BasicPolicy> Policies = new List<BasicPolicy>();
      }

      /// <summary>
      /// Kept in load order, with each folder followed by its own tasks, which List relies on to
      /// print tasks indented under their folder.
      /// </summary>
      private static readonly List<Entry> s_entries = new List<Entry>();
      /// <summary>
      /// Set once in Main; every policy is initialized with it and the commands send their messages
      /// through its dispatchers.
      /// </summary>
      private static DesktopShell s_shell;

      static int Main(string[] args)
      {
         // Anything but exactly one argument ends the program with exit code 1 before any file is
         // read.
         if (args.Length != 1)
         {
            Console.Error.WriteLine("usage: dotnet run --project example -- DESKTOP.xml");
            return 1;
         }
         XmlDocument document = new XmlDocument();
         document.Load(args[0]);
         // DataFolder and each report's File are resolved against this folder, not the working
         // directory.
         string folder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
         XmlElement desktop = document.DocumentElement;

         s_shell = new DesktopShell(desktop.GetAttribute("ID"));
         // The keys carry the shell ID as a prefix because BasicPolicy.AppShellData reads them
         // back with the same prefix; DataFolder is stored only when present, so
         // AppShellContainsData can tell it is absent, while a missing UserID is stored as an
         // empty string.
         if (desktop.HasAttribute("DataFolder"))
            s_shell.GlobalDataStore.SetData(s_shell.ID + "DataFolder", Path.Combine(folder, desktop.GetAttribute("DataFolder")));
         s_shell.GlobalDataStore.SetData(s_shell.ID + "UserID", desktop.GetAttribute("UserID"));
         // A missing or unknown mode name throws here, outside Try, which ends the program.
         Paths.Accounting.SystemMode = Enum.Parse<SystemModeEnum>(desktop.GetAttribute("SystemMode"));
         tsxInstalledApps.Installed.AddRange(Words(desktop.GetAttribute("Installed")));

         // The Security element is required: without it the cast gives null and the next line
         // throws.
         XmlElement security = (XmlElement)desktop.SelectSingleNode("Security");
         // Only the exact text "true" switches a flag on; "True" or an absent attribute counts as
         // false.
         SecuritySystem.Enabled = security.GetAttribute("Enabled") == "true";
         SecuritySystem.LoggedIn = security.GetAttribute("LoggedIn") == "true";
         SecuritySystem.PrefersDisabled = security.GetAttribute("PrefersDisabled") == "true";
         SecuritySystem.Rights.UnionWith(Words(security.GetAttribute("Rights")));

         // Reports are grouped by App, and an app's collection is made on its first report.
         foreach (XmlElement report in desktop.SelectNodes("Report"))
         {
            string app = report.GetAttribute("App");
            if (!ReportInfoProvider.Reports.ContainsKey(app))
               ReportInfoProvider.Reports[app] = new ReportElementInfoCollection();
            ReportInfoProvider.Reports[app].Add(new SQLReportInfo(report.GetAttribute("Activity"), Path.Combine(folder, report.GetAttribute("File"))));
         }
         // Any Design for an app also makes DesignInfoProvider.UserFileExists true for that app.
         foreach (XmlElement design in desktop.SelectNodes("Design"))
         {
            string app = design.GetAttribute("App");
            if (!DesignInfoProvider.UserFiles.ContainsKey(app))
               DesignInfoProvider.UserFiles[app] = new DesignInfoCollection();
            DesignInfoProvider.UserFiles[app].Add(new DesignInfo(design.GetAttribute("SubMenu"), design.GetAttribute("Title")));
         }
         // A missing or non-numeric ID makes int.Parse throw and ends the program.
         foreach (XmlElement task in desktop.SelectNodes("DynamicTask"))
            TaskInfoProvider.Tasks.Add(new TaskInfo(task.GetAttribute("Name"), int.Parse(task.GetAttribute("ID"))));

         // Each folder is loaded before its tasks to keep s_entries in display order; only Task
         // elements directly under a Folder are loaded.
         foreach (XmlElement folderElement in desktop.SelectNodes("Folder"))
         {
            Load(folderElement, true);
            foreach (XmlElement task in folderElement.SelectNodes("Task"))
               Load(task, false);
         }
         // Task policies are applied once here, each failure being printed under the task's name;
         // folder policies are instead evaluated each time List runs.
         foreach (Entry entry in s_entries)
         {
            if (!entry.IsFolder)
               foreach (BasicPolicy policy in entry.Policies)
                  Try(entry.Item.ShortName, policy.ApplyTaskPolicy);
         }

         string line;
         // Reads until input ends; each command runs inside Try, so a failing command prints an
         // error and the loop goes on.
         while ((line = Console.ReadLine()) != null)
            Try(null, () => Run(line.Trim()));
         return 0;
      }

      /// <summary>
      /// For example " AP  PR " gives ["AP", "PR"], and an empty string gives an empty array.
      /// </summary>
      private static string[] Words(string text)
      {
         return text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      }

      /// <summary>
      /// For example name "Pay" and a thrown message "boom" print "Pay: error: boom"; only the
      /// message is shown.
      /// </summary>
      private static void Try(string name, Action action)
      {
         try
         {
            action();
         }
         catch (Exception e)
         {
            Console.WriteLine("{0}error: {1}", name == null ? "" : name + ": ", e.Message);
         }
      }

      /// <summary>
      /// Appends the entry even when some of its policies failed to load.
      /// </summary>
      private static void Load(XmlElement element, bool isFolder)
      {
         Entry entry = new Entry { Item = new DesktopTask(element.GetAttribute("Name")), IsFolder = isFolder };
         foreach (XmlElement property in element.SelectNodes("Property"))
            entry.Item.Properties[property.GetAttribute("Name")] = (object)property.SelectSingleNode("*") ?? property.InnerText;
         foreach (XmlElement policyElement in element.SelectNodes("Policy"))
         {
            // Each policy gets its own Try, so one bad policy is reported under the entry's name
            // and skipped while the others still load.
            Try(entry.Item.ShortName, () =>
            {
               // An unknown type name gives null and a type that is not a BasicPolicy fails the
               // cast; either way the steps below throw and the policy is never added.
               BasicPolicy policy = (BasicPolicy)TypeFactory.CreateDotNetComponent("tsDesktopTaskPolicies", policyElement.GetAttribute("Type"));
               policy.Task = entry.Item;
               policy.Action = policyElement.GetAttribute("Action");
               // Task and Action are set first so that initialization can use them.
               policy.DoInitializeFromXml(s_shell, policyElement.OuterXml);
               entry.Policies.Add(policy);
            });
         }
         s_entries.Add(entry);
      }

      private static void Run(string line)
      {
         // For example the line "grant  AP:105" splits into "grant" and " AP:105", and the
         // argument becomes "AP:105".
         string[] words = line.Split(' ', 2);
         string argument = words.Length > 1 ? words[1].Trim() : "";
         switch (words[0])
         {
            case "":
               break;
            case "list":
               List();
               break;
            case "folder":
               // A relative argument is resolved against the working directory, unlike the
               // DataFolder in the desktop file.
               s_shell.GlobalDataStore.SetData(s_shell.ID + "DataFolder", Path.GetFullPath(argument));
               s_shell.LocalMessageDispatcher.SendMessage("DATA_FOLDER_CHANGED", null);
               break;
            case "header":
               // For example "header CTL" sends "FileIO.WriteHeader.CTL".
               s_shell.GlobalMessageDispatcher.SendMessage("FileIO.WriteHeader." + argument, null);
               break;
            case "start":
               // Starting the same task twice registers it twice, so it then needs two end
               // commands.
               s_shell.ActiveTaskRegistry.TaskStarted(KnownTask(argument));
               break;
            case "end":
               if (!s_shell.ActiveTaskRegistry.TaskEnded(KnownTask(argument)))
                  Console.WriteLine("{0} is not running", argument);
               break;
            case "grant":
               // The targets are told even when the right was already present; revoke likewise
               // notifies when the right was absent.
               SecuritySystem.Rights.Add(argument);
               SecuritySystem.SettingsChanged();
               break;
            case "revoke":
               SecuritySystem.Rights.Remove(argument);
               SecuritySystem.SettingsChanged();
               break;
            case "mode":
               // The name must match a SystemModeEnum member exactly, or the parse throws and Try
               // reports it.
               Paths.Accounting.SystemMode = Enum.Parse<SystemModeEnum>(argument);
               break;
            default:
               Console.WriteLine("unknown command: {0}", words[0]);
               break;
         }
      }

      /// <summary>
      /// Folders don't count, so only names of loaded tasks reach the active task registry; the
      /// name is returned unchanged.
      /// </summary>
      private static string KnownTask(string name)
      {
         if (!s_entries.Exists(entry => !entry.IsFolder && entry.Item.ShortName == name))
            throw new ArgumentException("unknown task: " + name);
         return name;
      }

      private static void List()
      {
         // A folder policy that is not an ITaskFolderPolicy fails the cast, is reported, and keeps
         // whatever value it had before.
         foreach (Entry entry in s_entries)
         {
            // The desktop asks a folder's policies for their value each time it shows the folder.
            if (entry.IsFolder)
               foreach (BasicPolicy policy in entry.Policies)
                  Try(entry.Item.ShortName, () => entry.Item.SetPolicyValue(policy, ((ITaskFolderPolicy)policy).ValueForFolder));

            // Folder lines leave out the can-execute part, since that state is reported only for
            // tasks.
            string indent = entry.IsFolder ? "" : "  ";
            Console.WriteLine("{0}{1} {2}: {3}, {4}{5}", indent, entry.IsFolder ? "Folder" : "Task", entry.Item.ShortName,
               entry.Item.Visible ? "visible" : "hidden", entry.Item.Enabled ? "enabled" : "disabled",
               entry.IsFolder ? "" : entry.Item.CanExecute ? ", can execute" : ", cannot execute");
            // A policy shows "not evaluated" until a value has been set for it, for instance when
            // its ApplyTaskPolicy threw at startup.
            foreach (BasicPolicy policy in entry.Policies)
            {
               bool value;
               Console.WriteLine("{0}  {1} {2}{3}: {4}", indent, policy.ElementName, policy.GetType().Name,
                  policy.Action.Length > 0 ? " (" + policy.Action + ")" : "",
                  entry.Item.PolicyValues.TryGetValue(policy, out value) ? policy.GetPolicyDescription(value) : "not evaluated");
            }
         }
      }
   }
}
