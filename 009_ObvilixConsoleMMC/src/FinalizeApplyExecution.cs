/*
 * Waits, after setup is applied, for the core server to report that it is online, polling its
 * status every five seconds for up to sixty seconds. The step always returns true, so a timeout
 * shows up only in the trace.
 */
using System;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Operation to finalize Setup
    /// </summary>
    class FinalizeApplyExecution : SetupPageExecution
    {
        TimeSpan ReconnectTimeout { get { return TimeSpan.FromSeconds(60); } }
        TimeSpan RetryWait { get { return TimeSpan.FromSeconds(5); } }
        CoreServerNode ServerNode
        {
            get { return SetupPage.Setup.CoreSrvNode; }
        }
        Tracing m_Tracer = new Tracing("CoreSetup", "FinalizeApplyExecution");

        public FinalizeApplyExecution(CoreSetupStateBase page) 
            : base(page)
        {
            Text = ConsoleResourceMgr.GetString("tag_coresetup_finalize");
        }

        public override bool ApplySettings()
        {
            var finishTime = DateTime.Now + ReconnectTimeout;
            bool serverIsOnline = ServerNode.CoreService.ServerStatus.IsOnline;
            m_Tracer.Trace("Waiting for Core to come online");
            // The deadline is checked only before each sleep, so the last poll can happen up to
            // one RetryWait after it; for example, a check at 59 s sleeps until 64 s.
            while (!serverIsOnline && DateTime.Now < finishTime)
            {
                Thread.Sleep(RetryWait);
                serverIsOnline = ServerNode.CoreService.ServerStatus.IsOnline;
                m_Tracer.Trace(string.Format("Is server online: {0}", serverIsOnline));
            }
            return true;
        }
    }
}
