/*
 * Reads and writes one client node's settings in the local-machine registry, and renames the
 * computer through the Win32 SetComputerNameA call. GetSoftwareConfiguration builds an XML
 * document with one component node per probe: operating system, file system client, and five
 * private probes that check registry keys, or a running service for iSCSI. Each probe sets a
 * label, a version and an installed flag. The remaining members store or read the FTP host, flush
 * mode, QoS limits and proxy streaming start values under fixed keys, and Purge removes the FTP
 * and flush-mode values. Most methods report failure by returning false and writing to the log.
 */
using System;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig.CommonLib;
using System.Xml;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace IxmeZo.Utility.SANConfig.MxClientInterface
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain or remoting
    /// context use an instance by reference; the only per-instance state is the logger.
    /// </summary>
    public class MxClientConfiguration : MarshalByRefObject, IMxConfiguration, IDeviceState, IPurge
    {
        /// <summary>
        /// Created once in the constructor and shared by every method for failure and diagnostic
        /// messages.
        /// </summary>
        private Logger m_log;

        /// <summary>
        /// Key shared by SetFlushingMode, SetQosValues and Purge; being public, other code can
        /// address the same key.
        /// </summary>
        public const string m_FMFKey = @"Software\IxmeZo Group\FMF";
        /// <summary>
        /// Service name checked only when the iSCSI registry key is absent.
        /// </summary>
        public const string m_iSCSIInitiatorServiceName = "MSiSCSI";

        // Registry key definitions for IP Address and UDP port originations as well as min or max values of the addresses
        private const string PROXY_STREAMING_REGISTRY = @"Software\IxmeZo Group\Live Streaming";
        /// <summary>
        /// Value names are matched case-insensitively when read in GetProxyConfiguration and
        /// written as DWORDs by SetProxyConfiguration.
        /// </summary>
        private const string PROXY_IP_START_KEY = @"IpAddressStart";
        private const string PROXY_PORT_START_KEY = @"UdpPortStart";
        /// <summary>
        /// Inclusive bounds checked by SetProxyConfiguration: 191 is rejected, while 192 and 255
        /// are accepted.
        /// </summary>
        private const uint MIN_PROXY_IP_START = 192;
        private const uint MAX_PROXY_IP_START = 255;
        /// <summary>
        /// Inclusive port bounds, so exactly six start values (31820 through 31825) pass
        /// validation.
        /// </summary>
        private const uint MIN_PROXY_PORT_START = 31820;
        private const uint MAX_PROXY_PORT_START = 31825;

        // Import win32 api to perform set computer name.
        [DllImport("kernel32.dll", EntryPoint = "SetComputerNameA", SetLastError = true)]
        private static extern int SetComputerNameA(string lpComputerName);

        // default ctor
        public MxClientConfiguration()
        {
            // instantiate the logger object and 
            // assign the log end point
            m_log = new Logger();
            // The same log name is used by MxDbConfiguration, so both classes write to one log.
            m_log.CreateLog("IxmeZo K2 Config");
        }

        /// <summary>
        /// The three device-state members do no work and always return true, so callers always see
        /// the node as online and every transition as successful.
        /// </summary>
        public bool IsOnline()
        {
            return true;
        }
        public bool TakeOffline()
        {
            return true;
        }
        public bool BringOnline()
        {
            return true;
        }

        public bool ChangeHostname(string newName)
        {
            // An empty name is rejected before the native call; a null argument throws
            // NullReferenceException on Equals.
            if (newName.Equals(string.Empty))
            {
                return false;
            }

            // SetComputerNameA returns nonzero on success and zero on failure, and the ANSI entry
            // point receives the name as an ANSI string.
            int result = SetComputerNameA(newName);

            if (result == 0)
            {
                m_log.Write("MxSanSvrConfiguration.ChangeHostname: SetComputerNameA returned " + result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The order of the calls below sets the order of the child elements. label, version and
        /// installed are reused: each probe overwrites all three before CreateSoftwareComponentNode
        /// reads them. The five private probes return true whenever they return normally, so only
        /// the two ConfigHelper probes or an exception can make this method fail.
        /// </summary>
        public bool GetSoftwareConfiguration(ref string softwareConfiguration)
        {
            string label = "";
            string version = "";
            string installed = "false";

            // Cleared first so that every early return and the exception path leave an empty
            // string rather than partial XML.
            softwareConfiguration = string.Empty;
            bool result = true;

            try
            {
                XmlElement node = null;

                XmlDocument doc = new XmlDocument();
                // All component nodes are appended under this single root, which becomes the
                // returned string.
                XmlElement root = doc.CreateElement("SoftwareConfiguration");
                doc.AppendChild(root);

                // Get Operating System version
                result = ConfigHelper.GetOperatingSystemInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Get FSC Client software information
                result = ConfigHelper.GetFileSystemClientSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }
                
                // Get MX Server software information
                result = GetMXServerSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Get GVIO Software Information
                result = GetGVIOSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Get K2 Appliance software information
                result = GetK2ApplianceSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Get IScsi software information
                result = GetIScsiSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Get MPIO software information
                result = GetMPIOSoftwareInformation(ref label, ref version, ref installed);
                if (!result)
                {
                    return false;
                }
                else
                {
                    node = ConfigHelper.CreateSoftwareComponentNode(doc, ref label, ref version, ref installed);
                    root.AppendChild(node);
                }

                // Assigned only after all seven probes succeed. OuterXml of the document element
                // carries no XML declaration, just the root with its children.
                softwareConfiguration = doc.DocumentElement.OuterXml;
            }
            catch (Exception ex)
            {
                m_log.Write("MxSanSvrConfiguration.GetSoftwareConfiguration: " + ex.ToString());
                return false;
            }

            // Every false result has already returned early, so this is true here.
            return result;
        }
        
        /// <summary>
        /// Reports installed only when the key exists and has a "version" value. A missing key or
        /// value leaves version empty and installed "false". The value is cast to string, so a
        /// non-string registry value throws InvalidCastException, which GetSoftwareConfiguration
        /// catches.
        /// </summary>
        private bool GetMXServerSoftwareInformation(ref string label, ref string version, ref string installed)
        {
            label = SoftwareDescription.GVMXSW;
            version = string.Empty;
            installed = "false";

            string registryPath = "Software\\IxmeZo Group";

            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (rk != null)
                {
                    if (rk.GetValue("version") != null)
                    {
                        version = (string)rk.GetValue("version");
                        installed = "true";
                    }
                    else
                    {
                        version = "";
                        installed = "false";
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Same probe as GetMXServerSoftwareInformation, but it reads "version" from the GVIO
        /// subkey one level deeper.
        /// </summary>
        private bool GetGVIOSoftwareInformation(ref string label, ref string version, ref string installed)
        {
            label = SoftwareDescription.STRATUSGVIO;
            version = string.Empty;
            installed = "false";

            string registryPath = "Software\\IxmeZo Group\\GVIO";

            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (rk != null)
                {
                    if (rk.GetValue("version") != null)
                    {
                        version = (string)rk.GetValue("version");
                        installed = "true";
                    }
                    else
                    {
                        version = "";
                        installed = "false";
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Scans every subkey of the Uninstall key, opening only names containing "{". A match is
        /// any entry whose DisplayName contains the fixed substring. Convert.ToString turns a
        /// missing DisplayName into an empty string, so IndexOf always has a string to search.
        /// Later matches overwrite earlier ones, so when several entries match, the last one
        /// enumerated supplies the version.
        /// </summary>
        private bool GetK2ApplianceSoftwareInformation(ref string label, ref string version, ref string installed)
        {
            string root = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            string [] subKeyNames;

            // By default, we dont have the software installed
            label = SoftwareDescription.K2APPLIANCESW;
            version = string.Empty;
            installed = "false";

            // Open the uninstall key, get all the subkeys and look for ixmezo
            using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(root))
            {
                subKeyNames = myKey.GetSubKeyNames();
                foreach(string name in subKeyNames)
                {
                    // If we cant find the {, then no chance its IxmeZo Sw!
                    if (name.IndexOf("{") != -1)
                    {
                        // We found a subkey which has { in it
                        using (RegistryKey mySubKey = myKey.OpenSubKey(name))
                        {
                            // check to see if the name contains grass
                            if (Convert.ToString(mySubKey.GetValue("DisplayName")).IndexOf("Grass") != -1)
                            {
                                // Found it, so assign the values
                                version = (string)mySubKey.GetValue("DisplayVersion");
                                // If DisplayVersion is absent, the cast yields a null version
                                // while installed still becomes "true".
                                installed = "true";
                            }
                        }
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Counts the initiator as installed when its registry key exists, otherwise when the
        /// MSiSCSI service is currently running; version is always left empty. A stopped service
        /// counts as not installed. For a service that does not exist, reading Status throws; the
        /// exception is logged and swallowed, so the method still returns true.
        /// </summary>
        private bool GetIScsiSoftwareInformation(ref string label, ref string version, ref string installed)
        {
           label = "Microsoft iSCSI Initiator";
           version = string.Empty;
           installed = "false";

           string registryPath = "Software\\Microsoft\\Windows NT\\CurrentVersion\\iSCSI";

           using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(registryPath))
           {
              if (rk != null)
              {
                 version = "";
                 installed = "true";
              }
              else
              {
                 try
                 {
                    ServiceController ctrl = new ServiceController(m_iSCSIInitiatorServiceName);
                    if (ctrl.Status == ServiceControllerStatus.Running)
                    {
                       version = "";
                       installed = "true";
                    }
                 }
                 catch (Exception ex)
                 {
                    m_log.Write("iSCSIInitiatorServiceName.msISCSISvcCtrl: " + ex.ToString());
                 }
              }
           }

           return true;
        }

        /// <summary>
        /// Both the mpio and gdsm service keys must exist for installed to become "true"; gdsm is
        /// opened only after mpio is found. Version is always empty.
        /// </summary>
        private bool GetMPIOSoftwareInformation(ref string label, ref string version, ref string installed)
        {
            label = SoftwareDescription.MPIOSW;
            version = string.Empty;
            installed = "false";

            string MpioRegPath = @"SYSTEM\CurrentControlSet\Services\mpio";
            string GDSMRegPath = @"SYSTEM\CurrentControlSet\Services\gdsm";

            using (RegistryKey mpioRegKey = Registry.LocalMachine.OpenSubKey(MpioRegPath))
            {
                if (mpioRegKey != null)
                {
                    using (RegistryKey gdsmRegKey = Registry.LocalMachine.OpenSubKey(GDSMRegPath))
                    {
                        if (gdsmRegKey != null)
                        {
                            version = "";
                            installed = "true";
                        }
                    }
                }
            }

            return true;
        }

        #region IMxConfiguration Members

        /// <summary>
        /// Returns false only when the MAN key is missing. An existing key without FtpServer gives
        /// true with an empty string.
        /// </summary>
        public bool GetFTPHost(ref string ftpServer)
        {
            ftpServer = "";

            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN");
            if (rk != null)
            {
                if (rk.GetValue("FtpServer") != null)
                {
                    ftpServer = (string)rk.GetValue("FtpServer");
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CreateSubKey opens the key for writing or creates it, so the value is written even on
        /// first use. A null ftpServer makes SetValue throw ArgumentNullException, which is not
        /// caught here.
        /// </summary>
        public bool SetFTPHost(string ftpServer)
        {
            RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\IxmeZo Group\MAN");
            if (rk != null)
            {
                rk.SetValue("FtpServer", ftpServer);
            }
            else
            {
                m_log.Write("SetFTPHost() could not write to registry");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes FlushMode together with its complement CoalMode as DWORDs. Mode 1 gives
        /// FlushMode=1, CoalMode=0; mode 0 gives FlushMode=0, CoalMode=1. Any other mode writes
        /// nothing but still returns true.
        /// </summary>
        public bool SetFlushingMode(int mode)
        {
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(m_FMFKey))
            {
                if (rk != null)
                {
                    switch (mode)
                    {
                        case 1: // write through
                            rk.SetValue("FlushMode", mode);
                            rk.SetValue("CoalMode", 0);
                            break;
                        case 0: // coalesced
                            rk.SetValue("FlushMode", mode);
                            rk.SetValue("CoalMode", 1);
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    m_log.Write("SetFlushingMode() could not write to registry");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Stores both limits as DWORDs under the FMF key, creating the key if needed. No range
        /// check is made, so any int, including a negative one, is written as given.
        /// </summary>
        public bool SetQosValues(int numAudioTrks, int numAncTrks)
        {
            m_log.Write("In SetQosValues");
            bool result = true;

            try
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(m_FMFKey))
                {
                    if (rk == null)
                    {
                        m_log.Write(@"MxClientConfig.SetQosValues: Unable to find registry key Software\IxmeZo Group\FMF");
                        result = false;
                    }
                    else
                    {
                        rk.SetValue("QosAudioLimit", numAudioTrks);
                        rk.SetValue("QosAncLimit", numAncTrks);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Write("MxClientConfig.SetQosValues:  " + ex.Message);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Deletes FtpServer from the MAN key and FlushMode from the FMF key, each only if present,
        /// so calling it again still succeeds. A missing MAN key fails the purge, but a missing FMF
        /// key counts as success. CoalMode, QoS and proxy values stay in place.
        /// </summary>
        public bool Purge()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN", true);
                if (rk == null)
                {
                    m_log.Write(@"MxClientConfig.Purge: Unable to find registry key Software\IxmeZo Group\MAN");
                    return false;
                }

                // delete ftp value
                string[] valueNames = rk.GetValueNames();
                foreach (string valueName in valueNames)
                {
                    // The value list is checked first because DeleteValue with one argument throws
                    // when the value is missing. The comparison is case-sensitive.
                    if (string.Compare("FtpServer", valueName) == 0)
                    {
                        rk.DeleteValue("FtpServer");
                        break;
                    }
                }

                // delete flushing mode
                rk = Registry.LocalMachine.OpenSubKey(m_FMFKey, true);
                if (rk == null)
                {
                    return true;
                }

                valueNames = rk.GetValueNames();
                foreach (string valueName in valueNames)
                {
                    if (string.Compare("FlushMode", valueName) == 0)
                    {
                        rk.DeleteValue("FlushMode");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Write("MxClientConfig.Purge: Unable to delete values. " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Succeeds only when both value names are present (matched ignoring case); otherwise it
        /// returns false and leaves both ref arguments unchanged. The registry returns DWORDs boxed
        /// as int, so each is unboxed as int and then converted to uint; a value of another type
        /// throws InvalidCastException.
        /// </summary>
        public bool GetProxyConfiguration(ref uint IPAddressStart, ref uint UDPPortStart)
        {
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(PROXY_STREAMING_REGISTRY))
            {
                if (rk != null)
                {
                    // Ensure both values exist in the registry
                    bool bIPStartFound = false;
                    bool bUDPPortStartFound = false;
                    foreach (string sValueName in rk.GetValueNames())
                    {
                        if (String.Compare(sValueName, PROXY_IP_START_KEY, true) == 0)
                            bIPStartFound = true;
                        if (String.Compare(sValueName, PROXY_PORT_START_KEY, true) == 0)
                            bUDPPortStartFound = true;
                    }

                    if (bIPStartFound && bUDPPortStartFound)
                    {
                        // Set return vars
                        IPAddressStart = (uint)(int)rk.GetValue(PROXY_IP_START_KEY, 0);
                        UDPPortStart = (uint)(int)rk.GetValue(PROXY_PORT_START_KEY, 0);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both values are checked against inclusive ranges before the registry is touched, so a
        /// rejected call writes nothing. Example: (192, 31820) is stored; (10, 31820) fails the
        /// first check and the port is never examined.
        /// </summary>
        public bool SetProxyConfiguration(uint IPAddressStart, uint UDPPortStart)
        {
            // Verify IP Address start range
            if ((IPAddressStart < MIN_PROXY_IP_START) || (IPAddressStart > MAX_PROXY_IP_START))
            {
                string sErrorMsg = String.Format("SetProxyConfiguration() - Failed to set Proxy Configuration. IP start address what not between {0} and {1}. Value was: {2}.", MIN_PROXY_IP_START, MAX_PROXY_IP_START, IPAddressStart);
                m_log.Write(sErrorMsg, CommonLib.Logger.EventSeverity.error);
                return false;
            }

            // Verify UDP Port start range
            if ((UDPPortStart < MIN_PROXY_PORT_START) || (UDPPortStart > MAX_PROXY_PORT_START))
            {
                string sErrorMsg = String.Format("SetProxyConfiguration() - Failed to set Proxy Configuration. UDP port start what not between {0} and {1}. Value was: {2}.", MIN_PROXY_PORT_START, MAX_PROXY_PORT_START, UDPPortStart);
                m_log.Write(sErrorMsg, CommonLib.Logger.EventSeverity.error);
                return false;
            }

            // Set the values in the registry
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(PROXY_STREAMING_REGISTRY))
            {
                if (rk != null)
                {
                    // The explicit DWord kind is needed because a boxed uint without a kind would
                    // be stored as a string value, which GetProxyConfiguration could not unbox as
                    // int.
                    rk.SetValue(PROXY_IP_START_KEY, IPAddressStart, RegistryValueKind.DWord);
                    rk.SetValue(PROXY_PORT_START_KEY, UDPPortStart, RegistryValueKind.DWord);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
