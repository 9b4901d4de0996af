/*
 * Unauthenticated endpoint that answers a PC's registration request. It answers "0" when
 * pcdata\<serial>.txt is missing or resolves outside pcdata. Otherwise it answers with the PCList
 * entries for that serial as tab-separated lines, or with "1" when there is no list or no entry
 * for the serial.
 */
namespace jp.co.belnoria.impl.win.action
{
    using System;
    using System.Net;
    using System.Security.Principal;
    using System.IO;
    using System.Collections.Generic;
	using System.Text;

	using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.controller;
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.authority;
    using jp.co.belnoria.ios.device.@event;
    using jp.co.belnoria.ios.device.information;
    using jp.co.belnoria.ios.diagnostic;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.profile;
    using jp.co.belnoria.license;
    using jp.co.belnoria.exception;
    using jp.co.belnoria.impl.app;
    using jp.co.belnoria.impl.ios.license;

    using jp.co.belnoria.impl.device;

    [ModuleAttribute(Name="PCRegisterAction", requireAuth=false)]
    public class PCRegisterAction : HttpAction
    {
        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var serial = request.GetParameter("SerialNumber");
            var answer = "1";

            var path = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata");
            // Creating the directory has no effect when it already exists, and makes sure the base
            // path resolves for the containment check.
            Directory.CreateDirectory(path);

            var serialfile = Path.Combine(path, serial + ".txt");

            // The serial comes straight from the request, so a value such as "..\x" resolves
            // outside pcdata and gets "0".
            if(!IsInDirectory(path, serialfile) || !File.Exists(serialfile))
            {
                answer = "0";
			}
			else
			{
				var list = PCList.Load();
				if(list != null)
				{
					var values = list.Values(serial);
					if(values != null)
					{
						var sb = new StringBuilder();

						foreach(var item in values)
						{
							// Each pair is written as "name<TAB>value<CR><LF>"; for example,
							// ("Dept","Sales") becomes "Dept\tSales\r\n".
							sb.AppendFormat("{0}\t{1}\r\n", item.Item1, item.Item2);
						}

						answer = sb.ToString();
					}
				}
			}

           using(var writer = new MemoryStream())
            {
                var buff = Encoding.UTF8.GetBytes(answer);
                writer.Write(buff, 0, buff.Length);

                writer.Position = 0;
                response.ContentLength64 = buff.Length;
                writer.CopyTo(response.OutputStream);

                writer.Close();
            }
        }

        private static bool IsInDirectory(string baseDir, string file)
        {
            // The trailing separator stops a sibling such as pcdata2 from matching the prefix
            // pcdata; the comparison ignores case, as Windows paths do.
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
