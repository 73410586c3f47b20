namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
    public interface IMxConfiguration
    {
        bool ChangeHostname(string newName);
        bool GetSoftwareConfiguration(ref string softwareConfiguration);
        bool GetFTPHost(ref string ftpServer);
        bool SetFTPHost(string ftpServer);
        bool SetFlushingMode(int mode);
        bool SetQosValues(int numAudioTrks, int numAncTrks);
        bool GetProxyConfiguration(ref uint IPAddressStart, ref uint UDPPortStart);
        bool SetProxyConfiguration(uint IPAddressStart, uint UDPPortStart);
    }
}
