using System;


using Sage.UI.AppShell;

namespace Sage.ApplicationServices.UI.Desktop
{
    public abstract class TaskSecurityBase : BasicPolicyWithInfo, ITaskFolderPolicy
    {
        public static string SECURITY_INFO_ELEMENT = "SecurityInfo";
        public static string SOLUTION_ATTRIBUTE = "Solution";
        public static string FEATURE_ATTRIBUTE = "FeatureID";
        public static string PROGID_ATTRIBUTE = "ProgID";
        public static string ASSEMBLY_ATTRIBUTE = "Assembly";
        public static string TYPE_ATTRIBUTE = "Type";

        string m_solution;
        string m_featureID;
        int m_solutionIdx;
        int m_featureIdx;
        int m_progIDIdx;
        int m_assemblyIdx;
        int m_typeIdx;
        bool m_needsRefreshing = false;

        // The security manager used to make it more efficient.
        private IDesktopSecurity _securityManager;

        public TaskSecurityBase() : base(SECURITY_INFO_ELEMENT)
        {
            m_solutionIdx = this.AttributeList.Add(new OptionalPolicyAttribute(SOLUTION_ATTRIBUTE));
            m_featureIdx = this.AttributeList.Add(new OptionalPolicyAttribute(FEATURE_ATTRIBUTE));
            m_progIDIdx = this.AttributeList.Add(new OptionalPolicyAttribute(PROGID_ATTRIBUTE));
            m_assemblyIdx = this.AttributeList.Add(new OptionalPolicyAttribute(ASSEMBLY_ATTRIBUTE));
            m_typeIdx = this.AttributeList.Add(new OptionalPolicyAttribute(TYPE_ATTRIBUTE));
        }

        public IDesktopSecurity SecurityManager
        {
            get
            {
                // The manager is built on first use and kept for the life of the policy. A ProgID
                // wins over Assembly plus Type, and with neither the shared internal provider is
                // used. Changing these attributes after the first call has no effect.
                if (_securityManager == null)
                {
                    string progId = AttributeList[m_progIDIdx].Value;
                    string assembly = AttributeList[m_assemblyIdx].Value;
                    string type = AttributeList[m_typeIdx].Value;

                    if (progId != null && 0 < progId.Length)
                    {
                        _securityManager = new DesktopSecurityComponent();
                        _securityManager.Initialize(this.AppShell, progId);
                    }
                    else if (assembly != null && 0 < assembly.Length && type != null && 0 < type.Length)
                    {
                        _securityManager = new DesktopSecurityComponent();
                        _securityManager.Initialize(this.AppShell, assembly, type);
                    }
                    else
                    {
                        _securityManager = DefaultSecurityManager.InternalSecurityProvider;
                    }
                }

                return _securityManager;
            }
        }

        public override void DoInitializeFromXml(IAppShell appshell, string xmlInfo)
        {
            DoInitFromXml(true, appshell, xmlInfo);
        }
                           
        protected void DoInitFromXml(bool registerForEvents, IAppShell appshell, string xmlInfo)
        {
            base.DoInitializeFromXml(appshell, xmlInfo);

            this.Solution = AttributeList[m_solutionIdx].Value;
            this.FeatureID = AttributeList[m_featureIdx].Value;

            // This is a pretty bad hack.  I used the type id "6000" to indicate that this is a report
            // and the type id "5000" to indicate that this is an inquiry.
            if (FeatureID != null && FeatureID.StartsWith("6000,") && !FeatureID.EndsWith(".Report"))
            {
                FeatureID += ".Report";
            }

            if (FeatureID != null && FeatureID.StartsWith("5000,") && !FeatureID.EndsWith(".Inq"))
            {
                FeatureID += ".Inq";
            }

            // This makes it easier for folders.xml writers.
            if (this.Action == "Custom")
            {
                // The action 'Custom' in the folders.xml really means to use the user's preferences.
                if (this.SecurityManager.UserPrefersDisabled())
                {
                    this.Action = "Enable";
                }
                else
                {
                    this.Action = "Show";
                }
            }

            if (registerForEvents)
            {
                IActiveTaskRegistryProvider provider = (IActiveTaskRegistryProvider)this.AppShell;
                provider.ActiveTaskRegistry.RegistryChanged += new ActiveTaskRegistryChangedHandler(RegistryChanged);

                // The callback is named by string, so renaming OnSecuritySettingsChanged breaks
                // this registration without a compile error.
                this.SecurityManager.RegisterSecurityChangedDelegate(this, "OnSecuritySettingsChanged");
            }
        }

