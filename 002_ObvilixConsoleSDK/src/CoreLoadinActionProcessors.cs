using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Runs a core action by calling the agent's method of the action's name; the agent's
    /// ResultCode 0 (or none) is success.
    /// </summary>
    public class CoreAgentActionProcessor : ActionProcessor
    {
        private readonly ActionId m_actionId;

        public CoreAgentActionProcessor(ActionId actionId, INetworkCommunication netComm)
            : base(netComm)
        {
            m_actionId = actionId;
        }

        public override ActionId ActionId
        {
            get { return m_actionId; }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfo)
        {
            ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfo;
            object[] outParams;
            CommunicationResult call;
            try
            {
                call = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo,
                    CoreLoadinConstants.AgentClassPath, m_actionId.ToString(), new object[0], out outParams);
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                // The task processor retries an agent that cannot be reached, or fails it.
                OnAgentCalled(info, false);
                throw;
            }
            OnAgentCalled(info, !call.Failed);
            if (call.Failed)
            {
                info.Done(TaskActionResult.CreateTaskCommunicationResult(call));
                return;
            }
            int resultCode = 0;
            for (int i = 0; null != outParams && i + 2 < outParams.Length; i += 3)
            {
                if ("ResultCode" == (string)outParams[i])
                {
                    resultCode = Convert.ToInt32(outParams[i + 2], CultureInfo.InvariantCulture);
                }
            }
            info.Done(new TaskManagerActionResult(0 == resultCode ? ETaskManagerActionFailureCode.no_failure : ETaskManagerActionFailureCode.failed));
        }

        /// <summary>Called once the agent answered the call, or could not be reached.</summary>
        protected virtual void OnAgentCalled(ActionThreadProcInfo info, bool answered)
        {
        }
    }

    /// <summary>
    /// Checks whether a workstation's agent answers; the console queues it to refresh the
    /// workstations' online state.
    /// </summary>
    public class CheckWksStatusActionProcessor : CoreAgentActionProcessor
    {
        public CheckWksStatusActionProcessor(INetworkCommunication netComm)
            : base(CoreLoadinConstants.checkWksOnlineStatusActionId, netComm)
        {
        }

        /// <summary>
        /// Writes the workstation's online status: online when its agent answered, else offline.
        /// </summary>
        protected override void OnAgentCalled(ActionThreadProcInfo info, bool answered)
        {
            StatusItem online = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Image,
                (int)(answered ? EWksOnlineStatus.Online : EWksOnlineStatus.Offline));
            info.DataStore.UpdateStatus(new WorkstationStatus(info.WorkstationId, new List<StatusItem> { online }));
        }

        /// <summary>The parameters of a new online check task.</summary>
        public static TaskActionParams GetActionParams()
        {
            TaskActionParams actionParams = new TaskActionParams(CoreLoadinConstants.checkWksOnlineStatusActionId);
            actionParams.TaskName = "Check online status";
            return actionParams;
        }
    }

    /// <summary>
    /// Installs the agent on a workstation found by discovery: the push goes to the machine's
    /// address as discovery found it (the Ips item) and to the port the server gives new agents
    /// (the core configuration's WorkstationPort), where the new agent listens.
    /// </summary>
    public class PushAgentActionProcessor : CoreAgentActionProcessor
    {
        private readonly Loadin m_coreLoadin;

        public PushAgentActionProcessor(Loadin coreLoadin, INetworkCommunication netComm)
            : base(CoreLoadinConstants.pushAgentActionId, netComm)
        {
            m_coreLoadin = coreLoadin;
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfo)
        {
            ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfo;
            CoreConfiguration core = m_coreLoadin.ServerConfiguration as CoreConfiguration;
            if (info.ConnectionInfo.WksPortNo <= 0 && null != core)
            {
                info.ConnectionInfo.WksPortNo = core.WorkstationPort;
            }
            if (0 == info.ConnectionInfo.IpAddresses.Count)
            {
                WorkstationStatus status;
                info.DataStore.GetStatusData(new List<WorkstationId> { info.WorkstationId }).Data.TryGetValue(info.WorkstationId, out status);
                StatusItem ips = null == status ? null : status[StatusItemIdConstants.Ips];
                if (null != ips)
                {
                    info.ConnectionInfo.IpAddresses.AddRange(ips.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            base.ProcessActionThreadProc(info);
        }
    }

    /// <summary>
    /// Wakes a workstation by broadcasting the Wake-on-LAN magic packet (six 0xFF bytes, then
    /// the MAC address sixteen times) to UDP port 9 for each of its adapters' MAC addresses.
    /// </summary>
    public class WakeupActionProcessor : ActionProcessor
    {
        private const int WolPort = 9;

        public WakeupActionProcessor(INetworkCommunication netComm)
            : base(netComm)
        {
        }

        public override ActionId ActionId
        {
            get { return CoreLoadinConstants.wakeupActionId; }
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfo)
        {
            ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfo;
            List<byte[]> macs = new List<byte[]>();
            if (null != info.ConnectionInfo)
            {
                foreach (string mac in info.ConnectionInfo.MacAddresses)
                {
                    byte[] bytes = ParseMac(mac);
                    if (null != bytes)
                    {
                        macs.Add(bytes);
                    }
                }
            }
            if (0 == macs.Count)
            {
                info.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.wksAddressUnavailable));
                return;
            }
            try
            {
                using (UdpClient client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    foreach (byte[] mac in macs)
                    {
                        byte[] packet = new byte[6 + 16 * 6];
                        for (int i = 0; i < 6; i++)
                        {
                            packet[i] = 0xFF;
                        }
                        for (int i = 0; i < 16; i++)
                        {
                            Array.Copy(mac, 0, packet, 6 + i * 6, 6);
                        }
                        client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, WolPort));
                    }
                }
                info.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.no_failure));
            }
            catch (SocketException)
            {
                info.Done(new TaskManagerActionResult(ETaskManagerActionFailureCode.wksCommExceptionUnknown));
            }
        }

        /// <summary>Six hex bytes separated by ':' or '-', or null.</summary>
        private static byte[] ParseMac(string mac)
        {
            string[] parts = mac.Split(':', '-');
            if (6 != parts.Length)
            {
                return null;
            }
            byte[] bytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                if (!Byte.TryParse(parts[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
