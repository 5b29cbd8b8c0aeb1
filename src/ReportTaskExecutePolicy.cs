using System;
using System.IO;

using Sage.Activation;
using Sage.UI.AppShell;
using Sage.Xml;
using System.Xml;
using Sage.Business.Reporting;
using Sage.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
	/// <summary>
	/// Allows a report task only while its activity maps to a SQL report whose file exists on disk.
	/// </summary>
	public class ReportTaskExecutePolicy : BasicPolicyWithInfo
	{
		protected static string TASKEXECUTE_INFO_ELEMENT = "DynamicProvider";

		private int _activationTypeIndex = -1; // TypeFactory.ActivationType
		private int _assemblyIndex = -1; // If TypeFactory.ActivationType == DotNet the assembly to load
		private int _typeIndex   = -1;// If TypeFactory.ActivationType == DotNet the type in the assembly to create / If TypeFactory.ActivationType == COM the type of the COM component to create
		private int _codeBaseIndex = -1;// If TypeFactory.ActivationType == DotNet, the codebase of the type in the assembly to create
		private IReportInfoProvider _provider;

		private IReportInfoProvider TaskProvider
		{
			get 
			{
				if ( _provider == null ) 
				{
					string activationType = AttributeList[_activationTypeIndex].Value;
					string assemblyName = AttributeList[_assemblyIndex].Value;
					string typeName = AttributeList[_typeIndex].Value;
					string codeBase = AttributeList[_codeBaseIndex].Value;

					// convert the string representation of the enum 
					// into the actual enum
					ActivationType type = (ActivationType) System.Enum.Parse(typeof(ActivationType), activationType, true );

					if (type == ActivationType.COM) 
					{
						_provider = (IReportInfoProvider) TypeFactory.CreateCOMComponent(typeName);
					} 
					else 
					{
						_provider = (IReportInfoProvider) TypeFactory.CreateDotNetComponent(assemblyName, typeName, codeBase);
					}
				} // if( _provider == null ...
				return _provider;
			}    // get() {...
			set { _provider = value; }  // setter is only use for test
		}

		public ReportTaskExecutePolicy() : base(TASKEXECUTE_INFO_ELEMENT)
		{
			_activationTypeIndex = AttributeList.Add( new RequiredPolicyAttribute("ActivationType"));
			_assemblyIndex = AttributeList.Add( new RequiredPolicyAttribute("Assembly"));
			_typeIndex   = AttributeList.Add( new RequiredPolicyAttribute("Type"));
			_codeBaseIndex  = AttributeList.Add( new RequiredPolicyAttribute("Codebase"));
		}


		protected override bool PolicyValue()
		{
			IReportInfoProvider provider = TaskProvider;
			bool retVal = false;
			if (provider != null)
			{
				// specific to this dynamic task provider
				XmlNode taskData = (XmlNode)GetTaskProp("ExtendedTaskDataNode");
				string appAbbName = XmlHelper.GetRequiredAttribute(taskData, "App");
				string groupPath    = XmlHelper.GetRequiredAttribute(taskData, "GroupPath");
				string title      = XmlHelper.GetRequiredAttribute(taskData, "Title");
				string activity   = XmlHelper.GetRequiredAttribute(taskData, "Activity");

				// The report is looked up by Activity alone; GroupPath and Title are read but not
				// used in the check.
				IReportElementInfoCollection reportCollection = provider.GetReportElements(appAbbName);
				IReportElementInfo report = reportCollection.Find(activity);
				// A missing report and a report of any other kind both give false with a logged
				// error.
				if (report is SQLReportInfo)
				{
					SQLReportInfo rpt = (SQLReportInfo)report;
					if (System.IO.File.Exists(rpt.FilePath))
					{
						retVal = true;
					}
					else
					{
						string msg = String.Format("Report file {0} does not exists.",rpt.FilePath);
						EventLogger.WriteMessage("tsDesktopTaskPolicies", msg, MessageType.Error);
					}
				}
				else
				{
					string msg = String.Format("Report task with activity Id {0} no longer exists in system.",activity);
					EventLogger.WriteMessage("tsDesktopTaskPolicies", msg, MessageType.Error);
				}
			}
			else
			{
				string msg = "Cannot create IReportInfoProvider in ReportTaskExecutePolicy.";
				EventLogger.WriteMessage("tsDesktopTaskPolicies", msg, MessageType.Error);
				throw new ArgumentException(msg);
				
			}

			return retVal;
		}
		
		private object GetTaskProp(string propName)
		{
			object retVal = null;
			if(TaskHasProperty(propName))
			{
				retVal = TaskPropertyObject(propName);
			}
			else
			{
				string msg = String.Format("Cannot find the \"{0}\" property of the Task in ReportTaskExecutePolicy.",propName);
				EventLogger.WriteMessage( "tsDesktopTaskPolicies", msg, MessageType.Error );
				throw new ArgumentException( msg, propName);
			}
			return retVal;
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
