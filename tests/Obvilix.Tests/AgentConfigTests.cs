using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// J12: the agent settings that the workstation installer carries, as AgentConfig writes and
    /// reads them.
    /// </summary>
    public class AgentConfigTests
    {
        private static AgentConfig NewConfig(ProductId product)
        {
            AgentConfig l_Config = new AgentConfig(7725, 7724);
            l_Config.ProductId = product;
            l_Config.ServerMachineName = "core-server";
            l_Config.ReportingPeriodSeconds = 300;
            l_Config.ActAsWolRelay = true;
            l_Config.ServerPublicCertificateForTransport_Optional = "QUJD";
            l_Config.ServerCertificateName = "Obvilix Core";
            l_Config.ServerCertificateThumbprint = "0A1B2C";
            l_Config.AgentPassword = "secret";
            return l_Config;
        }

        [Fact]
        public void ToXmlThenFromXmlGivesTheSameSettings()
        {
            string l_Xml = NewConfig(ObvilixCoreConstants.CoreLoadinProductId).ToXml(false);
            AgentConfig l_Read = new AgentConfig(1, 2);

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", l_Xml);
            Assert.True(l_Read.FromXml(l_Xml));
            Assert.Equal("core-server", l_Read.ServerMachineName);
            Assert.Equal("7724", l_Read.SoapPortNo);
            Assert.Equal("7725", l_Read.SoapWksPortNo);
            Assert.Equal(300u, l_Read.ReportingPeriodSeconds);
            Assert.True(l_Read.ActAsWolRelay);
            Assert.Equal("QUJD", l_Read.ServerPublicCertificateForTransport_Optional);
            Assert.Equal("Obvilix Core", l_Read.ServerCertificateName);
            Assert.Equal("0A1B2C", l_Read.ServerCertificateThumbprint);
            Assert.Equal("secret", l_Read.AgentPassword);
        }

        [Fact]
        public void SettingsThatAreNotSetAreLeftOutAndTheRestIsStillRead()
        {
            AgentConfig l_Config = new AgentConfig(7725, 7724);
            l_Config.ProductId = ObvilixCoreConstants.CoreLoadinProductId;
            l_Config.ServerMachineName = "core-server";
            AgentConfig l_Read = new AgentConfig(1, 2);

            Assert.True(l_Read.FromXml(l_Config.ToXml(false)));
            Assert.Null(l_Read.ReportingPeriodSeconds);
            Assert.Null(l_Read.ActAsWolRelay);
            Assert.Null(l_Read.ServerCertificateName);
            Assert.Equal("core-server", l_Read.ServerMachineName);
            Assert.Equal("7725", l_Read.SoapWksPortNo);
        }

        [Fact]
        public void FirstInstallWritesTheInstallForceSetAttribute()
        {
            AgentConfig l_Config = NewConfig(ObvilixCoreConstants.CoreLoadinProductId);
            l_Config.OverrideErrors = true;

            Assert.Contains("forceSet=\"install\"", l_Config.ToXml(true));
            Assert.Contains("forceSet=\"true\"", l_Config.ToXml(false));
        }

        [Fact]
        public void ConfigurationOfAnotherProductIsRefused()
        {
            string l_Xml = NewConfig(new ProductId(Guid.NewGuid())).ToXml(false);

            Assert.False(new AgentConfig(1, 2).FromXml(l_Xml));
        }
    }
}
