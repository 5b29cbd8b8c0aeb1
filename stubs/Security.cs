// Plain stand-in for the desktop's security system, a sign-in service: one system for the
// machine, answering from its settings. A right is a solution ("AP"), a task or feature of it
// ("AP:105", "AP:6000,1.Report") or a role ("XS_ADMINISTRATOR"); everything is allowed while
// security is off.
using System.Collections.Generic;
using Sage.Activation;

namespace Sage.UI.AppShell
{
   public interface IDesktopSecurity
   {
      void Initialize(IAppShell appShell, string progId);
      void Initialize(IAppShell appShell, string assembly, string type);
      void Refresh();
      bool UserPrefersDisabled();
      bool IsSecurityEnabled();
      bool IsAuthenticated();
      bool IsAccessAllowed(string solution);
      bool IsAccessAllowed(string solution, ushort taskID);
      bool IsAccessAllowed(string solution, string featureID);
      void RegisterSecurityChangedDelegate(object target, string methodName);
   }

   public class SecuritySystem : IDesktopSecurity
   {
      private static readonly string SETTINGS_CHANGED = "SecuritySettingsChanged";
      private static readonly MessageDispatcher s_targets = new MessageDispatcher();

      public static bool Enabled { get; set; }
      public static bool LoggedIn { get; set; }
      public static bool PrefersDisabled { get; set; }
      public static HashSet<string> Rights { get; } = new HashSet<string>();

      /// <summary>
      /// Tells every registered target that the settings have changed.
      /// </summary>
      public static void SettingsChanged()
      {
         s_targets.SendMessage(SETTINGS_CHANGED, null);
      }

      public void Initialize(IAppShell appShell, string progId)
      {
      }

      public void Initialize(IAppShell appShell, string assembly, string type)
      {
      }

      // The settings are read as they are at each call, so there is nothing to reload.
      public void Refresh()
      {
      }

      public bool UserPrefersDisabled()
      {
         return PrefersDisabled;
      }

      public bool IsSecurityEnabled()
      {
         return Enabled;
      }

      public bool IsAuthenticated()
      {
         return LoggedIn;
      }

      public bool IsAccessAllowed(string solution)
      {
         return !Enabled || (LoggedIn && Rights.Contains(solution));
      }

      public bool IsAccessAllowed(string solution, ushort taskID)
      {
         return IsAccessAllowed(solution + ":" + taskID);
      }

      public bool IsAccessAllowed(string solution, string featureID)
      {
         return IsAccessAllowed(solution + ":" + featureID);
      }

      public void RegisterSecurityChangedDelegate(object target, string methodName)
      {
         s_targets.RegisterMessageTargetDelegate(SETTINGS_CHANGED, target, methodName);
      }
   }

   public static class DefaultSecurityManager
   {
      public static IDesktopSecurity InternalSecurityProvider { get; } = new SecuritySystem();

      public static void Refresh()
      {
         InternalSecurityProvider.Refresh();
      }

      public static bool IsSecurityEnabled()
      {
         return InternalSecurityProvider.IsSecurityEnabled();
      }

      public static void RegisterSecurityChangedDelegate(object target, string methodName)
      {
         InternalSecurityProvider.RegisterSecurityChangedDelegate(target, methodName);
      }
   }

   /// <summary>
   /// Hands each call on to the security provider that a ProgID, or an assembly and a type, name.
   /// </summary>
   public class DesktopSecurityComponent : IDesktopSecurity
   {
      private IDesktopSecurity m_provider;

      public void Initialize(IAppShell appShell, string progId)
      {
         m_provider = (IDesktopSecurity)TypeFactory.CreateCOMComponent(progId);
         m_provider.Initialize(appShell, progId);
      }

      public void Initialize(IAppShell appShell, string assembly, string type)
      {
         m_provider = (IDesktopSecurity)TypeFactory.CreateDotNetComponent(assembly, type);
         m_provider.Initialize(appShell, assembly, type);
      }

      public void Refresh() { m_provider.Refresh(); }
      public bool UserPrefersDisabled() { return m_provider.UserPrefersDisabled(); }
      public bool IsSecurityEnabled() { return m_provider.IsSecurityEnabled(); }
      public bool IsAuthenticated() { return m_provider.IsAuthenticated(); }
      public bool IsAccessAllowed(string solution) { return m_provider.IsAccessAllowed(solution); }
      public bool IsAccessAllowed(string solution, ushort taskID) { return m_provider.IsAccessAllowed(solution, taskID); }
      public bool IsAccessAllowed(string solution, string featureID) { return m_provider.IsAccessAllowed(solution, featureID); }
      public void RegisterSecurityChangedDelegate(object target, string methodName) { m_provider.RegisterSecurityChangedDelegate(target, methodName); }
   }
}
