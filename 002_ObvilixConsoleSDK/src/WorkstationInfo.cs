using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A workstation's id together with the name it is shown by.
    /// </summary>
    [Serializable]
    public class WorkstationInfo
    {
        public WorkstationInfo(WorkstationId id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public WorkstationId Id { get; private set; }

        public string DisplayName { get; private set; }
    }
}
