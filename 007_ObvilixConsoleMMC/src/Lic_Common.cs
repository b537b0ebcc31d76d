using System;

namespace Obvilix.Console.MMC
{
    #region "enum's"    
    /// <summary>
    /// Defines the validation result
    /// </summary>
    public enum Lic_ValidationResult
    {
        /// <summary>
        /// Success
        /// </summary>
        Lic_VR_Success,
        /// <summary>
        /// Internal Error
        /// </summary>
        Lic_VR_InternalError,
        /// <summary>
        /// Invalid Parameters
        /// </summary>
        Lic_VR_InvalidParameters,
        /// <summary>
        /// License could not be decoded
        /// </summary>
        Lic_VR_LicenseUndecodable,
        /// <summary>
        /// Embedded product code within the license does not match what the license library expects
        /// </summary>
        Lic_VR_ProductCodeMismatch,
        /// <summary>
        /// Product version number within the license does not match what the license library expects
        /// </summary>
        Lic_VR_ProductVersionMismatch,
        /// <summary>
        /// Embedded expiry date within the license exceeded
        /// </summary>
        Lic_VR_LicenseExpired,
        /// <summary>
        /// License key type could not be determined from the license
        /// </summary>
        Lic_VR_LicenseKeyTypeWasNone,
        /// <summary>
        /// License key type retrieved from the license key was out of range
        /// </summary>
        Lic_VR_LicenseKeyTypeOutOfRange,
        /// <summary>
        /// Product supported flag could not be retrieved from the license key
        /// </summary>
        Lic_VR_ProductSupportedWasNone,
        /// <summary>
        /// Product version supplied to the validation function was required, but none was supplied
        /// </summary>
        Lic_VR_ProductVersionRequired,
        /// <summary>
        /// Product version supplied to the validation function was not required, but one was supplied
        /// </summary>
        Lic_VR_ProductVersionNotRequired,
        /// <summary>
        /// Expiry date supplied to the validation function was required, but none was supplied
        /// </summary>
        Lic_VR_ExpiryDateRequired,
        /// <summary>
        /// Expiry date supplied to the validation function was not required, but one was supplied
        /// </summary>
        Lic_VR_ExpiryDateNotRequired,
        /// <summary>
        /// Expiry days supplied to the validation function was required, but none was supplied
        /// </summary>
        Lic_VR_ExpiryDaysRequired,
        /// <summary>
        /// Expiry days supplied to the validation function was not required, but one was supplied
        /// </summary>
        Lic_VR_ExpiryDaysNotRequired,
        /// <summary>
        /// Region code retrieved from the license could did not match the one supplied to the validation function
        /// </summary>
        Lic_VR_RegionCodeOutOfRange,
        /// <summary>
        /// Order number retrieved from the license could did not match the one supplied to the validation function
        /// </summary>
        Lic_VR_OrderNumberOutOfRange
    }
   
    /// <summary>
    /// Defines the OS Bits 
    /// </summary>
    public enum OsBits
    {
        /// <summary>
        /// 32 Bit OS 
        /// </summary>
        [System.ComponentModel.Description("32 Bit OS")]
        Bit32 = 2166,
        /// <summary>
        /// 64 bit OS 
        /// </summary>
        [System.ComponentModel.Description("64 bit OS")]
        Bit64 = 2167,
        /// <summary>
        /// Invalid OS Bits
        /// </summary>
        [System.ComponentModel.Description("Invalid OS Bits")]
        InvalidOSBits = -2121
    }

     /// <summary>
    /// Defines the OS Type 
    /// </summary>
    public enum OsType
    {
        /// <summary>
        /// Windows XP 
        /// </summary>
        [System.ComponentModel.Description("Windows XP")]
        WinXp = 1896,
        /// <summary>
        /// Windows Vista 
        /// </summary>
        [System.ComponentModel.Description("Windows Vista")]
        WinVista = 1897,
        /// <summary>
        /// Windows Server 2003 
        /// </summary>
        [System.ComponentModel.Description("Windows Server 2003")]
        WinServer2003 = 1898,
        /// <summary>
        /// Windows Server 2008 
        /// </summary>
        [System.ComponentModel.Description("Windows Server 2008")]
        WinServer2008 = 1899,
        /// <summary>
        /// Windows 2000 
        /// </summary>
        [System.ComponentModel.Description("Windows 2000")]
        Win2K = 1900,
        /// <summary>
        /// Windows 7 RC1 
        /// </summary>
        [System.ComponentModel.Description("Windows 7RC1")]
        Win7RC1 = 1901,
        
        /// <summary>
        /// Windows 7 release build, distinct from Win7RC1 above; the Description text is what users
        /// see, and the numeric value identifies the edition, so reusing or renumbering 1902 would
        /// merge two editions in any stored or exchanged value.
        /// </summary>
        [System.ComponentModel.Description("Windows 7")]
        Win7 = 1902,

        /// <summary>
        /// Windows Server 2008 R2 takes the next value after Win7 rather than sitting beside
        /// WinServer2008; the values run consecutively from 1896 to 1903, so a new edition needs a
        /// fresh number outside that run to avoid colliding with an existing one.
        /// </summary>
        [System.ComponentModel.Description("Windows Server 2008R2")]
        WinServer2008R2 = 1903,

        /// <summary>
        /// Invalid OS Type
        /// </summary>
        [System.ComponentModel.Description("Invalid OS Type")]
        InvalidOSType = -9191

    }


    #endregion
}
