/*
 * Manages the PC devices loaded from client\data\*.xml under the configured client directory.
 * Devices are keyed by serial, and common.xml is kept apart as the common device. UpdateAll
 * rebuilds everything and has to run before List, Get or DeleteAll, because only UpdateAll creates
 * the dictionary. DeleteAll locates each device's file by a name derived from a hash of its
 * serial.
 */
namespace jp.co.belnoria.impl.device {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.CodeDom.Compiler;
    using System.Security.Cryptography;

    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.profile;
    using jp.co.belnoria.ios.provisioning;
    using jp.co.belnoria.impl.ios.app;
    using jp.co.belnoria.impl.ios.profile;
    using jp.co.belnoria.util;
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.impl.ios.check;
	using jp.co.belnoria.ws;
	using jp.co.belnoria.impl;

    [ModuleAttribute(Name="PCDevice")]
    public partial class PCDeviceManager : IDeviceManager
    {
        const string licprefix = "W_";
        const string commonfile = "common.xml";

        Dictionary<string, IDeviceInfo> _devices;
        IDeviceInfo _common;

        #region IDeviceManager メンバ

        bool IDeviceManager.UpdateAll(bool force)
        {
            _devices = new Dictionary<string,IDeviceInfo>();
            _common = null;

            var basepath = WinDevice.GetClientDirectory();
            var path = Path.Combine(basepath, "client", "data");

			foreach (var item in Util.FileUtil.GetFiles(path, "*.xml", false))
			{
				// The common file is matched case-insensitively and is never listed as a device.
				if (string.Compare(item.Name, PCDeviceManager.commonfile, true) == 0)
				{
                    _common = new PCDeviceInfo(item.FullName);
                    continue;
				}

                IDeviceInfo dev = new PCDeviceInfo(item.FullName);
                // Files without a serial are skipped.
                if(string.IsNullOrEmpty(dev.UUID))
                {
                    continue;
                }

                // Two files with the same serial make Add throw an ArgumentException, which ends
                // the update.
                _devices.Add(dev.UUID, dev);
			}

            return true;
        }

        bool IDeviceManager.DeleteAll(bool removeFile)
        {
            var basepath = WinDevice.GetClientDirectory();
			// Without a client directory, nothing is deleted and the in-memory devices are kept.
			if(string.IsNullOrEmpty(basepath))
			{
				return true;
			}
			SHA1 sha = SHA1.Create();
            var path = Path.Combine(basepath, "client", "data");

			foreach(var item in _devices.Values)
			{
				// The expected file name is the SHA-1 of the UTF-8 serial as uppercase hex with
				// the dashes removed, plus ".xml"; files named any other way stay on disk.
				var hashstr = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(item.UUID)));
				var filename = Path.Combine(path, hashstr.Replace("-","") + ".xml");
				if(removeFile && File.Exists(filename))
				{
					File.Delete(filename);
				}
			}

			{
				var commonname = Path.Combine(path, PCDeviceManager.commonfile);
                if (removeFile && File.Exists(commonname))
                {
                    File.Delete(commonname);
                }
			}

			// The in-memory state is cleared even when removeFile is false.
			_devices.Clear();
			_common = null;
            return true;
        }

        IDeviceInfo IDeviceManager.Get(string uuid)
        {
			// A null or empty uuid returns the common device, which is null when no common.xml was
			// loaded.
			if(string.IsNullOrEmpty(uuid))
			{
				return _common;
			}

			IDeviceInfo dev;

			if(_devices.TryGetValue(uuid, out dev))
			{
				return dev;
			}

            return null;
        }

        IEnumerable<IDeviceInfo> IDeviceManager.List()
        {
            // Returns the dictionary's live value collection, so a later DeleteAll clears what
            // callers see.
            return _devices.Values;
        }

        #endregion
    }
}
