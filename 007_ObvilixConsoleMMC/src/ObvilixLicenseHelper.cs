/*
 * Checks one license key against a product through two native entry points, marshalling the key as
 * a zero-terminated ASCII char array. The constructor fixes every input. The public checks call a
 * private wrapper that rejects a blank key or product code with Lic_VR_InvalidParameters, then
 * read the Lic_LicenseInfo the native call fills. Exceptions inside the wrappers are traced and
 * swallowed, so callers see only the default result. No method changes the stored fields, so the
 * checks can run in any order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Wraps license checks for one product key done by the native ObvilixLicenseHelper library;
    /// every check rebuilds the product info from the values fixed at construction.
    /// </summary>
    public class ObvilixLicenseHelper
    {
        private Obvilix.Console.Common.Tracing m_Tracer;
        
        /// <summary>
        /// These match the SizeConst values in Lic_ProductInfo and Lic_LicenseInfo, which each add
        /// one slot for the terminator (4 and 5).
        /// </summary>
        public const int LIC_PRODUCTCODE_MAXLEN = 3;
        public const int LIC_PRODUCTSPECIFICDATA_MAXSIZE = 4;     
        public const int LIC_LICENSEKEY_MAXSIZE = 45;

        string m_strLicenseKey;
        string m_strProdTypeCode;

        byte m_byteMajVer; 
        byte m_byteMinVer; 
        long m_i64InstallDate;
        byte m_byteProductsSize;
        
        /// <summary>
        /// CharSet.Ansi marshals each char of the key array as one byte. The verdict comes back as
        /// Lic_ValidationResult, and the license struct is filled by ref.
        /// </summary>
        [DllImport("ObvilixLicenseHelper.dll",
                       CharSet = CharSet.Ansi)]
        public static extern Lic_ValidationResult ValidateLicense(Char[] i_plicense,
                                      ref Lic_ProductInfo i_licProductInfo,
                                         byte i_nsupportedProductsSize,
                                         Int64 i_iinstallDate,
                                         ref Lic_LicenseInfo  o_pByteArrLicInfo);
         
        /// <summary>
        /// Takes the same inputs as ValidateLicense plus a string passed in and out as a BSTR. The
        /// wrapper below passes the expiry-date string here, so its prior content is sent and then
        /// replaced by what comes back.
        /// </summary>
        [DllImport("ObvilixLicenseHelper.dll")]
        public static extern Lic_ValidationResult ValidateLicenseAndGetExpiryDate(Char[] i_plicense,
                                                                                   ref Lic_ProductInfo  i_licProductInfo,
                                                                                   byte i_nsupportedProductsSize,
                                                                                   Int64 i_iinstallDate,
                                                                                   ref Lic_LicenseInfo  o_pByteArrLicInfo, 
                                                                                   [In, Out, MarshalAs(UnmanagedType.BStr)]
                                                                                   ref  String o_strExecutableList);


        /// <summary>
        /// Only stores its arguments. A blank key or product code surfaces later, when a check
        /// returns Lic_VR_InvalidParameters.
        /// </summary>
        public ObvilixLicenseHelper(string i_strLicenseKey, byte i_byteMajVer, byte i_byteMinVer, string i_strProdTypeCode, Int64 i_i64InstallDate, byte i_byteProductsSize)
        {
            m_Tracer = new Obvilix.Console.Common.Tracing("DFLoadinConstants.tagProduct", "DFLicenseHelper ");
            m_strLicenseKey = i_strLicenseKey;
            m_strProdTypeCode = i_strProdTypeCode;
            m_byteMajVer = i_byteMajVer;
            m_byteMinVer = i_byteMinVer;
            m_i64InstallDate = i_i64InstallDate;
            m_byteProductsSize = i_byteProductsSize;
        }

        /// <summary>
        /// Returns Lic_VR_InvalidParameters without calling native code when the key or product
        /// code is null, empty or whitespace. It also returns that value when the call throws,
        /// after tracing the message.
        /// </summary>
        private Lic_ValidationResult _ValidateLicenseGetExpiryDate(string i_strlicense,
                                    ref Lic_ProductInfo i_licProductInfo,
                                    byte i_nsupportedProductsSize,
                                    Int64 i_installDate,
                                    ref Lic_LicenseInfo o_Licinfo,
                                    ref string o_strLicenseExpiryDate)
        {
            Lic_ValidationResult resValidation = Lic_ValidationResult.Lic_VR_InvalidParameters;

            // The null tests come first so that Trim is never called on null.
            if (null == i_strlicense || 0 == i_strlicense.Trim().Length || null == i_licProductInfo.productCode || 0 == i_licProductInfo.productCode.Trim().Length)
            {
                return resValidation;
            }

             try
             {
                 char[] ansilicense = UnicodeToAnsiString(i_strlicense);
        
                 resValidation = ValidateLicenseAndGetExpiryDate(ansilicense,
                                                                      ref i_licProductInfo,
                                                                      i_nsupportedProductsSize,
                                                                      i_installDate,
                                                                      ref o_Licinfo, 
                                                                      ref o_strLicenseExpiryDate);
                    
             }
             catch (Exception ex)
             {
                 m_Tracer.Trace("Failed in DFLicenseHelper::ValidateLicense() " + ex.Message);
             }

             return resValidation;
        }

        /// <summary>
        /// Uses the same guard and exception handling as _ValidateLicenseGetExpiryDate, but without
        /// the expiry string.
        /// </summary>
        private Lic_ValidationResult _ValidateLicense(string i_strlicense,
                                                ref Lic_ProductInfo i_licProductInfo,
                                                byte i_nsupportedProductsSize,
                                                Int64 i_installDate,
                                                ref Lic_LicenseInfo o_Licinfo)
        {
            Lic_ValidationResult resValidation = Lic_ValidationResult.Lic_VR_InvalidParameters;

            if (null == i_strlicense || 0 == i_strlicense.Trim().Length || null == i_licProductInfo.productCode || 0 == i_licProductInfo.productCode.Trim().Length)
            {
                return resValidation;
            }

            try
            {

                // Convert unicode to ANSI
                char[] ansilicense = UnicodeToAnsiString(i_strlicense);
                resValidation = ValidateLicense(ansilicense,
                                                ref i_licProductInfo,
                                                i_nsupportedProductsSize,
                                                i_installDate,
                                                ref o_Licinfo);
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in DFLicenseHelper::ValidateLicense() " + ex.Message);
            }

            return resValidation;
        }

        /// <summary>
        /// Encodes to ASCII, where each non-ASCII char becomes '?', into a buffer one byte longer
        /// than the string. That last byte stays 0, so the array ends in '\0'. Example: "AB" gives
        /// bytes 41 42 00 and chars 'A','B','\0'.
        /// </summary>
        private char[] UnicodeToAnsiString(string strUnicodeString)
        {
            ASCIIEncoding    encoding = new ASCIIEncoding()  ;
            Encoder			    drawTextEncoder = encoding.GetEncoder () ;
            byte[] utfBytes = new byte[strUnicodeString.Length + 1];
            drawTextEncoder.GetBytes(strUnicodeString.ToCharArray(), 0, strUnicodeString.Length, utfBytes, 0, true);
            return encoding.GetChars(utfBytes);

        }

        /// <summary>
        /// Returns true for both a valid and an expired license. Only success copies the key type,
        /// and expiry only ever sets o_bIsExpired to true, so callers must initialise both values.
        /// Every other result, including the guard's Lic_VR_InvalidParameters, returns false and
        /// leaves lic_KeyType untouched.
        /// </summary>
        public bool IsValidLicense(ref Lic_LicenseKeyType lic_KeyType, ref string o_strExpiryDate, ref bool o_bIsExpired)
        {
            bool bIsLicensevalid = false;
            Lic_LicenseInfo o_licenseInfo = new Lic_LicenseInfo() ;
            Lic_ProductInfo i_licProductInfo= new Lic_ProductInfo() ;
            i_licProductInfo.majorVersion = m_byteMajVer;
            i_licProductInfo.minorVersion = m_byteMinVer;
            i_licProductInfo.productCode = m_strProdTypeCode;
                  
            Lic_ValidationResult lvRes = _ValidateLicenseGetExpiryDate(m_strLicenseKey, ref i_licProductInfo,
                                                                   m_byteProductsSize, m_i64InstallDate,
                                                                   ref o_licenseInfo,
                                                                   ref o_strExpiryDate);

            if (lvRes == Lic_ValidationResult.Lic_VR_Success)
            {
                bIsLicensevalid = true;
                lic_KeyType = o_licenseInfo.licenseKeyType;
            }

            //8527  - license key expired.
            else if (Lic_ValidationResult.Lic_VR_LicenseExpired == lvRes)
            {
                // An expired key still counts as valid here, and lic_KeyType keeps the caller's
                // value.
                bIsLicensevalid = true;
                o_bIsExpired = true;
            }
                  
            return bIsLicensevalid;
        }

        /// <summary>
        /// Sets o_iExpireDate to 0 first so it is assigned on every path. Only Lic_VR_Success
        /// copies expiryDate. Every other native result, including an expired license, comes back
        /// as Lic_VR_InvalidParameters with 0.
        /// </summary>
        public Lic_ValidationResult GetExpireDate(out int o_iExpireDate)
        {
            Lic_ValidationResult returnResult = Lic_ValidationResult.Lic_VR_InvalidParameters;
            Lic_LicenseInfo o_licenseInfo = new Lic_LicenseInfo();

            o_iExpireDate= 0;
            try
            {
                Lic_ProductInfo i_licProductInfo = new Lic_ProductInfo();
                i_licProductInfo.majorVersion = m_byteMajVer;
                i_licProductInfo.minorVersion = m_byteMinVer;
                i_licProductInfo.productCode = m_strProdTypeCode;
                Lic_ValidationResult lvRes = _ValidateLicense(m_strLicenseKey, ref i_licProductInfo,
                                                                       m_byteProductsSize, m_i64InstallDate,
                                                                       ref o_licenseInfo);

                if (lvRes == Lic_ValidationResult.Lic_VR_Success)
                {
                    o_iExpireDate = o_licenseInfo.expiryDate;
                    returnResult = Lic_ValidationResult.Lic_VR_Success;
                    
                }
            }
            catch (Exception e)
            {
                m_Tracer.Trace("Failed in DFLicenseHelper::GetExpireDate() " + e.Message);
            }

            return returnResult;
        }

        /// <summary>
        /// Falls back to Lic_LT_Eval whenever validation fails or throws, so an invalid or expired
        /// key reports the evaluation type rather than Lic_LT_None.
        /// </summary>
        public Lic_LicenseKeyType GetLicenseType()
        {
            Lic_LicenseKeyType returnKeyType = Lic_LicenseKeyType.Lic_LT_Eval;
            Lic_LicenseInfo o_licenseInfo = new Lic_LicenseInfo();
            try
            {
                Lic_ProductInfo i_licProductInfo = new Lic_ProductInfo();
                i_licProductInfo.majorVersion = m_byteMajVer;
                i_licProductInfo.minorVersion = m_byteMinVer;
                i_licProductInfo.productCode = m_strProdTypeCode;
                Lic_ValidationResult lvRes = _ValidateLicense(m_strLicenseKey, ref i_licProductInfo,
                                                                       m_byteProductsSize, m_i64InstallDate,
                                                                       ref o_licenseInfo);

                if (lvRes == Lic_ValidationResult.Lic_VR_Success)
                {
                    returnKeyType = o_licenseInfo.licenseKeyType;
                }
            }
            catch (Exception e)
            {
                m_Tracer.Trace("Failed in DFLicenseHelper::GetLicenseType() " + e.Message);
            }

            return returnKeyType;
        }
    }
}
