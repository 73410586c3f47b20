using System;
using IxmeZo.Utility.SANConfig;
using IxmeZo.Utility.SANConfig.CommonLib;
using IxmeZo.Utility.SANConfig.SANCfgCommonInterface;
using System.IO;
using System.Reflection;

namespace IxmeZo.Utility.SANConfig.MxClientInterface
{
    /// <summary>
    /// Drives the write filter manager, created by reflection from an interop assembly at a fixed
    /// path. If that file is missing or fails to load, the manager stays null and GetState and
    /// Enable fail. Disable still returns true, because the lock flags stay false.
    /// </summary>
    public class WriteFilterMgr : MarshalByRefObject, IWriteFilter
    {
        private static string embeddedInteropLocation = @"C:\Windows\System32\Interop.GVFBWFLib.dll";

        private Logger m_log;
        
        bool deviceSpecificLockState;
        bool isLocked;
        bool isLockedForNextSession;
        bool operationSuccessful;
        bool rebootRequired;
        
        private object iGVFBWFMgrBaseObject;
        private Type gvfbwfmgrType;
        public WriteFilterMgr()
        {
            m_log = new Logger();
            m_log.CreateLog("IxmeZo K2 Config");
            Init();
        }
        /// <summary>
        /// Types are matched by the name of the interface they implement, not by type identity. If
        /// several types qualify, the last one found is kept. If GetTypes throws, no type is tried
        /// at all.
        /// </summary>
        private void Init()
        {
            if (File.Exists(embeddedInteropLocation))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(embeddedInteropLocation);
                
                    Type[] assemblyTypes = assembly.GetTypes();
                
                    foreach (Type type in assemblyTypes)
                    {
                        // Only attempt to create an instance of a type if it is a class and the IGVFBWFMgr type
                        // has been implemented.
                        // Since there seems to be no way to retrieve the type information using a base class interface or class
                        // (as only the instance itself is returned by the FBWF driver) then we cannot easily compare the type
                        // information and therefore need to check whether the IGVFBWFMgr interface is one of the interfaces from which
                        // this type is derived.
                        Type derivedInterface = type.GetInterface("IGVFBWFMgr");

                        if (type.IsClass && derivedInterface != null)
                        {
                            // Create the object
                            iGVFBWFMgrBaseObject = Activator.CreateInstance(type);

                            // Record the type
                            gvfbwfmgrType = type;

                            m_log.Write("Loaded filter manager", CommonLib.Logger.EventSeverity.information);
                        }

                    }
                }
                catch (Exception ex)
                {
                    m_log.Write("Could not load filter manager " + ex.Message);
                }
            }
        }
        /// <summary>
        /// The first out value is the current session and the second is the next session. bEnabled
        /// is true if either is nonzero. The lock fields are also cached here for Enable and
        /// Disable. On failure the fields and bEnabled keep their previous values.
        /// </summary>
        public bool GetState(ref bool bEnabled)
        {
            bool result = true;
            try
            {
                if (iGVFBWFMgrBaseObject != null)
                {
                    // Prepare some variables that we will use as parameters for the delegated function
                    ParameterModifier[] paramModifier = new ParameterModifier[1];

                    paramModifier[0] = new ParameterModifier(2);
                    paramModifier[0][0] = true; // Has an 'out' modifier
                    paramModifier[0][1] = true; // Has another 'out' modifier

                    Type[] paramTypes = new Type[2];
                    paramTypes.SetValue(Type.GetType("System.UInt32&"), 0);
                    paramTypes.SetValue(Type.GetType("System.UInt32&"), 1);

                    // The overload is chosen by its two by-ref UInt32 parameters. If GetMethod
                    // finds none, Invoke throws on the null and the catch returns false.
                    MethodInfo method = gvfbwfmgrType.GetMethod("IsFilterEnabled", paramTypes, paramModifier);

                    object[] parameters = new object[2];

                    // Invoke the method
                    method.Invoke(iGVFBWFMgrBaseObject, parameters);

                    // Reflection writes out arguments back into the parameters array, and the
                    // unbox requires them to really be UInt32.
                    isLocked = (uint)parameters[0] != 0;
                    isLockedForNextSession = (uint)parameters[1] != 0;
                    m_log.Write("State Now" + isLocked.ToString() + " Next " + isLockedForNextSession.ToString(), CommonLib.Logger.EventSeverity.information);
                    if (isLocked || isLockedForNextSession)
                    {
                        bEnabled = true;
                    }
                    else
                    {
                        bEnabled = false;
                    }
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception e)
            {
                m_log.Write("Error getting state " + e.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Only the next-session flag is ever cleared. A filter that is locked now but not for the
        /// next session counts as already disabled. The result of GetState is ignored, so the flags
        /// cached by the last successful call decide the outcome.
        /// </summary>
        public bool Disable()
        {
            bool result = true;
            try
            {
                // Make sure the next boot state is also disabled

                bool currentState = false;
                GetState(ref currentState);

                if (!isLocked && !isLockedForNextSession)
                {
                    // Already disabled
                    result = true;
                    return result;
                }

                if (isLocked == true && isLockedForNextSession == false)
                {
                    // Already disabled
                    result = true;
                    return result;
                }

                if (isLockedForNextSession)
                {
                    if (iGVFBWFMgrBaseObject != null)
                    {
                        // Prepare some variables that we will use as parameters for the delegated function
                        ParameterModifier[] paramModifier = new ParameterModifier[1];
                        paramModifier[0] = new ParameterModifier(2);
                        paramModifier[0][0] = false;    // Will not be modifying state

                        Type[] paramTypes = new Type[1];
                        paramTypes.SetValue(Type.GetType("System.Boolean"), 0);

                        // The same EnableFBWF member serves both Enable and Disable; its single
                        // bool argument picks the direction.
                        MethodInfo method = gvfbwfmgrType.GetMethod("EnableFBWF", paramTypes, paramModifier);

                        bool filterEnable = false;

                        object[] parameters = new object[1];
                        parameters.SetValue(filterEnable, 0);

                        // Invoke the method
                        method.Invoke(iGVFBWFMgrBaseObject, parameters);

                        m_log.Write("Disabled now", CommonLib.Logger.EventSeverity.information);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                result = false;
                m_log.Write("Error disabling filter " + e.Message);
            }
            return result;
        }
        /// <summary>
        /// Enable succeeds without a call whenever the next-session flag is already set. Otherwise
        /// it calls EnableFBWF(true), even if the filter is locked now.
        /// </summary>
        public bool Enable()
        {
            bool result = true;
            try
            {
                bool currentState = false;
                GetState(ref currentState);

                if (isLocked && isLockedForNextSession)
                {
                    result = true;
                    return result;
                }

                if (isLocked==false && isLockedForNextSession == true)
                {
                    // Already enabled
                    result = true;
                    return result;
                }
                if (!isLockedForNextSession)
                {
                    if (iGVFBWFMgrBaseObject != null)
                    {
                        // Prepare some variables that we will use as parameters for the delegated function
                        ParameterModifier[] paramModifier = new ParameterModifier[1];
                        paramModifier[0] = new ParameterModifier(2);
                        paramModifier[0][0] = false;    // Will not be modifying state

                        Type[] paramTypes = new Type[1];
                        paramTypes.SetValue(Type.GetType("System.Boolean"), 0);

                        MethodInfo method = gvfbwfmgrType.GetMethod("EnableFBWF", paramTypes, paramModifier);

                        bool filterEnable = true;

                        object[] parameters = new object[1];
                        parameters.SetValue(filterEnable, 0);

                        // Invoke the method
                        method.Invoke(iGVFBWFMgrBaseObject, parameters);
                        m_log.Write("Enabled filter", CommonLib.Logger.EventSeverity.information);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                result = false;
                m_log.Write("Error enabling filter " + e.Message);
            }
            return result;
        }
    }
}
