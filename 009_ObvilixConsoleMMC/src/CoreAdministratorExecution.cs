/*
 * Runs the membership-database step of core setup. ApplySettings collects the identifiers of the
 * core's default privilege groups and passes them to the core service to initialize its security
 * database. The administrator name, password and optional authentication info are passed along
 * with them. The step succeeds only when the service reports Success.
 */
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	public class CoreAdministratorExecution:SetupPageExecution
	{
		#region Properties

        Tracing m_Tracer = new Tracing("CoreSetup", "CoreAdministratorExecution");

		private CoreServiceClient CoreClient
		{
			get;
			set;
		}

		private AuthenticationInfo AdminAuthInfo
		{
			get;
			set;
		}
        private string m_CoreAdminName;
        private string m_Password;

		#endregion

		#region Constructor
		/// <summary>
		/// adminAuthInfo defaults to null and is handed unchanged to the database call.
		/// </summary>
		public CoreAdministratorExecution(CoreSetupStateBase page,string coreAdminName,string password,CoreServiceClient coreClient, AuthenticationInfo adminAuthInfo = null)
			: base(page)
		{
			this.CoreClient = coreClient;
			this.m_CoreAdminName = coreAdminName;
			this.m_Password = password;
			this.AdminAuthInfo = adminAuthInfo;
        	this.Text = ("Configure Obvilix Membership Database");
		}
		#endregion

		public override bool ApplySettings()
		{
			// Build lists of default privilege groups
            IList<PrivilegeGroup> defaultPrivilegeGroups = this.CoreClient.LoadinManager.CoreLoadin.DefaultPrivilegeGroups;
			List<string> coreRoles = new List<string>();
            // Identifiers keep the order of DefaultPrivilegeGroups; an empty group list sends an
            // empty role list.
            foreach (PrivilegeGroup privilegeGroup in defaultPrivilegeGroups)
            {
                coreRoles.Add(privilegeGroup.Identifier);
            }
            bool bSuccess = this.CreateMembershipDatabase(coreRoles);
            if (!bSuccess)
            {
                m_Tracer.Error("Could not create a membership database.");
                return (false);
            }

            return (bSuccess);
		}
        private bool CreateMembershipDatabase(IEnumerable<string> coreRoles)
        {
            // Begin and End are called back to back, so this blocks until the service finishes.
            // The fixed role string is passed as given beside the admin credentials.
            var result = this.CoreClient.DatabaseManager.BeginInitializeSecurityDatabase(coreRoles.ToList(), "{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", this.m_CoreAdminName, this.m_Password, null, AdminAuthInfo);
            InitializeDatabaseResult dbResult = this.CoreClient.DatabaseManager.EndInitializeSecurityDatabase(result);
            this.m_Tracer.Trace("Initialize security database result: " + dbResult.ToString());
            // The result is traced first, and any value other than Success makes the step fail.
            return dbResult == InitializeDatabaseResult.Success;
        }

	}
}
