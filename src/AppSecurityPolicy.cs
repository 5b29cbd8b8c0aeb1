using Sage.Diagnostics;

namespace Sage.ApplicationServices.UI.Desktop
{
	/// <summary>
	/// Applies security only to Hide and Show actions; any other action is always allowed.
	/// </summary>
	public class AppSecurityPolicy : TaskSecurityBase
   {
		public AppSecurityPolicy()
		{
		}

      protected override bool PolicyValue()
      {
         bool allow = true;
			
         if (Action == "Hide" || Action == "Show") {
			
            // this is a global policy, Solution must be present in the policy info
            ArgumentValidator.ValidateNonEmptyString(Solution, "Solution", "AppSecurityPolicy");

            // allow Task Policy to update its property list if needed
            PolicyValueRefreshed();
            
            SecurityManager.Refresh();
            allow = SecurityManager.IsAccessAllowed(Solution);
         }

         return allow;
      }
   }
}
