/*
 * View tag that shows pcdata\tmp2list.csv, the file CheckPCList leaves after each check, as a
 * PCList table. It returns an empty string when the file is missing or fails validation, so a
 * rejected import shows nothing.
 */
namespace jp.co.belnoria.impl.view.tag {
    using jp.co.belnoria.appserver.resource.jxa;
    using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.view;
	using System.IO;

	using jp.co.belnoria.impl.device;
	using jp.co.belnoria.util;

	[Module(Name="NewPCList")]
	public class NewPCList : jp.co.belnoria.ws.view.tag.ITagHelper
	{
	    #region ITagHelper メンバ

		public object Process(object obj)
		{
            var tmpPath = Path.Combine(Util.Application.GetProgramDirectory(),"pcdata", "tmp2list.csv");

            if(File.Exists(tmpPath))
            {
                var pclist = new PCList();
                if(pclist.Init(tmpPath))
                {
                    return pclist.Table();
                }
                else
                {
                    return "";
                }
            }

			return "";
		}

		#endregion
	}
}
