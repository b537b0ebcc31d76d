/*
 * Defines the structs that the native license library reads and fills by reference: the product to
 * check, and the decoded license with its key type, expiry and order details, plus the key type
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvilix.Console.MMC
{
    public struct Lic_LicenseInfo
    {
        public Lic_LicenseKeyType licenseKeyType;
        public Lic_ProductInfo supportedProduct;
        public int expiryDate;
        public ushort expiryDays;
        public Lic_OrderInfo orderInfo;
        /// <summary>
        /// Marshalled inline as a 5-char buffer, so at most 4 chars plus the terminator fit,
        /// matching LIC_PRODUCTSPECIFICDATA_MAXSIZE.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 5)]
        public string productSpecificData;
    }

    // Enum for LicenseKeyType
    public enum Lic_LicenseKeyType : uint
    {
        /// <summary>
        /// First and Last are aliases for 0 and 6, bounding the range of real key types.
        /// </summary>
        Lic_LT_First = Lic_LT_None,
        Lic_LT_None = 0,
        Lic_LT_Standard,
        Lic_LT_Eval,
        Lic_LT_NotForResale,
        Lic_LT_Subscription,
        Lic_LT_Subscription_Eval,
        Lic_LT_Subscription_NotForReseal,
        Lic_LT_Last = Lic_LT_Subscription_NotForReseal,
    };
    [StructLayout(LayoutKind.Sequential)]
    public struct Lic_OrderInfo
    {
        public int recipientId;
        public byte regionCode;
        public UInt32 orderNumber;
    };

    //   LIC_PRODUCTCODE_MAXLEN is the maximum length of ProductCode not including the string terminator

    [StructLayout(LayoutKind.Sequential)]
    public struct Lic_ProductInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string productCode;
        public byte majorVersion;
        public byte minorVersion;
    }
}
