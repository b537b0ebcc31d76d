using System;
using System.Drawing;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's texts and icons as ConsoleResourceMgr gives them.
    /// </summary>
    public class ConsoleResourceTests
    {
        [Fact]
        public void TagGivesItsText()
        {
            string l_Text = ConsoleResourceMgr.GetString("tag_cs_DefaultCertificateName");

            Assert.False(String.IsNullOrEmpty(l_Text));
            Assert.NotEqual("tag_cs_DefaultCertificateName", l_Text);
        }

        [Fact]
        public void UnknownTagGivesAnEmptyText()
        {
            Assert.Equal(String.Empty, ConsoleResourceMgr.GetString("tag_no_such_tag"));
        }

        [Fact]
        public void AnyIconNameGivesThePlaceholderIcon()
        {
            using (Icon l_Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16"))
            {
                Assert.Equal(16, l_Icon.Width);
            }
        }
    }
}
