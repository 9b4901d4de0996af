/*
 * View tag that renders pcdata\network.csv as a table through NetworkConfList. It returns an empty
 * string when the file is missing or Init fails.
 */
namespace jp.co.belnoria.impl.view.tag {
    using jp.co.belnoria.appserver.resource.jxa;
    using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.view;
	using System.IO;

	using jp.co.belnoria.util;

	[Module(Name="CurrentNetworkConf")]
	public class CurrentNetworkConf : jp.co.belnoria.ws.view.tag.ITagHelper
	{
	    #region ITagHelper メンバ

		public object Process(object obj)
		{
            var csvpath = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "network.csv");

            if(File.Exists(csvpath))
            {
                var netconflist = new NetworkConfList();
                if(netconflist.Init(csvpath))
                {
                    return netconflist.Table();
                }
            }
			return "";
		}

		#endregion
	}
}