        protected string FeatureID
        {
            get { return m_featureID; }
            set { m_featureID = value; }
        }

        protected string Solution
        {
            get { return m_solution; }
            set { m_solution = value; }
        }

        protected virtual void OnSecuritySettingsChanged(string xmlTypeDescriptor, object argument)
        {
            // The flag stays set until PolicyValue runs, so a change made while tasks are active
            // is applied on the next registry change that finds no active tasks.
            this.m_needsRefreshing = true;

            // We can refresh right away as long as they don't have any tasks selected.
            if (!AnyActiveTasks())
            {
                ApplyTaskPolicy();
            }
        }

        protected virtual void RegistryChanged(object sender, ActiveTaskRegistryChangedArgs arguments)
        {
            // We only care if someone has changed something that might be relevant, and we only care if
            // the tasks are inactive.  If the tasks are active then we don't restart tasks at possibly
            // inopportune points, so we must wait until they settle down to restart them if needed.
            if (m_needsRefreshing && !AnyActiveTasks())
            {
                this.ApplyTaskPolicy();
            }
        }

        protected void PolicyValueRefreshed()
        {
            m_needsRefreshing = false;
        }

        #region ITaskFolder

        public override string GetPolicyDescription(bool turnOn)
        {
            return turnOn ? DesktopPolicyStrings.TASK_SECURITY_ON : DesktopPolicyStrings.TASK_SECURITY_OFF;
        }

        /// <summary>
        /// Folders take their value from the same check as their tasks, so running it also
        /// refreshes the manager and clears the pending flag.
        /// </summary>
        public bool ValueForFolder
        {
            get { return this.PolicyValue(); }
        }

        #endregion
    }

    public class TaskSecurityPolicy : TaskSecurityBase
    {
        public TaskSecurityPolicy()
        {
        }
        
        protected override bool PolicyValue()
        {
            if ((this.FeatureID == null) || (this.FeatureID == String.Empty))
            {
                // An empty FeatureID is filled from the task and then kept, so later calls reuse
                // the first value found.
                FeatureID = TaskPropertyValue("TimberlineTaskID");
            }

            if ((this.Solution == null) || (this.Solution == String.Empty))
            {
                this.Solution = TaskPropertyValue("AppAbbreviation");
            }

            ushort timberlineID = 0;
            // The ID must be a whole number from 0 to 65535. A value with a suffix, such as
            // "6000,1.Report", or one out of that range makes the conversion throw, and the
            // exception propagates to the caller.
            try 
            { 
                timberlineID = Convert.ToUInt16(this.FeatureID); 
            }
            catch (Exception e)
            {
                string message = "The feature id for a non variable task must be a number (the Timberline task id).";
                throw e;
            }

            // The pending flag is cleared before the check runs. A security change that arrives
            // during the check sets it again and is not lost.
            this.PolicyValueRefreshed();

            // Refresh runs before every query so the answer reflects the latest settings rather
            // than a cached copy.
            this.SecurityManager.Refresh();

            return this.SecurityManager.IsAccessAllowed(this.Solution, timberlineID);
        }
    }

    // This version of the TaskSecurityPolicy allows an attribute
    // to override the property for determining the task ID.
    //
    // <task id="VoucherListTask" assembly="Sage.Timberline.Voucher" 
    //       type="Sage.Timberline.Voucher.ListTask">
    //
    //	   <feature>
    //		   <magic name="InfoForFeatureID" version="1.0">
    //			  <MagicInfo>
    //                <SecurityInfo FeatureID="5201,15" 
    //                      SecurableTaskName="MyTimberlineTaskIDProperty"/>
    //			  </MagicInfo>
    //		   </magic>
    //	   </feature>
    //
    // </task>
    //
    public class DynamicTaskSecurityPolicy : TaskSecurityBase
    {
        static string SecurableTaskName = "SecurableTaskName";

        public DynamicTaskSecurityPolicy()
        {
        }

