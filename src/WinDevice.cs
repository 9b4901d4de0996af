/*
 * Reads the clientPath key of the Windows section in conf\config.ini under the program directory;
 * the PC device manager and the PC list actions build their paths on it.
 */
namespace jp.co.belnoria.impl {
	using jp.co.belnoria.impl;
	using jp.co.belnoria.impl.device;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.util;
    using jp.co.belnoria.ws;

    internal class WinDevice
    {
        public static string GetClientDirectory()
        {
			var filename = System.IO.Path.Combine(Util.Application.GetProgramDirectory(), @"conf\config.ini");
			var section = "Windows";
			var key = "clientPath";
			var value = Util.Ini.Read(section,key,filename);

            return value;
        }
    }
}
