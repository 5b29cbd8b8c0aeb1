using System;

using Sage.Activation;
using Sage.UI.AppShell;
using Sage.Xml;

namespace Sage.ApplicationServices.UI.Desktop
{
	/// <summary>
	/// Allows a task to run only while its dynamic provider still lists a task with the same short
	/// name.
	/// </summary>
	public class DynamicTaskExecutePolicy : BasicPolicyWithInfo
   {
      protected static string TASKEXECUTE_INFO_ELEMENT = "DynamicProvider";

      private int m_activationTypeIdx = -1; // TypeFactory.ActivationType
      private int m_assemblyIdx = -1; // If TypeFactory.ActivationType == DotNet the assembly to load
      private int m_typeIdx   = -1;// If TypeFactory.ActivationType == DotNet the type in the assembly to create / If TypeFactory.ActivationType == COM the type of the COM component to create
      private int m_codebaseIdx = -1;// If TypeFactory.ActivationType == DotNet, the codebase of the type in the assembly to create
      private ITaskInfoProvider m_provider;

      private ITaskInfoProvider TaskProvider
      {
         get {
            // The provider is created once from the attributes and then reused.
            if ( m_provider == null ) {
               string activationType = AttributeList[m_activationTypeIdx].Value;
               string assemblyName = AttributeList[m_assemblyIdx].Value;
               string typeName = AttributeList[m_typeIdx].Value;
               string codeBase = AttributeList[m_codebaseIdx].Value;

               // convert the string representation of the enum 
               // into the actual enum
               ActivationType type = (ActivationType) System.Enum.Parse(typeof(ActivationType), activationType, true );

               if (type == ActivationType.COM) {
                  m_provider = (ITaskInfoProvider)TypeFactory.CreateCOMComponent(typeName);
               } 
               else {
                  // The codebase is optional; when it is missing or empty the assembly is loaded
                  // without one.
                  if (codeBase != null && codeBase.Length > 0)
                     m_provider = (ITaskInfoProvider)TypeFactory.CreateDotNetComponent(assemblyName, typeName, codeBase);
                  else
                     m_provider = (ITaskInfoProvider)TypeFactory.CreateDotNetComponent(assemblyName, typeName);
               }
            } // if( m_provider == null ...
            // Initialize runs on every get, including when the provider was reused or set
            // directly.
            m_provider.Initialize(AppShell);
            return m_provider;
         }    // get() {...
         set { m_provider = value; }  // setter is only use for test
      }

      public DynamicTaskExecutePolicy() : base(TASKEXECUTE_INFO_ELEMENT)
      {
         m_activationTypeIdx  = AttributeList.Add( new RequiredPolicyAttribute("ActivationType"));
         m_assemblyIdx        = AttributeList.Add( new OptionalPolicyAttribute("Assembly"));
         m_typeIdx            = AttributeList.Add( new RequiredPolicyAttribute("Type"));
         m_codebaseIdx        = AttributeList.Add( new OptionalPolicyAttribute("Codebase"));
      }

      /// <summary>
      /// Builds a fresh task list on every call, so each evaluation reloads from the provider.
      /// </summary>
      private bool TaskStillExists
      {
         get
         {
            TaskInfoList taskInfoList = new TaskInfoList();

            TaskProvider.Load(taskInfoList);       

            return TaskInList(taskInfoList.TaskList);
         }
      }

      private bool TaskInList(System.Collections.IList taskList)
      {
         bool found = false;

         foreach (ITaskInfo task in taskList)
         {
            if (task.TaskName == Task.ShortName)
            {
               // The stored TimberlineTaskID is brought up to date when the provider reports a
               // different ID for the same task.
               if (TaskHasProperty("TimberlineTaskID"))
               {
                  string current = TaskPropertyValue("TimberlineTaskID");
                  string new_id = Convert.ToString(task.TimberlineTaskID);
                  if (current != new_id)
                     SetTaskPropertyValue("TimberlineTaskID", new_id);
               }                                
               found = true;
               break;
            }
         }

         return found;
      }

      protected override bool PolicyValue()
      {
         return TaskStillExists;
      }

      public override string GetPolicyDescription(bool turnOn)
      {
         if (turnOn)
            return "the task exists";

         return "task no longer exists";
      }

      /// <summary>
      /// Policy element name for this policy when it is listed.  Return "CanExecutePolicy" to show
      /// that this policy is CanExecutePolicy.
      /// </summary>
      protected override string PolicyElementName
      {
         get
         {
            return BasePolicy.CanExecutePolicyElementName;
         }
      }
   }
}
