using System;
using Sage.Activation;
using Sage.UI.AppShell;
using Sage.Xml;
using System.Xml;
using Sage.Business.Reporting;
using Sage.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
	/// <summary>
	/// Allows an inquiry menu task only while its design is found for the task's App, SubMenu and
	/// Title.
	/// </summary>
	public class InqMnuTaskExecutePolicy : BasicPolicyWithInfo
	{
		protected static string TASKEXECUTE_INFO_ELEMENT = "DynamicProvider";

		private int _activationTypeIndex = -1; // TypeFactory.ActivationType
		private int _assemblyIndex = -1; // If TypeFactory.ActivationType == DotNet the assembly to load
		private int _typeIndex   = -1;// If TypeFactory.ActivationType == DotNet the type in the assembly to create / If TypeFactory.ActivationType == COM the type of the COM component to create
		private int _codeBaseIndex = -1;// If TypeFactory.ActivationType == DotNet, the codebase of the type in the assembly to create
		private IDesignInfoProvider _provider;

		private IDesignInfoProvider TaskProvider
		{
			get 
			{
				// The provider is created once and reused; unlike DynamicTaskExecutePolicy, it is
				// not initialized here.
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
						_provider = (IDesignInfoProvider) TypeFactory.CreateCOMComponent(typeName);
					} 
					else 
					{
						// The codebase is always passed, since this policy makes every attribute
						// required.
						_provider = (IDesignInfoProvider) TypeFactory.CreateDotNetComponent(assemblyName, typeName, codeBase);
					}
				} // if( _provider == null ...
				return _provider;
			}    // get() {...
			set { _provider = value; }  // setter is only use for test
		}

		public InqMnuTaskExecutePolicy() : base(TASKEXECUTE_INFO_ELEMENT)
		{
			_activationTypeIndex = AttributeList.Add( new RequiredPolicyAttribute("ActivationType"));
			_assemblyIndex = AttributeList.Add( new RequiredPolicyAttribute("Assembly"));
			_typeIndex   = AttributeList.Add( new RequiredPolicyAttribute("Type"));
			_codeBaseIndex  = AttributeList.Add( new RequiredPolicyAttribute("Codebase"));
		}


		protected override bool PolicyValue()
		{
			IDesignInfoProvider provider = TaskProvider;
			bool retVal = false;
			if (provider != null)
			{
				// specific to this dynamic task provider
				XmlNode taskData = (XmlNode)GetTaskProp("ExtendedTaskDataNode");
				string appAbbName = XmlHelper.GetRequiredAttribute(taskData, "App");
				string subMenu    = XmlHelper.GetRequiredAttribute(taskData, "SubMenu");
				string title      = XmlHelper.GetRequiredAttribute(taskData, "Title");

				// Without the application's user file the result stays false and nothing is
				// logged.
				if (provider.UserFileExists(appAbbName))
				{
					IDesignInfoCollection designCollection = provider.DesignsFromAppAbbreviation(appAbbName);
					IDesignInfo design;
					retVal = designCollection.Find(subMenu, title, out design);
				}
			}
			else
			{
				string msg = "Cannot create IDesignInfoProvider in InqMnuTaskExecutePolicy.";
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
				string msg = String.Format("Cannot find the \"{0}\" property of the Task in InqMnuTaskExecutePolicy.",propName);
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
