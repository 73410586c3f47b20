namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
    public interface IPurge
    {
        bool Purge();
    }
}