        /// <summary>
        /// This works like TaskSecurityPolicy, but the feature ID is passed on as a string, so
        /// non-numeric IDs are allowed.
        /// </summary>
        protected override bool PolicyValue()
        {
            if ((this.FeatureID == null) || (this.FeatureID == String.Empty))
            {
                // Perhaps they are using the SecurableTaskName attribute?
                if (TaskHasProperty(SecurableTaskName))
                {
                    this.FeatureID = this.TaskPropertyValue(SecurableTaskName);
                }
                else
                {
                    string message = String.Format(
                        "You must provide a FeatureID policy attribute or provide a {0} property on the task",
                        SecurableTaskName);

                    // This throws on every evaluation until the task gains the property, because
                    // FeatureID stays empty.
                    throw new ArgumentNullException(message);
                }
            }

            if ((this.Solution == null) || (this.Solution == String.Empty))
            {
                this.Solution = TaskPropertyValue("AppAbbreviation");
            }

            this.PolicyValueRefreshed();

            this.SecurityManager.Refresh();

            return this.SecurityManager.IsAccessAllowed(this.Solution, this.FeatureID);
        }
    }

    public class AdminTaskSecurityPolicy : TaskSecurityBase
    {
        public AdminTaskSecurityPolicy()
        {
        }

        protected override bool PolicyValue()
        {
            this.PolicyValueRefreshed();

            this.SecurityManager.Refresh();

            // With security off, every user counts as an administrator. With it on, the user must
            // be logged in and hold the administrator right.
            if (!this.SecurityManager.IsSecurityEnabled())
            {
                return true;
            }
            else
            {
                return (this.SecurityManager.IsAuthenticated() && this.SecurityManager.IsAccessAllowed("XS_ADMINISTRATOR"));
            }
        }
    }

    public class TaskSecurityActive : BasicPolicy
    {
        bool m_needsRefreshing = false;

        public TaskSecurityActive()
        {
        }

        public override void DoInitialize(IAppShell appshell)
        {
            base.DoInitialize (appshell);
            IActiveTaskRegistryProvider provider = (IActiveTaskRegistryProvider) this.AppShell;
            provider.ActiveTaskRegistry.RegistryChanged += new ActiveTaskRegistryChangedHandler(RegistryChanged);

            // This policy always uses the default manager, not a per-attribute one, because it
            // reports whether security as a whole is enabled.
            DefaultSecurityManager.RegisterSecurityChangedDelegate(this, "OnSecuritySettingsChanged");
        }

        protected override bool PolicyValue()
        {
            // The flag is cleared when the value is recomputed, so RegistryChanged ignores later
            // registry changes until the next security change.
            m_needsRefreshing = false;

            DefaultSecurityManager.Refresh();

            return DefaultSecurityManager.IsSecurityEnabled();
        }

        void RegistryChanged(object sender, ActiveTaskRegistryChangedArgs arguments)
        {
            // We only care if someone has changed something that might be relevant, and we only care if
            // the tasks are inactive.  If the tasks are active then we don't restart tasks at possibly
            // inopportune points, so we must wait until they settle down to restart them if needed.
            if (m_needsRefreshing && !AnyActiveTasks())
            {
                this.ApplyTaskPolicy();
            }
        }

        public override string GetPolicyDescription(bool turnOn)
        {
            return turnOn ? DesktopPolicyStrings.SECURITY_ACTIVE_ON : DesktopPolicyStrings.SECURITY_ACTIVE_OFF;
        }

        private void OnSecuritySettingsChanged(string xmlTypeDescriptor, object argument)
        {
            this.m_needsRefreshing = true;

            // We can refresh right away as long as they don't have any tasks selected.
            if (!AnyActiveTasks())
            {
                ApplyTaskPolicy();
            }
        }
    }

    public class UserExistsSecurityPolicy : TaskSecurityBase
    {
        public UserExistsSecurityPolicy()
        {
        }

        protected override bool PolicyValue()
        {
            bool returnValue = true;

            // The check applies only to Hide and Show actions. For any other action the policy is
            // always true and the manager is never refreshed or built.
            if ((this.Action == "Hide") || (this.Action == "Show"))
            {
                this.PolicyValueRefreshed();

                this.SecurityManager.Refresh();

                // With security off there are no logins, so the task stays visible.
                if (this.SecurityManager.IsSecurityEnabled())
                {
                    returnValue = this.SecurityManager.IsAuthenticated();
                }
            }

            return returnValue;
        }
    }
}
