/*
 * Outputs, as text, how many PC devices are marked checked, after the PCDevice manager refreshes
 * all devices with UpdateAll. The count is recomputed on every render.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.view.tag
{
    [Module(Name = "CountDonePCList")]
    public class CountDonePCList : ITagHelper
    {
        #region ITagHelper メンバ

        object ITagHelper.Process(object obj)
        {
            DeviceManagerFactory factory = DeviceManagerFactory.newFactory("PCDevice");
            IDeviceManager mgr = factory.newManager();
            mgr.UpdateAll();

            return mgr.List().Where(n => n.IsChecked).Count().ToString();
        }

        #endregion
    }
}
