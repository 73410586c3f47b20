using System.IO;
using System.Xml;
using Xunit;

namespace IxmeZo.Utility.SANConfig.MxClientInterface.Tests
{
    public class MxClientConfigurationTests : RegistryTest
    {
        private const string m_UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        private readonly MxClientConfiguration m_config = new MxClientConfiguration();

        [Fact]
        public void DeviceStateAnswersTrue()
        {
            Assert.True(m_config.IsOnline());
            Assert.True(m_config.TakeOffline());
            Assert.True(m_config.BringOnline());
        }

        [Fact]
        public void ChangeHostnameRecordsAGoodNameAndRefusesEmptyAndBadOnes()
        {
            Assert.True(m_config.ChangeHostname("k2client"));
            Assert.False(m_config.ChangeHostname(string.Empty));
            Assert.False(m_config.ChangeHostname("k2 client"));
            Assert.Equal("k2client", File.ReadAllText("ComputerName.txt").Trim());
        }

        [Fact]
        public void SoftwareConfigurationReportsTheSevenComponents()
        {
            SetValue(@"Software\IxmeZo Group", "version", "7.1");
            SetValue(@"Software\IxmeZo Group\GVIO", "version", "2.0");
            SetValue(m_UninstallKey + @"\{A1}", "DisplayName", "Grass Valley K2 Client");
            SetValue(m_UninstallKey + @"\{A1}", "DisplayVersion", "9.5");
            string xml = null;

            Assert.True(m_config.GetSoftwareConfiguration(ref xml));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.Equal(7, doc.DocumentElement.ChildNodes.Count);
            XmlElement k2 = (XmlElement)doc.DocumentElement.ChildNodes[4];
            Assert.Equal("9.5", k2.GetAttribute("Version"));
            Assert.Equal("true", k2.GetAttribute("Installed"));
            Assert.Equal("7.1", ((XmlElement)doc.DocumentElement.ChildNodes[2]).GetAttribute("Version"));
            Assert.Equal("2.0", ((XmlElement)doc.DocumentElement.ChildNodes[3]).GetAttribute("Version"));
        }

        [Fact]
        public void SoftwareConfigurationFailsWithoutTheUninstallKey()
        {
            string xml = null;

            Assert.False(m_config.GetSoftwareConfiguration(ref xml));
            Assert.Equal(string.Empty, xml);
        }

        [Fact]
        public void FtpHostIsKeptUnderMan()
        {
            string ftpServer = null;

            Assert.True(m_config.SetFTPHost("ftp1"));
            Assert.True(m_config.GetFTPHost(ref ftpServer));
            Assert.Equal("ftp1", ftpServer);
        }

        [Fact]
        public void FlushingModeSetsFlushAndCoalescingAndIgnoresOtherModes()
        {
            Assert.True(m_config.SetFlushingMode(1));
            Assert.Equal(1, Value(MxClientConfiguration.m_FMFKey, "FlushMode"));
            Assert.Equal(0, Value(MxClientConfiguration.m_FMFKey, "CoalMode"));

            Assert.True(m_config.SetFlushingMode(0));
            Assert.True(m_config.SetFlushingMode(2));
            Assert.Equal(0, Value(MxClientConfiguration.m_FMFKey, "FlushMode"));
            Assert.Equal(1, Value(MxClientConfiguration.m_FMFKey, "CoalMode"));
        }

        [Fact]
        public void QosValuesAreKeptUnderFmf()
        {
            Assert.True(m_config.SetQosValues(8, 2));
            Assert.Equal(8, Value(MxClientConfiguration.m_FMFKey, "QosAudioLimit"));
            Assert.Equal(2, Value(MxClientConfiguration.m_FMFKey, "QosAncLimit"));
        }

        [Fact]
        public void ProxyConfigurationIsKeptAndReadBack()
        {
            uint ip = 0;
            uint port = 0;

            Assert.True(m_config.SetProxyConfiguration(255, 31820));
            Assert.True(m_config.GetProxyConfiguration(ref ip, ref port));
            Assert.Equal(255u, ip);
            Assert.Equal(31820u, port);
        }

        [Fact]
        public void ProxyConfigurationRefusesValuesOutOfRangeAndMissingValues()
        {
            uint ip = 0;
            uint port = 0;

            Assert.False(m_config.GetProxyConfiguration(ref ip, ref port));
            Assert.False(m_config.SetProxyConfiguration(191, 31820));
            Assert.False(m_config.SetProxyConfiguration(256, 31820));
            Assert.False(m_config.SetProxyConfiguration(192, 31819));
            Assert.False(m_config.SetProxyConfiguration(192, 31826));
            Assert.Null(Value(@"Software\IxmeZo Group\Live Streaming", "IpAddressStart"));

            SetValue(@"Software\IxmeZo Group\Live Streaming", "IpAddressStart", 200);
            Assert.False(m_config.GetProxyConfiguration(ref ip, ref port));
        }

        [Fact]
        public void PurgeDeletesFtpHostAndFlushingMode()
        {
            m_config.SetFTPHost("ftp1");
            m_config.SetFlushingMode(1);

            Assert.True(m_config.Purge());
            Assert.Null(Value(m_MANKey, "FtpServer"));
            Assert.Null(Value(MxClientConfiguration.m_FMFKey, "FlushMode"));
            Assert.Equal(0, Value(MxClientConfiguration.m_FMFKey, "CoalMode"));
        }

        [Fact]
        public void FtpHostAndPurgeFailWithoutTheManKey()
        {
            string ftpServer = null;

            Assert.False(m_config.GetFTPHost(ref ftpServer));
            Assert.False(m_config.Purge());
        }
    }
}
