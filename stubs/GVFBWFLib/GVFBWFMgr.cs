// Stand-in for the FBWF write filter's interop assembly, Interop.GVFBWFLib.dll, that WriteFilterMgr
// loads and calls by reflection. The filter's state is kept in the registry under a key of its own:
// EnableFBWF sets the state for the next session; the current state changes only at a restart,
// which the stand-in never makes.
using Microsoft.Win32;

namespace GVFBWFLib
{
    public interface IGVFBWFMgr
    {
        void IsFilterEnabled(out uint current, out uint nextSession);
        void EnableFBWF(bool enable);
    }

    public class GVFBWFMgrClass : IGVFBWFMgr
    {
        public const string m_FBWFKey = @"Software\FBWF Stand-in";

        public void IsFilterEnabled(out uint current, out uint nextSession)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(m_FBWFKey))
            {
                current = (uint)(int)rk.GetValue("Current", 0);
                nextSession = (uint)(int)rk.GetValue("NextSession", 0);
            }
        }

        public void EnableFBWF(bool enable)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(m_FBWFKey))
            {
                rk.SetValue("NextSession", enable ? 1 : 0);
            }
        }
    }
}
