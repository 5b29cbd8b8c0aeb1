// Stand-in for the accounting desktop that loads the task policies (Sage.UI.AppShell) and for its
// message dispatcher (Sage.LS1.Messaging.Interfaces): the shell with its data store, dispatchers
// and active task registry, the tasks it attaches policies to, and the policy base classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Sage.Diagnostics;
using Sage.LS1.Messaging.Interfaces;

namespace Sage.LS1.Messaging.Interfaces
{
   public delegate void MessageHandler(string message, object argument);

   public interface IMessageDispatcher
   {
      void RegisterMessageTargetDelegate(string message, object target, string methodName);
      void SendMessage(string message, object argument);
   }
}

namespace Sage.UI.AppShell
{
   /// <summary>
   /// Calls the method that each target registered by name, private or not, taking
   /// (string message, object argument), when its message is sent.
   /// </summary>
   public class MessageDispatcher : IMessageDispatcher
   {
      private readonly List<KeyValuePair<string, MessageHandler>> m_targets = new List<KeyValuePair<string, MessageHandler>>();

      public void RegisterMessageTargetDelegate(string message, object target, string methodName)
      {
         MethodInfo method = null;
         for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
            method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
               null, new Type[] { typeof(string), typeof(object) }, null);
         if (method == null)
            throw new ArgumentException(String.Format("{0} has no method {1}(string, object).", target.GetType(), methodName), "methodName");
         m_targets.Add(new KeyValuePair<string, MessageHandler>(message,
            (MessageHandler)Delegate.CreateDelegate(typeof(MessageHandler), target, method)));
      }

