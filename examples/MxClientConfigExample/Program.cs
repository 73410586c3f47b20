using System;
using IxmeZo.Utility.SANConfig.MxClientInterface;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;

namespace IxmeZo.Utility.SANConfig.MxClientConfigExample
{
    // The host's part: creates the three objects, holds each by its interface
    // and makes the one call that the first argument names.
    public class Program
    {
        public static int Main(string[] args)
        {
            MxClientConfiguration client = new MxClientConfiguration();
            IMxConfiguration config = client;
            IDeviceState device = client;
            IPurge clientPurge = client;
            MxDbConfiguration db = new MxDbConfiguration();
            IMxDbConfiguration dbConfig = db;
            IPurge dbPurge = db;
            IWriteFilter filter = new WriteFilterMgr();

            string text = string.Empty;
            string text2 = string.Empty;
            uint ip = 0;
            uint port = 0;
            bool enabled = false;
            string command = (args.Length > 0) ? args[0] : string.Empty;

            switch (command)
            {
                case "state":
                    Print("IsOnline", device.IsOnline());
                    Print("TakeOffline", device.TakeOffline());
                    Print("BringOnline", device.BringOnline());
                    break;
                case "hostname":
                    Print("ChangeHostname", config.ChangeHostname(args[1]));
                    break;
                case "software":
                    Print("GetSoftwareConfiguration", config.GetSoftwareConfiguration(ref text), text);
                    break;
                case "ftp":
                    if (args.Length > 1)
                    {
                        Print("SetFTPHost", config.SetFTPHost(args[1]));
                    }
                    Print("GetFTPHost", config.GetFTPHost(ref text), text);
                    break;
                case "flush":
                    Print("SetFlushingMode", config.SetFlushingMode(int.Parse(args[1])));
                    break;
                case "qos":
                    Print("SetQosValues", config.SetQosValues(int.Parse(args[1]), int.Parse(args[2])));
                    break;
                case "proxy":
                    if (args.Length > 2)
                    {
                        Print("SetProxyConfiguration", config.SetProxyConfiguration(uint.Parse(args[1]), uint.Parse(args[2])));
                    }
                    Print("GetProxyConfiguration", config.GetProxyConfiguration(ref ip, ref port), ip + " " + port);
                    break;
                case "purge":
                    Print("Purge", clientPurge.Purge());
                    break;
                case "db-add":
                    Print("AddDatabaseServer", dbConfig.AddDatabaseServer(args[1]));
                    break;
                case "db-set":
                    Print("AddDatabaseServers", dbConfig.AddDatabaseServers(args[1], (args.Length > 2) ? args[2] : string.Empty));
                    break;
                case "db-delete":
                    Print("DeleteDatabaseServer", dbConfig.DeleteDatabaseServer(args[1]));
                    break;
                case "db-list":
                    dbConfig.GetDatabaseServers(ref text, ref text2);
                    Console.WriteLine("GetDatabaseServers: " + text + " " + text2);
                    break;
                case "db-verify":
                    Print("VerifyDatabaseServer", dbConfig.VerifyDatabaseServer(args[1]));
                    break;
                case "db-purge":
                    Print("Purge", dbPurge.Purge());
                    break;
                case "filter":
                    if (args.Length > 1)
                    {
                        if (args[1] != "enable" && args[1] != "disable")
                        {
                            goto default;
                        }
                        Print(args[1], (args[1] == "enable") ? filter.Enable() : filter.Disable());
                    }
                    Print("GetState", filter.GetState(ref enabled), "enabled " + enabled);
                    break;
                default:
                    Console.WriteLine("usage: state | hostname NAME | software | ftp [HOST] | flush MODE | qos AUDIO ANC | proxy [IP PORT] | purge"
                        + " | db-add SERVER | db-set SERVER1 [SERVER2] | db-delete SERVER | db-list | db-verify SERVER | db-purge | filter [enable|disable]");
                    return 1;
            }

            return 0;
        }

        private static void Print(string call, bool result, string handedBack = null)
        {
            Console.WriteLine(call + ": " + result + ((handedBack == null) ? string.Empty : " " + handedBack));
        }
    }
}
