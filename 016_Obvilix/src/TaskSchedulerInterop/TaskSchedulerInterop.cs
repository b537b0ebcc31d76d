using System;
using System.Management;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    internal class PropertySheetDisplay
    {
        // Invokes the scheduler COM object's property page dialog box.
        [DllImport("comctl32.dll")]
        public static extern int PropertySheet([In][MarshalAs(UnmanagedType.Struct)]ref PropSheetHeader psh);

    }


    /// <summary>
    /// Memory management for COM allocated memory
    /// </summary>
    internal class CoTaskMem
    {
        /// <summary>
        /// Shortcut to associate a string with a pointer to a COM allocated string (LPWSTR)
        /// </summary>
        /// <param name="lpwstr">Pointer to a COM allocated string (result of calls to other functions)</param>
        /// <returns>A string associated with the pointer</returns>
        public static string LPWStrToString(IntPtr lpwstr)
        {
            // The string is copied before the COM memory is freed. The caller's pointer is invalid
            // after this call, and a zero pointer yields null.
            string s = Marshal.PtrToStringUni(lpwstr);
            Marshal.FreeCoTaskMem(lpwstr);
            return s;
        }
    }

}
