using System;

namespace Obvilix.Console.Common
{
	[Flags][Serializable] public enum ManagementState
	{
      Unknown   = 0x01,
      Managed   = 0x02,
      /// <summary>
      /// Unmanaged sets two bits (0x0C), so Both is 0x0E; addition equals bitwise OR here because
      /// no bits overlap.
      /// </summary>
      Unmanaged = 0x04 + 0x08,
      Both = Managed + Unmanaged,
      /// <summary>
      /// Either of the two unmanaged bits.
      /// </summary>
      Any = Unmanaged
    }
}
