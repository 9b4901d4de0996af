/*
 * Applies a previously uploaded PC list from pcdata\tmp2list.csv. When PCList.Init accepts the
 * file, the list is saved, written out as one common file or as per-PC data files depending on
 * Common, and the temporary CSV is deleted. The content type starts as the generic error and
 * changes to import-complete only after all of these steps finish.
 */
using System.IO;

using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using Util;

namespace jp.co.belnoria.impl.action
{
    [Module(Name = "ApplyPCList")]
    public class ApplyPCList : HttpAction
    {
        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, System.Net.HttpListenerResponse response)
        {
            string filepath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmp2list.csv");
            response.ContentType = "application/x-pclist-import-error";

            if (File.Exists(filepath))
            {
                PCList pclist = new PCList();
                if (pclist.Init(filepath))
                {
                    pclist.Save();

                    if (pclist.Common)
                    {
                        pclist.SaveCommonFile();
                    }
                    else
                    {
                        pclist.SaveDataFiles();
                    }

                    File.Delete(filepath);

                    response.ContentType = "application/x-pclist-import-complete";
                }
            }
        }

        #endregion
    }
}
