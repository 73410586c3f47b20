namespace IxmeZo.Utility.SANConfig.CommonLib
{
    public class SoftwareDescription
    {
        public const string OS = "Operating System";
        public const string FSCSW = "File System Client";
        public const string GVMXSW = "MX Server";
        public const string STRATUSGVIO = "GVIO";
        public const string K2APPLIANCESW = "K2 Appliance";
        public const string MPIOSW = "MPIO";
    }
}
