/*
 * Registered as "PCDevice", the name the actions pass to DeviceManagerFactory.newFactory; each
 * call returns a new, empty PCDeviceManager that still needs UpdateAll.
 */
namespace jp.co.belnoria.impl.device {
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.policy;
    using jp.co.belnoria.impl.ios.device.policy;
    using jp.co.belnoria.impl.ios.policy;
	using jp.co.belnoria.ws;

	[ModuleAttribute(Name="PCDevice")]
	public class PCDeviceManagerFactory : DeviceManagerFactory
    {
        #region DeviceManagerFactory メンバ

        override public IDeviceManager newManager()
        {
            return new PCDeviceManager();
        }

        #endregion
    }
}
