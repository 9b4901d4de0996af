/*
 * Shows a preview table of the configuration waiting in pcdata\tmp2network.csv by parsing it
 * afresh with NetworkConfList.Init. A missing file or any parse failure renders nothing, so errors
 * are reported only through CheckNetworkConf.
 */
using System.IO;

using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using Util;

namespace jp.co.belnoria.impl.view.tag
{
    [Module(Name = "NewNetworkConf")]
    public class NewNetworkConf : ITagHelper
    {
        #region ITagHelper メンバ

        object ITagHelper.Process(object obj)
        {
            string filepath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmp2network.csv");
            if (File.Exists(filepath))
            {
                NetworkConfList nwlist = new NetworkConfList();
                if (nwlist.Init(filepath))
                {
                    return nwlist.Table();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        #endregion
    }
}
