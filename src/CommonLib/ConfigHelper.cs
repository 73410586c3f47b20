using System;
using System.Xml;
using Microsoft.Win32;

namespace IxmeZo.Utility.SANConfig.CommonLib
{
    public class ConfigHelper
    {
        public static bool GetOperatingSystemInformation(ref string label, ref string version, ref string installed)
        {
            label = SoftwareDescription.OS;
            version = Environment.OSVersion.VersionString;
            installed = "true";

            return true;
        }

        public static bool GetFileSystemClientSoftwareInformation(ref string label, ref string version, ref string installed)
        {
            label = SoftwareDescription.FSCSW;
            version = string.Empty;
            installed = "false";

            string registryPath = "Software\\IxmeZo Group\\FSC";

            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (rk != null && rk.GetValue("version") != null)
                {
                    version = (string)rk.GetValue("version");
                    installed = "true";
                }
            }

            return true;
        }

        public static XmlElement CreateSoftwareComponentNode(XmlDocument doc, ref string label, ref string version, ref string installed)
        {
            XmlElement node = doc.CreateElement("SoftwareComponent");
            node.SetAttribute("Label", label);
            node.SetAttribute("Version", version);
            node.SetAttribute("Installed", installed);

            return node;
        }
    }
}
