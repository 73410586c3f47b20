namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
    public interface IMxDbConfiguration
    {
        bool AddDatabaseServer(string server);
        bool DeleteDatabaseServer(string server);
        void GetDatabaseServers(ref string server1, ref string server2);
        bool AddDatabaseServers(string server1, string server2);
        bool VerifyDatabaseServer(string dbName);
    }
}
