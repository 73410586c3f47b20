namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
    public interface IDeviceState
    {
        bool IsOnline();
        bool TakeOffline();
        bool BringOnline();
    }
}
