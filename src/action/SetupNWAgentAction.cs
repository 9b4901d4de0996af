/*
 * Deploys the saved network configuration to the folder given by the dst parameter. For each key
 * in the list loaded from networklist.xml it creates dst\key, copies the pcdata\client folder into
 * it and writes data\initial.xml with that key's values. Once every key succeeds the saved list is
 * cleared, so a second run reports noconf. Any exception sets the io-error type and leaves the
 * saved list in place.
 */
using System;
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
    [Module(Name = "SetupNWAgent")]
    public class SetupNWAgentAction : HttpAction
    {
        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            //ファイルを指定せずに実行
            string dst = request.GetParameter("dst");
            if (string.IsNullOrEmpty(dst))
            {
                response.ContentType = "application/x-setup-null-error";
                return;
            }

            //設定情報が読み込まれていない状態で実行
            NetworkConfList nwlist = NetworkConfList.Load();
            if (nwlist == null)
            {
                response.ContentType = "application/x-setup-noconf-error";
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(dst))
                {
                    nwlist.ReadItemFile();

                    foreach (string key in nwlist.Keys)
                    {
                        string outpath = Path.Combine(dst, key);
                        // Keys that would resolve outside dst, such as "..\other", are skipped
                        // without error.
                        if (!NetworkConfList.IsUnderDirectory(dst, outpath))
                        {
                            continue;
                        }

                        if (!Directory.Exists(outpath))
                        {
                            Directory.CreateDirectory(outpath);
                        }

                        FileUtil.CopyDirectory(Path.Combine(Application.GetProgramDirectory(), "pcdata", "client"), outpath);

                        // SaveInitialFile receives dst rather than outpath because it appends the
                        // key itself.
                        nwlist.SaveInitialFile(key, dst);
                    }
                }

                response.ContentType = "application/x-setup-success";

                NetworkConfList.Clear();
            }
            catch
            {
                response.ContentType = "application/x-setup-io-error";
            }

        }

        #endregion
    }
}
