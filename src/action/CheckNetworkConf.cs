/*
 * Second step of the network configuration upload. It moves pcdata\tmpnetwork.csv, which
 * ImportNetworkConf leaves behind, to tmp2network.csv. It then parses the file with
 * NetworkConfList.Init only to check it, saving nothing. The content type reports the outcome, and
 * on failure the ErrorRow and ErrorColumn headers carry the position where Init stopped.
 */
using System.IO;
using System.Net;
using System.Security.Principal;

using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

using Util;

namespace jp.co.belnoria.impl.action
{
    [Module(Name = "CheckNetworkConf")]
    public class CheckNetworkConf : HttpAction
    {
        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            // リストアップロード情報をチェック
            // この時点ではまだ内容は適用しない
            string filepath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmpnetwork.csv");

            if (File.Exists(filepath))
            {
                string saveFilePath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmp2network.csv");

                // An earlier candidate is deleted first because File.Move fails when the
                // destination already exists.
                if (File.Exists(saveFilePath))
                {
                    File.Delete(saveFilePath);
                }

                // The file is moved before validation, so a rejected file still sits at
                // tmp2network.csv and tmpnetwork.csv is gone either way.
                File.Move(filepath, saveFilePath);

                NetworkConfList nwlist = new NetworkConfList();
                if (nwlist.Init(saveFilePath))
                {
                    response.ContentType = "application/x-pclist-import-ok";
                    return;
                }

                // Row and Column are 0 when the failure came before any line was read, such as a
                // missing methods.xml.
                response.Headers.Add("ErrorRow", nwlist.Row.ToString());
                response.Headers.Add("ErrorColumn", nwlist.Column.ToString());

                switch (nwlist.ImportError)
                {
                    case PCImportError.NoHeader:
                        response.ContentType = "application/x-pclist-import-error-noheader";
                        break;
                    case PCImportError.DuplicateHeader:
                        response.ContentType = "application/x-pclist-import-error-duplicateheader";
                        break;
                    case PCImportError.Count:
                        response.ContentType = "application/x-pclist-import-error-count";
                        break;
                    case PCImportError.DuplicateKey:
                        response.ContentType = "application/x-pclist-import-error-duplicatekey";
                        break;
                    case PCImportError.InvalidFormat:
                        response.ContentType = "application/x-pclist-import-error-invalid";
                        break;
                    // NotFound and any other error kind fall back to the generic error type.
                    default:
                        response.ContentType = "application/x-pclist-import-error";
                        break;
                }

            }
            else
            {
                response.ContentType = "application/x-pclist-import-none";
            }
        }

        #endregion
    }
}
