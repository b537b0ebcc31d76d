using System;
using System.IO;
using System.Text;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A StringWriter that reports the given encoding, so that an XmlWriter writing into it
    /// declares that encoding (a plain StringWriter always says UTF-16).
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        #region Fields

        private readonly Encoding m_encoding;

        #endregion

        #region Construction

        public StringWriterWithEncoding(Encoding encoding)
        {
            m_encoding = encoding;
        }

        #endregion

        #region Properties

        public override Encoding Encoding
        {
            get { return m_encoding; }
        }

        #endregion
    }
}
