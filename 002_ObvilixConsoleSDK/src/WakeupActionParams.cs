using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A wake-up task: the core load-in's Wake-on-LAN action.
    /// </summary>
    [Serializable]
    public class WakeupActionParams : TaskActionParams
    {
        public WakeupActionParams(ActionId actionId)
            : base(actionId)
        {
            TaskName = Obvilix.Console.Common.ConsoleResourceMgr.GetString("tag_wlv_TaskNameWakeup");
        }

        public WakeupActionParams(WakeupActionParams src)
            : base(src)
        {
        }

        public override TaskActionParams Clone()
        {
            return new WakeupActionParams(this);
        }
    }
}
