using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

// the tests share the code's fixed registry keys
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxmeZo.Utility.SANConfig.MxClientInterface.Tests
{
    // Points Mono's registry at a folder of the tests' own and starts each test without the keys the code uses.
    public abstract class RegistryTest
    {
        protected const string m_MANKey = @"Software\IxmeZo Group\MAN";
        protected const string m_FBWFKey = @"Software\FBWF Stand-in";

        static RegistryTest()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        protected RegistryTest()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\IxmeZo Group", false);
            Registry.LocalMachine.DeleteSubKeyTree(m_FBWFKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", false);
        }

        protected static object Value(string key, string name)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                return (rk == null) ? null : rk.GetValue(name);
            }
        }

        protected static void SetValue(string key, string name, object value)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                rk.SetValue(name, value);
            }
        }
    }
}
