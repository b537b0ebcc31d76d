using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// IUnknown-based COM interface. The method order must match the native vtable, so members
    /// cannot be reordered.
    /// </summary>
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumWorkItems
    {
        //HRESULT Next([in] ULONG RequestCount, [out] LPWSTR **Names, [out] ULONG *Fetched);
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Next([In] UInt32 RequestCount, out System.IntPtr Names, out UInt32 Fetched);

        //HRESULT Skip([in] ULONG Count);
        void Skip([In] UInt32 Count);

        //HRESULT Reset();
        void Reset();

        //HRESULT Clone([out] IEnumWorkItems **EnumWorkItems)
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems EnumWorkItems);
    }

    [Guid("4086658a-cbbb-11cf-b604-00c04fd8d565"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IProvideTaskPage
    {
        //HRESULT GetPage([in] TASKPAGE tpType,
        //    [in] BOOL fPersistChanges,
        //    [out] HPROPSHEETPAGE* phPage)

        // Gets the specified task page.
        // Parameters: 
        //  tpType:  Type of task page.
        //  fPersistChanges:  If True, page should immediately persist any changes.  If False, parent should call Persist to save changes made to page.
        //  phPage -> HPROPSHEETPAGE: Handle to a page with dialog information.

        void GetPage([In] Int32 tpType, [In] Boolean fPersistChanges, [Out] out IntPtr phPage);
    }

    /// <summary>
    /// These structs use sequential layout, so field order and types fix the native layout and must
    /// not change.
    /// </summary>
    struct Daily
    {
        public ushort DaysInterval;
    }

    struct Weekly
    {
        public ushort WeeksInterval;
        public ushort DaysOfTheWeek;
    }

    /// <summary>
    /// The uint aligns this struct to 4 bytes, so its 6 bytes of fields are padded to 8.
    /// </summary>
    struct MonthlyDate
    {
        public uint Days;
        public ushort Months;
    }
 
    struct MonthlyDOW
    {
        public ushort WhichWeek;
        public ushort DaysOfTheWeek;
        public ushort Months;
    }

    [Flags]
    internal enum PropSheetFlags : uint
    {
        // Top 16 bits are reserved for internal use. Never allocate any flag that
        // uses any of these bits.
        PSH_DEFAULT          = 0x00000000,

        PSH_PROPTITLE        = 0x00000001,
        PSH_USEHICON         = 0x00000002,
        PSH_USEICONID        = 0x00000004,
        PSH_PROPSHEETPAGE    = 0x00000008,
        PSH_WIZARDHASFINISH  = 0x00000010,
        PSH_WIZARD           = 0x00000020,
        PSH_USEPSTARTPAGE    = 0x00000040,
        PSH_NOAPPLYNOW       = 0x00000080,
        PSH_USECALLBACK      = 0x00000100,
        PSH_HASHELP          = 0x00000200,
        PSH_MODELESS         = 0x00000400,
        PSH_RTLREADING       = 0x00000800,
        PSH_WIZARDCONTEXTHELP = 0x00001000,

        PSH_WIZARD97         = 0x01000000,
        PSH_WATERMARK        = 0x00008000,
        PSH_USEHBMWATERMARK  = 0x00010000,  // user pass in a hbmWatermark OR pszbmWatermark
        PSH_USEHPLWATERMARK  = 0x00020000,
        PSH_STRETCHWATERMARK = 0x00040000,    // stretchwatermark also applies for the header
        PSH_HEADER           = 0x00080000,
        PSH_USEHBMHEADER     = 0x00100000,
        PSH_USEPAGELANG      = 0x00200000    // use frame dialog template matched to page
    }

    /// <summary>
    /// This structor represents the property sheet header
    /// It is used in the SheetCallback
    /// </summary>
    internal struct PropSheetHeader
    {
        /// <summary>
        /// Size of the whole structure in bytes
        /// </summary>
        public uint dwSize;

        /// <summary>
        /// Any combination of PropSheetFlags
        /// </summary>
        public uint dwFlags;

        /// <summary>
        /// Parent handle
        /// </summary>
        public IntPtr hwndParent;

        /// <summary>
        /// Instance handle
        /// </summary>
        public IntPtr hInstance;
        
        /// <summary>
        /// Icon handle
        /// </summary>
        public IntPtr hIcon;

        /// <summary>
        /// Caption/title of the property sheet
        /// </summary>
        public string pszCaption;

        /// <summary>
        /// Number of pages
        /// </summary>
        public uint nPages;

        /// <summary>
        /// Start page
        /// </summary>
        public uint nStartPage;
        
        /// <summary>
        /// Pointer to a memory block of HPROPSHEETPAGE structures
        /// </summary>
        public IntPtr phpage;

        /// <summary>
        /// Pointer to a callback procedure of type PropSheetProc
        /// </summary>
        public IntPtr pfnCallback;

        /// <summary>
        /// See above flag and docs
        /// </summary>
        public IntPtr hbmWatermark;

        /// <summary>
        /// Pairs with PSH_USEHPLWATERMARK, as hbmWatermark pairs with PSH_USEHBMWATERMARK.
        /// </summary>
        public IntPtr hplWatermark;

        /// <summary>
        /// See above flag and docs
        /// </summary>
        public IntPtr hbmHeader;
    }

    /// <summary>
    /// All members share offset 0, so this acts as a union: writing one member overwrites the
    /// others. Its size is that of the largest member, MonthlyDate at 8 bytes, against 6 for
    /// MonthlyDOW.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct TriggerTypeData
    {
        [FieldOffset(0)]
        public Daily daily;
        [FieldOffset(0)]
        public Weekly weekly;
        [FieldOffset(0)]
        public MonthlyDate monthlyDate;
        [FieldOffset(0)]
        public MonthlyDOW monthlyDOW;
    }
}
