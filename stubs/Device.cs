// Stand-in for the server framework's device contracts (jp.co.belnoria.ios.device). Only what src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.device
{
    public interface IDeviceInfo
    {
        string UUID { get; }
        string Name { get; }
        bool IsChecked { get; }
        DateTime Registered { get; }
        object Value(string name);
        Stream OpenStream();
    }

    public interface IDeviceManager
    {
        bool UpdateAll(bool force = false);
        bool DeleteAll(bool removeFile);
        IDeviceInfo Get(string uuid);
        IEnumerable<IDeviceInfo> List();
    }

    public abstract class DeviceManagerFactory
    {
        public abstract IDeviceManager newManager();

        /// <summary>Creates the loaded factory class marked with the module name, or null when none is.</summary>
        public static DeviceManagerFactory newFactory(string name)
        {
            foreach (var type in ModuleAttribute.Find<DeviceManagerFactory>(AppDomain.CurrentDomain.GetAssemblies(), name))
            {
                return (DeviceManagerFactory)Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
