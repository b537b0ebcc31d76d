/*
 * Holds an agent's connection, reporting, certificate and password settings and converts them to
 * and from an ObvilixProductConfig XML document. ToXml writes one Product element with
 * EventReporting, MiscConfig, SoapEventReporting, Encryption and Security features, leaving out
 * every element whose field is null. FromXml reads the same paths back into the properties and
 * reports success as a bool. A null field therefore means "not configured" in both directions.
 * ProductId, OverrideErrors, the password signature and the password requirement are written at
 * most once and never read back. A static helper turns a plain password into a salted MD5 or SHA1
 * lowercase hex string, or returns it unchanged for PlainText.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using Obvilix.Console.SDK;

namespace Obvilix.Console.Common {
  
	[Serializable]
	public class AgentConfig {
    // Must match the password salt used by other software (i.e.: Deployment)
    // (Placed in this class for lack of a better place) 
    public static readonly string g_PasswordSalt_1 = "PASSWORD_SALT_PLACEHOLDER";
    
    //-------------------------------------------------------------------------
    // Ivars
    //-------------------------------------------------------------------------
    
    private ProductId m_productId;
    private string m_serverMachineName;
    private string m_soapPortNo;
    private string m_soapWksPortNo;
    private string m_agentPassword;
    private string m_agentPasswordSignature;
    private bool m_requireAgentPassword;
    /// <summary>
    /// Null here means not configured: ToXml writes no element for it, and FromXml sets null again
    /// when the element is absent.
    /// </summary>
    private uint? m_ReportingPeriodSec;
    private bool? m_bActAsWolRelay;


    /// <summary>
    /// Affects only the forceSet attribute written by ToXml; FromXml never reads it, so it keeps
    /// its prior value after a load.
    /// </summary>
    private bool? m_bOverrideErrors;

    string m_b64ServerPublicCertificate;   // may be null

    private string m_ServerPublicCertificateName;         
    private string m_ServerPublicCertificateThumbprint;

    /// <summary>
    /// Each instance, copies included, gets its own tracer from this initializer.
    /// </summary>
    Tracing m_tracer = new Tracing("CoreConsole", "ConsoleCommon");


		//-------------------------------------------------------------------------
		//  Properties
		//-------------------------------------------------------------------------

    public ProductId ProductId {
      get { return m_productId; }
      set { m_productId = value; }
    }

    public string ServerMachineName {
      get { return m_serverMachineName; }
      set { m_serverMachineName = value; }
    }

    public string SoapPortNo {
      get { return m_soapPortNo; }
      set { m_soapPortNo = value; }
    }

    public string SoapWksPortNo {
      get { return m_soapWksPortNo; }
      set { m_soapWksPortNo = value; }
    }

    public uint? ReportingPeriodSeconds {
      get { return m_ReportingPeriodSec; }
      set { m_ReportingPeriodSec = value; }
    }

    public bool? ActAsWolRelay {
      get { return m_bActAsWolRelay; }
      set { m_bActAsWolRelay = value; }
    }

    public bool? OverrideErrors {
      get { return m_bOverrideErrors; }
      set { m_bOverrideErrors = value; }
    }

    public string ServerPublicCertificateForTransport_Optional {
      get { return m_b64ServerPublicCertificate; }
      set { m_b64ServerPublicCertificate = value; }
    }

    public string ServerCertificateName {
      get { return m_ServerPublicCertificateName; }
      set { m_ServerPublicCertificateName = value; }
    }

    public string ServerCertificateThumbprint {
      get { return m_ServerPublicCertificateThumbprint; }
      set { m_ServerPublicCertificateThumbprint = value; }
    }

    public string AgentPassword {
      get { return m_agentPassword; }
      set { m_agentPassword = value; }
    }

    public string AgentPasswordSignature {
      get { return m_agentPasswordSignature; }
      set { m_agentPasswordSignature = value; }
    }

    public bool AgentPasswordRequired {
      get { return m_requireAgentPassword; }
      set { m_requireAgentPassword = value; }
    }

    /// <summary>
    /// These auto-properties are neither written by ToXml nor copied by the copy constructor, so a
    /// copy starts with their defaults.
    /// </summary>
    public string StorageSpacesDriveLetter { get; set; }

    public bool StorageSpacesUseAlternateDrive { get; set; }
    
    public bool RebootRequired { get; set; }



    //-------------------------------------------------------------------------
    // Constructor
    //-------------------------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the <see cref="T:AgentConfig"/> class.
    /// </summary>
    public AgentConfig(int workstationPort, int eventReceiverPort) {
      // Ports are stored as decimal strings, so 8080 becomes "8080". ProductId starts null and
      // must be set before ToXml, which calls ToString on it.
      m_productId = null;
      m_serverMachineName = null;
      m_soapPortNo = eventReceiverPort.ToString();
      m_soapWksPortNo = workstationPort.ToString();
      m_agentPassword = string.Empty;
      // AgentPasswordRequired and AgentPasswordSignature are never written by ToXml nor read by
      // FromXml; they travel only through the properties and the copy constructor.
      m_requireAgentPassword = true;
      m_ReportingPeriodSec = null;
      m_bActAsWolRelay = null;
      m_bOverrideErrors = null;

    }

    /// <summary>
    /// Copies every backing field listed here; a new field must be added to this list to survive a
    /// copy.
    /// </summary>
    public AgentConfig(AgentConfig src) {
      m_productId = src.m_productId;
      m_serverMachineName = src.m_serverMachineName;
      m_soapPortNo = src.m_soapPortNo;
      m_soapWksPortNo = src.m_soapWksPortNo;
      m_agentPassword = src.m_agentPassword;
      m_agentPasswordSignature = src.m_agentPasswordSignature;
      m_requireAgentPassword = src.m_requireAgentPassword;
      m_b64ServerPublicCertificate = src.m_b64ServerPublicCertificate;
      m_ServerPublicCertificateName = src.m_ServerPublicCertificateName;
      m_ServerPublicCertificateThumbprint = src.m_ServerPublicCertificateThumbprint;
      m_ReportingPeriodSec = src.m_ReportingPeriodSec;
      m_bActAsWolRelay = src.m_bActAsWolRelay;
      m_bOverrideErrors = src.m_bOverrideErrors;
    }

        

    /// <summary>
    /// Writes the configuration as a product configuration XML document.
    /// </summary>
    /// <returns>The xml.</returns>
    /// <param name="bUseSpecialFirstInstallAttribute">If set to <c>true</c> b use special first install attribute.</param>
    public string ToXml(bool bUseSpecialFirstInstallAttribute) {
      string s_fpcXml = null;

      // String that holds the XML file
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Encoding = Encoding.UTF8;
      settings.Indent = true;
      settings.IndentChars = "   ";

      // With a TextWriter target, the encoding named in the XML declaration comes from the
      // writer's Encoding, not from settings.Encoding.
      StringWriter stringWriter = new StringWriterWithEncoding(Encoding.UTF8);
      XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings);

      xmlWriter.WriteStartDocument();                     // Starts as '<?xml version="1.0"?>'
      // FromXml only accepts docVer '1.0', so changing this value makes documents written here
      // unreadable by FromXml.
      xmlWriter.WriteStartElement("ObvilixProductConfig");
      xmlWriter.WriteAttributeString("docVer", "1.0");     // in case we need to change the doc format in the future
                                                          // write Core info
      xmlWriter.WriteStartElement("Product");
      // Throws NullReferenceException when ProductId was never set, before any string is returned.
      xmlWriter.WriteAttributeString("id", m_productId.ToString());

      xmlWriter.WriteStartElement("Feature");
      xmlWriter.WriteAttributeString("id", "EventReporting");

      // Write what we normally try:
      if(bUseSpecialFirstInstallAttribute) {
        // forceSet takes one of three forms: "install" on a first install whatever OverrideErrors
        // holds, otherwise "true" or "false" from OverrideErrors, and no attribute at all when
        // OverrideErrors is null.
        xmlWriter.WriteAttributeString("forceSet", "install");
      } else if(OverrideErrors != null) {
        xmlWriter.WriteAttributeString(
          "forceSet",
          OverrideErrors.Value ? "true" : "false"
        );
      }

      if (m_ReportingPeriodSec != null) {
        xmlWriter.WriteStartElement("ReportPeriodSeconds");
        // A period of 300 is written as the text 300, which FromXml parses back with uint.Parse.
        xmlWriter.WriteValue(m_ReportingPeriodSec.ToString());
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();      // Feature

      xmlWriter.WriteStartElement("Feature");
      xmlWriter.WriteAttributeString("id", "MiscConfig");
      if (m_bActAsWolRelay != null) {
        xmlWriter.WriteStartElement("WolRelay");
        // true is written as "1" and false as "0"; FromXml reads any value other than "0" as true.
        xmlWriter.WriteValue(
          m_bActAsWolRelay.Value ? "1" : "0"
        );
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();      // Feature

      xmlWriter.WriteStartElement("Feature");
      xmlWriter.WriteAttributeString("id", "SoapEventReporting");

      if (m_serverMachineName != null) {
        xmlWriter.WriteStartElement("SoapServerName");
        xmlWriter.WriteValue(m_serverMachineName);
        xmlWriter.WriteEndElement();
      }

      if (m_soapPortNo != null) {
        xmlWriter.WriteStartElement("SoapServerPortNo");
        xmlWriter.WriteValue(m_soapPortNo);
        xmlWriter.WriteEndElement();
      }

      if (m_soapWksPortNo != null) {
        xmlWriter.WriteStartElement("SoapWksPortNo");
        xmlWriter.WriteValue(m_soapWksPortNo);
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();

      xmlWriter.WriteStartElement("Feature");
      xmlWriter.WriteAttributeString("id", "Encryption");

      if (m_b64ServerPublicCertificate != null) {
        xmlWriter.WriteStartElement("ServerPublicCertificate");
        xmlWriter.WriteValue(m_b64ServerPublicCertificate);
        xmlWriter.WriteEndElement();
      }

      if (m_ServerPublicCertificateName != null) {
        xmlWriter.WriteStartElement("ServerCertificateName");
        xmlWriter.WriteValue(m_ServerPublicCertificateName);
        xmlWriter.WriteEndElement();
      }

      if (m_ServerPublicCertificateThumbprint != null) {
        xmlWriter.WriteStartElement("ServerCertificateThumbprint");
        xmlWriter.WriteValue(m_ServerPublicCertificateThumbprint);
        xmlWriter.WriteEndElement();
      }
      xmlWriter.WriteEndElement();      // Feature

      xmlWriter.WriteStartElement("Feature");
      xmlWriter.WriteAttributeString("id", "Security");
      // Only a null password is skipped; an empty string still produces a Password element.
      if (m_agentPassword != null) {
        xmlWriter.WriteStartElement("Password");
        xmlWriter.WriteValue(m_agentPassword);
        xmlWriter.WriteEndElement();
      }      
      xmlWriter.WriteEndElement();      // Feature
                   
      xmlWriter.WriteEndElement();      // Product
      xmlWriter.WriteEndElement();      // ObvilixProductConfig
      
      xmlWriter.WriteEndDocument();
      // Close flushes buffered output into stringWriter, so the string must be read only after
      // this call.
      xmlWriter.Close();

      // Convert the XML into a string
      s_fpcXml = stringWriter.ToString();

      return s_fpcXml;
    }

    /// <summary>
    /// Returns false when the core product element is missing or when any step throws, for example
    /// uint.Parse on a non-numeric ReportPeriodSeconds. Properties assigned before the failing step
    /// keep their new values, so a false result can leave the object partly updated.
    /// </summary>
    public bool FromXml(string xmlConfigString) {
      bool ok = true;
      // Convert the XML into a XML doc
      try {
        XmlDocument doc = new XmlDocument();
        // With a null resolver, no external DTD or entity is fetched while the document loads.
        doc.XmlResolver = null;
        doc.LoadXml(xmlConfigString);
        // XPath attribute comparison is case-sensitive, so the Product id in the document must
        // equal the lowercased core id exactly.
        string forCoreProductId = ObvilixCoreConstants.CoreLoadinProductId.ToString().ToLower();
        // Set up the 'stub' of the XPath for string searches
        string baseStubString = string.Format("//ObvilixProductConfig[@docVer='1.0']/Product[@id='{0}']/", forCoreProductId);
        // A configuration without the core product's element, such as another product's, is refused.
        if (doc.SelectSingleNode(baseStubString.TrimEnd('/')) == null) {
          m_tracer.Trace("AgentConfig.FromXml: the configuration has no core product element.");
          return false;
        }
        // baseStubString already ends in '/', so appending '/Feature' yields '//Feature', which
        // matches that feature at any depth below Product.
        string eventStubString = baseStubString + "/Feature[@id='EventReporting']/";
        string miscStubString = baseStubString + "/Feature[@id='MiscConfig']/";
        string soapEventReportingStubString = baseStubString + "/Feature[@id='SoapEventReporting']/";
        string encryptionConfigurationStubString = baseStubString + "/Feature[@id='Encryption']/";
        string securityConfigurationStubString = baseStubString + "/Feature[@id='Security']/";

        /**** Read the XML Data *****/
        {
          XmlNode node;
          
          node = doc.SelectSingleNode(eventStubString + "ReportPeriodSeconds");
          // An element without a single text child gives null to uint.Parse, which throws and
          // makes the method return false.
          this.ReportingPeriodSeconds = node != null ? uint.Parse(GetTextValue(node)) : (uint?)null;

          node = doc.SelectSingleNode(miscStubString + "WolRelay");
          // Any text other than "0" means true, including an empty element whose value comes back
          // null.
          this.ActAsWolRelay = node != null ? (GetTextValue(node) == "0" ? false : true) : (bool?)null;

          node = doc.SelectSingleNode(soapEventReportingStubString + "SoapServerName");
          // A missing element sets the string property to null, clearing any earlier value rather
          // than keeping it.
          this.ServerMachineName = GetTextValue(node);

          node = doc.SelectSingleNode(soapEventReportingStubString + "SoapServerPortNo");
          this.SoapPortNo = GetTextValue(node);

          node = doc.SelectSingleNode(soapEventReportingStubString + "SoapWksPortNo");
          this.SoapWksPortNo = GetTextValue(node);

          /**** Read Encyption Info from ECID ****/

          node = doc.SelectSingleNode(encryptionConfigurationStubString + "ServerPublicCertificate");
          if (node != null) {
            this.ServerPublicCertificateForTransport_Optional = GetTextValue(node);
          } else {
            this.ServerPublicCertificateForTransport_Optional = null;
          }

          node = doc.SelectSingleNode(encryptionConfigurationStubString + "ServerCertificateName");
          // Name and thumbprint are read independently of the certificate, so any of the three may
          // be present alone.
          this.ServerCertificateName = GetTextValue(node);
          node = doc.SelectSingleNode(encryptionConfigurationStubString + "ServerCertificateThumbprint");
          this.ServerCertificateThumbprint = GetTextValue(node);

          /**** Read Security Info from ECID ****/

          node = doc.SelectSingleNode(securityConfigurationStubString + "Password");
          // We don't want to overwrite a null (not-supplied) password with an empty string.
          if (node != null) {
            this.AgentPassword = GetTextValue(node);
          }
          
        }

      } catch (Exception e) {
        m_tracer.Error("Got exception in AgentConfig.FromXml()", e);
        ok = false;
      }
      return ok;
    }

    /// <summary>
    /// Returns the text only when the node has exactly one child and that child is a text or CDATA
    /// node. An empty element, a child element, or text mixed with a comment all yield null and a
    /// trace entry. XmlDocument drops insignificant whitespace by default, so the indentation ToXml
    /// writes adds no extra children.
    /// </summary>
    private string GetTextValue(XmlNode node) {
      string value = null;
      if (node == null) {
        // ToXml leaves out the elements of settings that are not set.
        return value;
      }
      if (node.HasChildNodes && node.ChildNodes.Count == 1) {
        XmlNode child = node.FirstChild;
        if(child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA) {
          value = child.Value;
        } else {
          m_tracer.Trace(string.Format("Could not GetTextValue for node '{0}' because its child is not a valid type. Child is {1}, but must be text or CDATA.",
            node.Name, child.NodeType.ToString()));
        }
      } else {
        m_tracer.Trace(string.Format("Could not GetTextValue for node '{0}' because it does not have a single child node. (InnerText = {1})",                 
                         node.Name, node.InnerText));
      }
      return value;
    }




		#region Hashing/Encryption of password Functions

		/// <summary>
		/// The password hashing algorithm.
		/// </summary>
    public enum PasswordHashingAlgorithm {
      PlainText,    /* no hashing whatsoever */
      MD5,          /* Insecure, but small and fast */
      SHA1          /* Iffy security (some brute force measures, etc.), but safer than MD5 */
    }

    /// <summary>
    /// Gets the salted hash from plain text password.
    /// </summary>
    /// <returns>The salted hash from plain text password.</returns>
    /// <param name="plainTextPassword">Plain text password.</param>
    /// <param name="hashToUse">Hash to use.</param>
    public static string GetSaltedHashFromPlainTextPassword(string plainTextPassword, PasswordHashingAlgorithm hashToUse) {
      // PlainText returns the input unchanged and unsalted. MD5 and SHA1 hash the UTF-8 bytes of
      // the salt followed by the password and return lowercase hex, two characters per byte: 32
      // characters for MD5 and 40 for SHA1. An empty password is still salted and hashed. A null
      // password throws ArgumentNullException before any hashing.
      string hashedPassword;
      Tracing tracer = new Tracing("CoreConsole", "ConsoleCommon");

      tracer.Trace("GetSaltedGashFromPlainTextPassword called");

      if (plainTextPassword == null) {
        tracer.Trace("In GetSaltedGashFromPlainTextPassword(): 'plainTextPassword' is null but should not be");
        throw new ArgumentNullException("GetHashFromPlainTextPassword(): argument 'plainTextPassword' cannot be null");
      }

      string str=null;

      if (PasswordHashingAlgorithm.PlainText == hashToUse) {
        tracer.Trace("In GetSaltedGashFromPlainTextPassword(): Plaintext password chosen; no salt needed & salt needs to stay secret");
        str = plainTextPassword;
      } else {
        tracer.Trace("In GetSaltedGashFromPlainTextPassword(): adding salt value");
        // add a salt (i.e.: some extra characters to store plaintext password) to help bury the password if the Hash
        // ends up having issues we didn't forsee. 
        string salt = AgentConfig.g_PasswordSalt_1;
        str = salt + plainTextPassword;
      }

      // compute the password hash
      tracer.Trace("GetSaltedGashFromPlainTextPassword(): Creating the password hash");

      // This is where the magic happens.  
      byte[] hash = null;
      switch (hashToUse) {
      case PasswordHashingAlgorithm.PlainText:
        tracer.Trace("GetSaltedGashFromPlainTextPassword():  Chosen password hashing algorithm is 'PlainText'. No need to hash, so nothing to do.");
        break;
      case PasswordHashingAlgorithm.SHA1: {
          tracer.Trace("GetSaltedGashFromPlainTextPassword(): Chosen password hashing algorithm is 'SHA1'. Creating SHA1 hash.");
          System.Security.Cryptography.SHA1 hashCreator0 = System.Security.Cryptography.SHA1.Create();
          hash = hashCreator0.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
          break;
        }

      case PasswordHashingAlgorithm.MD5: {
          tracer.Trace("GetSaltedGashFromPlainTextPassword(): Chosen password hashing algorithm is 'MD5'. Creating MD5 hash.");
          System.Security.Cryptography.MD5 hashCreator2 = System.Security.Cryptography.MD5.Create();
          hash = hashCreator2.ComputeHash( System.Text.Encoding.UTF8.GetBytes(str) );
          break;
        }

      default: {
          tracer.Trace("GetSaltedGashFromPlainTextPassword():  Error: Unhandled password hashing algorithm encountered. ");
          string algorithmName = Enum.GetName(typeof(PasswordHashingAlgorithm), hashToUse);
          // Reached only by values outside the enum's three members, such as a cast integer.
          throw new NotSupportedException("the PasswordHashingAlgorithm '" + algorithmName + "'is not supported");
        }
      }

      // Program flow-wise, we can be one of three options:
      //  Option 1) plaintext password chosen: in==out;  (don't bother hashing, um:  er,  'decrypting')
      //  Option 2) User doesn't want password: in:empty string,  out: should be an empty string 
      //  Option 3) Normal operation:   in: password (pre-hashed), out:  should be a hash of the password
      //  The array should never be an empty or null array. (In successful operation).  

      if (PasswordHashingAlgorithm.PlainText == hashToUse) {
        // Scenario #1: User doesn't want passwords: in = plain text password, out = also plain text password
        tracer.Trace("GetSaltedGashFromPlainTextPassword(): Using plaintext password: in == out");
        hashedPassword = plainTextPassword;
      } else {

        // Ok, the "everything is working fine" scenario is handled without further elaboration.

        if (hash == null) {
          throw new System.InvalidOperationException("'hashedPwdAsByteArr' should not be null after getting the hash when the hashing algorithm is not plain text. ");
        }

        // Scenario #3: We're cool.  Nothing to do:
        tracer.Trace("GetSaltedGashFromPlainTextPassword(): Using Hashed password: Converting hash bytes to string");

        // conver the password hash, which is now a byte array, into a more usable string:
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < hash.Length; i++) {
          // x2 => "hexidecimal, zero prepended from left, two numbers into the string"
          string hashedString = hash[i].ToString("x2");
          stringBuilder.Append(hashedString);
        }
        hashedPassword = stringBuilder.ToString();
      }

      tracer.Trace("GetSaltedGashFromPlainTextPassword(): Done. Returning the password hash (or plaintext)");

      return hashedPassword;
    }
    #endregion

	}
}
