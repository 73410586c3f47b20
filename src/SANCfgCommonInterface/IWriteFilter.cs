namespace IxmeZo.Utility.SANConfig.SANCfgCommonInterface
{
    public interface IWriteFilter
    {
        bool GetState(ref bool bEnabled);
        bool Enable();
        bool Disable();
    }
}
