using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The 007 Deep Freeze load-in: its licence check and its action processors' refusals.
    /// </summary>
    public class DFLoadinTests
    {
        /// <summary>
        /// An agent that records the calls and answers no_failure.
        /// </summary>
        private class Agent : INetworkCommunication
        {
            public readonly List<string> Calls = new List<string>();

            public CommunicationResult InvokeRemoteMethod(WorkstationId workstationId, ConnectionInfo connectionInfo, string classPath, string methodName, object[] inParams, out object[] outParams)
            {
                Calls.Add(methodName);
                outParams = new object[] { "ResultCode", "int", (int)DFLoadinActionFailureCode.no_failure };
                return new CommunicationResult();
            }

            public object RetrieveParamValue(object[] parameters, string name)
            {
                return parameters[Array.IndexOf(parameters, name) + 2];
            }
        }

        private static TaskActionResult Run(string actionName, Agent agent)
        {
            DeepFreezeLoadIn l_Loadin = new DeepFreezeLoadIn(CultureInfo.InvariantCulture, false);
            ((IActionHandler)l_Loadin).Initialize(CultureInfo.InvariantCulture, agent);
            ActionId l_Action = new ActionId(DeepFreezeLoadIn.ProductId, actionName);
            using (DataStoreAccessServer l_Store = new DataStoreAccessServer(false))
            {
                ActionThreadProcInfo l_Info = new ActionThreadProcInfo(new WorkstationId(Guid.NewGuid().ToString()),
                    new TaskActionParams(l_Action), l_Store, new AutoResetEvent(false));
                ((IActionHandler)l_Loadin).GetActionProcessor(l_Action).ProcessActionThreadProc(l_Info);
                return l_Info.ThreadProcResult;
            }
        }

        [Fact]
        public void NoLicenceKeyIsValidWithoutTheLicenceLibrary()
        {
            ObvilixLicenseHelper l_Helper = new ObvilixLicenseHelper("ABCDE-FGHIJ-KLMNO", 1, 0, "DSE", (long)DateTime.Now.ToOADate(), 1);
            Lic_LicenseKeyType l_Type = Lic_LicenseKeyType.Lic_LT_None;
            string l_Expiry = "";
            bool l_Expired = false;

            Assert.False(l_Helper.IsValidLicense(ref l_Type, ref l_Expiry, ref l_Expired));
            Assert.Equal(Lic_LicenseKeyType.Lic_LT_Eval, l_Helper.GetLicenseType());
        }

        [Fact]
        public void UninstallAndUpgradeRefuseAWorkstationWithoutDeepFreezeAndCallNoAgent()
        {
            Agent l_Agent = new Agent();

            TaskActionResult l_Uninstall = Run("UninstallWksDFClient", l_Agent);
            TaskActionResult l_Upgrade = Run("UpgradeWksDFClient", l_Agent);

            Assert.Equal((int)DFLoadinActionFailureCode.DFNotInstalledOnWorkstaion, l_Uninstall.ResultCode);
            Assert.Equal((int)DFLoadinActionFailureCode.DFUpgradeNotInstalledOnWks, l_Upgrade.ResultCode);
            Assert.False(l_Upgrade.Succeeded);
            Assert.Empty(l_Agent.Calls);
        }
    }
}
