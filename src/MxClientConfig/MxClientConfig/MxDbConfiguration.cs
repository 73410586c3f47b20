/*
 * Manages up to two database server entries, stored as string values FSM1 and FSM2 under the MAN
 * registry key. A server is recorded only after a trial SQL Server connection to the media
 * database with a fixed login opens. AddDatabaseServer fills the first free slot,
 * AddDatabaseServers overwrites both, and DeleteDatabaseServer clears the slot with a matching
 * name. GetDatabaseServers reads the slots back and Purge removes both.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Win32;
using IxmeZo.Utility.SANConfig;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;

namespace IxmeZo.Utility.SANConfig.MxClientInterface
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets callers in another application domain use an instance
    /// by reference; the logger is the only per-instance state.
    /// </summary>
    public class MxDbConfiguration : MarshalByRefObject, IMxDbConfiguration, IPurge
    {
        private Logger m_log;

        /// <summary>
        /// Registry value names for the two slots; FSM1 is always filled and checked before FSM2.
        /// </summary>
        private static string DbServer1Label = "FSM1";
        private static string DbServer2Label = "FSM2";

        // default ctor
        public MxDbConfiguration()
        {
            // instantiate the logger object and 
            // assign the log end point
            m_log = new Logger();
            m_log.CreateLog("IxmeZo K2 Config");
        }

        #region IMxDbConfiguration Members

        /// <summary>
        /// Opens and closes a connection before any registry change, so an unreachable server is
        /// never recorded. An absent or empty slot counts as free: with FSM1 empty the server goes
        /// there; with FSM1 set and FSM2 empty it goes to FSM2; with both set the call fails. No
        /// duplicate check is made, so the same name can occupy both slots.
        /// </summary>
        public bool AddDatabaseServer(String server)
        {
            try
            {
                String connStr = "server=" + server + ";uid=profile;pwd=YOUR_PASSWORD;database=media";
                try
                {
                    SqlConnection conn = new SqlConnection(connStr);
                    conn.Open();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    m_log.Write(ex.ToString());
                    return false;
                }

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN", true);
                if (rk == null)
                {
                    m_log.Write(@"MxDbConfiguration.AddDatabaseServer: Unable to find registry key Software\IxmeZo Group\MAN");
                    return false;
                }

                // Convert.ToString turns a missing value into an empty string, which the Length
                // checks below depend on.
                String existingDbServer1 = Convert.ToString(rk.GetValue(DbServer1Label));
                String existingDbServer2 = Convert.ToString(rk.GetValue(DbServer2Label));

                if (existingDbServer1.Length == 0)
                {
                    rk.SetValue(DbServer1Label, server);
                }
                else if (existingDbServer2.Length == 0)
                {
                    rk.SetValue(DbServer2Label, server);
                }
                else
                {
                    m_log.Write(String.Format("MxDbConfiguration.AddDatabaseServer: Tried to add a database server but {0}\\{1} and {2} are in use", @"Software\IxmeZo Group\MAN", DbServer1Label, DbServer2Label));
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_log.Write("MxDbConfiguration.AddDatabaseServer: " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares with CompareTo, which is case-sensitive and culture-aware. FSM1 is checked
        /// first, so if both slots hold the same name, one call removes only FSM1. A name in
        /// neither slot fails.
        /// </summary>
        public bool DeleteDatabaseServer(String server)
        {
            try
            {

                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN", true);
                if (rk == null)
                {
                    m_log.Write(@"MxDbConfiguration.DeleteDatabaseServer: Unable to find registry key Software\IxmeZo Group\MAN");
                    return false;
                }

                String DbServer1 = Convert.ToString(rk.GetValue(DbServer1Label));
                String DbServer2 = Convert.ToString(rk.GetValue(DbServer2Label));

                if (DbServer1.CompareTo(server) == 0)
                {
                    rk.DeleteValue(DbServer1Label, true);
                }
                else if (DbServer2.CompareTo(server) == 0)
                {
                    rk.DeleteValue(DbServer2Label, true);
                }
                else
                {
                    m_log.Write("MxDbConfiguration.DeleteDatabaseServer: Unable to find database server requested for deleting: " + server);
                    return false;
                }
            }
            catch (Exception ex)
            {
                m_log.Write("MxDbConfiguration.DeleteDatabaseServer: " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies FSM1 and FSM2 into the ref arguments; missing values come back as empty strings.
        /// When the MAN key is missing, both arguments keep their incoming values.
        /// </summary>
        public void GetDatabaseServers(ref string server1, ref string server2)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN", true);
            if (rk == null)
            {
                m_log.Write(@"MxDbConfiguration.AddDatabaseServer: Unable to find registry key Software\IxmeZo Group\MAN");
                return;
            }

            String DbServer1 = Convert.ToString(rk.GetValue(DbServer1Label));
            String DbServer2 = Convert.ToString(rk.GetValue(DbServer2Label));

            if (DbServer1 != null)
            {
                server1 = DbServer1;
                if (DbServer2 != null)
                {
                    server2 = DbServer2;
                }
            }
            else if (DbServer2 != null)
            {
                server1 = DbServer2;
            }
        }

        /// <summary>
        /// Always verifies server1, but verifies server2 only when it is non-empty. It then
        /// overwrites FSM1 and either sets FSM2 or removes it without error if absent. For example,
        /// ("db1", "") leaves FSM1=db1 and no FSM2. Unlike the other methods, CreateSubKey creates
        /// the MAN key if it is missing.
        /// </summary>
        public bool AddDatabaseServers(string server1, string server2)
        {
            if (!VerifyDatabaseServer(server1))
            {
                m_log.Write(server1 + " is not a valid database server.");
                return false;
            }

            if (String.Empty != server2 && !VerifyDatabaseServer(server2))
            {
                m_log.Write(server2 + " is not a valid database server.");
                return false;
            }

            try
            {
                RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"Software\IxmeZo Group\MAN");
                rk.SetValue(DbServer1Label, server1);

                if (String.Empty != server2)
                {
                    rk.SetValue(DbServer2Label, server2);
                }
                else
                {
                    rk.DeleteValue(DbServer2Label, false);
                }
            }
            catch (Exception ex)
            {
                m_log.Write("FtpServer.AddDatabaseServer: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when a connection to the media database with the fixed login opens.
        /// Any exception, such as a login or network failure, is logged and gives false, possibly
        /// after the connection timeout elapses.
        /// </summary>
        public bool VerifyDatabaseServer(string dbName)
        {
            string connStr = "server=" + dbName + ";uid=profile;pwd=YOUR_PASSWORD;database=media";
            try
            {
                SqlConnection conn = new SqlConnection(connStr);
                conn.Open();
                conn.Close();
            }
            catch (Exception ex)
            {
                m_log.Write("Database error: " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes FSM1 and FSM2 if present. Both loops scan the same list of value names, read
        /// before any deletion. A missing MAN key makes the purge fail.
        /// </summary>
        public bool Purge()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\IxmeZo Group\MAN", true);
                if (rk == null)
                {
                    m_log.Write(@"MxDbConfiguration.Purge: Unable to find registry key Software\IxmeZo Group\MAN");
                    return false;
                }

                // delete database values
                string[] valueNames = rk.GetValueNames();
                foreach (string s in valueNames)
                {
                    if (DbServer1Label == s)
                    {
                        rk.DeleteValue(DbServer1Label, true);
                        break;
                    }
                }

                foreach (string s in valueNames)
                {
                    if (DbServer2Label == s)
                    {
                        rk.DeleteValue(DbServer2Label, true);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Write("MxDbConfiguration.DeleteDatabaseServer: " + ex.ToString());
                return false;
            }

            return true;
        }

        #endregion
    }
}