      /// <summary>
      /// A target that fails is logged, and the message still reaches the others.
      /// </summary>
      public void SendMessage(string message, object argument)
      {
         foreach (KeyValuePair<string, MessageHandler> target in m_targets.ToArray())
         {
            if (target.Key != message)
               continue;
            try
            {
               target.Value(message, argument);
            }
            catch (Exception e)
            {
               EventLogger.WriteMessage("MessageDispatcher", String.Format("{0}: {1}", message, e.Message), MessageType.Error);
            }
         }
      }
   }

   public class DataStore
   {
      private readonly Dictionary<string, object> m_data = new Dictionary<string, object>();

      public bool Contains(string key)
      {
         return m_data.ContainsKey(key);
      }

      public object GetData(string key)
      {
         object value;
         return m_data.TryGetValue(key, out value) ? value : null;
      }

      public void SetData(string key, object value)
      {
         m_data[key] = value;
      }
   }

   public interface IAppShell
   {
      string ID { get; }
      DataStore GlobalDataStore { get; }
      IMessageDispatcher LocalMessageDispatcher { get; }
      IMessageDispatcher GlobalMessageDispatcher { get; }
   }

   public class ActiveTaskRegistryChangedArgs : EventArgs
   {
   }

   public delegate void ActiveTaskRegistryChangedHandler(object sender, ActiveTaskRegistryChangedArgs arguments);

   /// <summary>
   /// The tasks running now; RegistryChanged is raised after a task starts or ends.
   /// </summary>
   public class ActiveTaskRegistry
   {
      private readonly List<string> m_tasks = new List<string>();

      public event ActiveTaskRegistryChangedHandler RegistryChanged;

      public int Count
      {
         get { return m_tasks.Count; }
      }

      public void TaskStarted(string taskName)
      {
         m_tasks.Add(taskName);
         RegistryChanged?.Invoke(this, new ActiveTaskRegistryChangedArgs());
      }

      /// <summary>
      /// False when the task was not running.
      /// </summary>
      public bool TaskEnded(string taskName)
      {
         if (!m_tasks.Remove(taskName))
            return false;
         RegistryChanged?.Invoke(this, new ActiveTaskRegistryChangedArgs());
         return true;
      }
   }

   public interface IActiveTaskRegistryProvider
   {
      ActiveTaskRegistry ActiveTaskRegistry { get; }
   }

   public class DesktopShell : IAppShell, IActiveTaskRegistryProvider
   {
      public DesktopShell(string id)
      {
         ID = id;
      }

      public string ID { get; }
      public DataStore GlobalDataStore { get; } = new DataStore();
      public IMessageDispatcher LocalMessageDispatcher { get; } = new MessageDispatcher();
      public IMessageDispatcher GlobalMessageDispatcher { get; } = new MessageDispatcher();
      public ActiveTaskRegistry ActiveTaskRegistry { get; } = new ActiveTaskRegistry();
   }

   public interface ITaskFolderPolicy
   {
      bool ValueForFolder { get; }
   }

   /// <summary>
   /// A task or folder of the desktop. Its state combines the last value of each policy applied
   /// to it: a CanExecutePolicy governs CanExecute; otherwise a true value shows ("Show"), hides
   /// ("Hide"), enables ("Enable") or disables ("Disable") it.
   /// </summary>
   public class DesktopTask
   {
      public DesktopTask(string shortName)
      {
         ShortName = shortName;
      }

      public string ShortName { get; }
      public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
      public Dictionary<BasicPolicy, bool> PolicyValues { get; } = new Dictionary<BasicPolicy, bool>();
      public bool Visible { get; private set; } = true;
      public bool Enabled { get; private set; } = true;
      public bool CanExecute { get; private set; } = true;

      public void SetPolicyValue(BasicPolicy policy, bool value)
      {
         PolicyValues[policy] = value;
         Visible = Enabled = CanExecute = true;
         foreach (KeyValuePair<BasicPolicy, bool> applied in PolicyValues)
         {
            string action = applied.Key.Action;
            if (applied.Key.ElementName == BasePolicy.CanExecutePolicyElementName)
               CanExecute &= applied.Value;
            else if (action == "Show" || action == "Hide")
               Visible &= applied.Value == (action == "Show");
            else if (action == "Enable" || action == "Disable")
               Enabled &= applied.Value == (action == "Enable");
         }
      }
   }

   public abstract class BasePolicy
   {
      public static readonly string CanExecutePolicyElementName = "CanExecutePolicy";
      public static readonly string DefaultPolicyElementName = "TaskPolicy";
   }

   public abstract class BasicPolicy : BasePolicy
   {
      public IAppShell AppShell { get; private set; }
      public DesktopTask Task { get; set; }
      public string Action { get; set; }

      /// <summary>
      /// The element name under which the desktop lists this policy.
      /// </summary>
      public string ElementName
      {
         get { return PolicyElementName; }
      }

      protected virtual string PolicyElementName
      {
         get { return DefaultPolicyElementName; }
      }

      protected IMessageDispatcher LocalMessageDispatcher
      {
         get { return AppShell.LocalMessageDispatcher; }
      }

      protected IMessageDispatcher GlobalMessageDispatcher
      {
         get { return AppShell.GlobalMessageDispatcher; }
      }

      public virtual void DoInitialize(IAppShell appshell)
      {
         AppShell = appshell;
      }

      public virtual void DoInitializeFromXml(IAppShell appshell, string xmlInfo)
      {
         DoInitialize(appshell);
      }

      protected abstract bool PolicyValue();

      public abstract string GetPolicyDescription(bool turnOn);

      public void ApplyTaskPolicy()
      {
         Task.SetPolicyValue(this, PolicyValue());
      }

      protected bool AnyActiveTasks()
      {
         return ((IActiveTaskRegistryProvider)AppShell).ActiveTaskRegistry.Count > 0;
      }

      protected bool TaskHasProperty(string name)
      {
         return Task.Properties.ContainsKey(name);
      }

      protected object TaskPropertyObject(string name)
      {
         object value;
         return Task.Properties.TryGetValue(name, out value) ? value : null;
      }

      protected string TaskPropertyValue(string name)
      {
         return TaskPropertyObject(name) as string;
      }

      protected void SetTaskPropertyValue(string name, string value)
      {
         Task.Properties[name] = value;
      }

      // The shell keeps its data under its own ID followed by the key.
      protected bool AppShellContainsData(string key)
      {
         return AppShell.GlobalDataStore.Contains(AppShell.ID + key);
      }

      protected string AppShellData(string key)
      {
         return AppShell.GlobalDataStore.GetData(AppShell.ID + key) as string;
      }
   }

   public abstract class PolicyAttributeBase
   {
      protected PolicyAttributeBase(string name)
      {
         Name = name;
      }

      public string Name { get; }
      public string Value { get; protected set; }

      /// <summary>
      /// Takes the value from the info element, which is null when the policy has none.
      /// </summary>
      public abstract void Read(XmlElement info);
   }

   public class RequiredPolicyAttribute : PolicyAttributeBase
   {
      public RequiredPolicyAttribute(string name) : base(name)
      {
      }

      public override void Read(XmlElement info)
      {
         if (info == null || !info.HasAttribute(Name))
            throw new ArgumentException(String.Format("The policy info lacks the required attribute {0}.", Name), Name);
         Value = info.GetAttribute(Name);
      }
   }

   public class OptionalPolicyAttribute : PolicyAttributeBase
   {
      private readonly string m_default;

      public OptionalPolicyAttribute(string name) : this(name, String.Empty)
      {
      }

      public OptionalPolicyAttribute(string name, string defaultValue) : base(name)
      {
         m_default = defaultValue;
      }

      public override void Read(XmlElement info)
      {
         Value = info != null && info.HasAttribute(Name) ? info.GetAttribute(Name) : m_default;
      }
   }

   public class PolicyAttributeList : List<PolicyAttributeBase>
   {
      public new int Add(PolicyAttributeBase attribute)
      {
         base.Add(attribute);
         return Count - 1;
      }
   }

   /// <summary>
   /// A policy whose attributes come from its info element, found in the XML info the desktop
   /// hands it.
   /// </summary>
   public abstract class BasicPolicyWithInfo : BasicPolicy
   {
      private readonly string m_infoElement;

      protected BasicPolicyWithInfo(string infoElement)
      {
         m_infoElement = infoElement;
      }

      public PolicyAttributeList AttributeList { get; } = new PolicyAttributeList();

      public override void DoInitializeFromXml(IAppShell appshell, string xmlInfo)
      {
         XmlElement info = null;
         if (!String.IsNullOrEmpty(xmlInfo))
         {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xmlInfo);
            info = document.DocumentElement.Name == m_infoElement
               ? document.DocumentElement : (XmlElement)document.DocumentElement.SelectSingleNode(".//" + m_infoElement);
         }
         foreach (PolicyAttributeBase attribute in AttributeList)
            attribute.Read(info);
         base.DoInitializeFromXml(appshell, xmlInfo);
      }
   }
}
