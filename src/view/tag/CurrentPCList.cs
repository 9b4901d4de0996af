/*
 * Two tag helpers over the PCDevice manager, each refreshing all devices before reading them.
 * CurrentPCList renders an HTML table with a checked mark, serial and name for every device, plus
 * one column per entry in pcdata\items. Each entry is expanded with the InParam names from the
 * client's methods.xml in the same way ExportNetwork expands its columns. An extra first row shows
 * the device returned for an empty id. CountPCList outputs the device count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;

using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;

namespace jp.co.belnoria.impl.view.tag
{
    [Module(Name = "CurrentPCList")]
    public class CurrentPCList : ITagHelper
    {
        #region ITagHelper メンバ

        object ITagHelper.Process(object obj)
        {
            DeviceManagerFactory factory = DeviceManagerFactory.newFactory("PCDevice");
            IDeviceManager mgr = factory.newManager();
            mgr.UpdateAll();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table class=\"t_ellipsis\">");
            sb.AppendLine("<tr>");
            sb.AppendLine("<th class=\"t_top\" width=\"50\">設定済み</th>");
            sb.AppendLine("<th class=\"t_top\" width=\"180\" title=\"シリアル番号\">シリアル番号</th>");
            sb.AppendLine("<th class=\"t_top\" width=\"130\" title=\"PC名\">PC名</th>");

            // クライアントパスが間違っていていれば諦める
            string filepath = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "items");

            // Defaults to a single empty line, so a missing items file yields no extra columns
            // instead of an error.
            string[] userdatas = new string[] { "" };
            if (File.Exists(filepath))
            {
                userdatas = File.ReadAllLines(filepath);
            }

            // Without a client directory or a readable methods.xml, the whole table is replaced by
            // an empty string even though the header row was already started.
            if (string.IsNullOrEmpty(WinDevice.GetClientDirectory()))
            {
                // クライアントアプリが展開されていない場合
                return "";
            }

            // This methods.xml is read from the client directory, not from pcdata\client as the
            // import and export actions do.
            string methodpath = Path.Combine(WinDevice.GetClientDirectory(), "client", "methods.xml");
            
            MethodXml methodxml = new MethodXml(methodpath);
            if (!methodxml.Initialized)
            {
                return "";
            }
            List<string> getmethods = new List<string>();

            foreach (string userdata in userdatas)
            {
                if (string.IsNullOrEmpty(userdata))
                {
                    continue;
                }

                string getmethod;
                string setmethod;

                if (userdata.Contains(";"))
                {
                    string[] split = userdata.Split(';');
                    getmethod = split[0];
                    setmethod = split[1];
                }
                else
                {
                    getmethod = userdata;
                    setmethod = userdata;
                }

                // データ取得側に詳細列挙型が存在しないかチェック
                string[] valuenames = methodxml.GetValueNames(setmethod);

                if (valuenames == null)
                {
                    sb.AppendFormat("<th class=\"t_top\" width=\"130\" title=\"{0}\">{0}</th>", setmethod);
                    getmethods.Add(getmethod);
                    continue;
                }

                // A single InParam name keeps the plain column title but reads the value as
                // "get[param]".
                if (valuenames.Count() == 1)
                {
                    sb.AppendFormat("<th class=\"t_top\" width=\"130\" title=\"{0}\">{0}</th>", setmethod);

                    string methodparam = string.Format("{0}[{1}]", getmethod, valuenames[0]);
                    getmethods.Add(methodparam);
                    continue;
                }

                // For example, the entry "GetProxy;Proxy" with InParam names host and port gives
                // the titles "Proxy[host]" and "Proxy[port]" and reads "GetProxy[host]" and
                // "GetProxy[port]".
                foreach (string valuename in valuenames)
                {
                    string title = string.Format("{0}[{1}]", setmethod, valuename);
                    sb.AppendFormat("<th class=\"t_top\" width=\"130\" title=\"{0}\">{0}</th>", title);

                    string methodparam = string.Format("{0}[{1}]", getmethod, valuename);
                    getmethods.Add(methodparam);

                }
                
            }

            sb.AppendLine("</tr>");

            // The device fetched with an empty id is shown as the "all" row, with dashes in the
            // fixed columns, only when the manager returns one.
            IDeviceInfo all = mgr.Get(string.Empty);

            if (all != null)
            {
                sb.AppendLine("<tr>");
                sb.Append("<td class=\"t_line02 no_img\">-</td>");
                sb.Append("<td class=\"t_line01 no_img\">すべて</td>");
                sb.Append("<td class=\"t_line01 no_img\">-</td>");

                foreach (string m in getmethods)
                {
                    // Convert.ToString turns a null value into an empty cell, and the text is
                    // HTML-encoded before going into both the title and the cell body.
                    sb.AppendFormat("<td class=\"t_line04 no_img\" title=\"{0}\">{0}</td>", WebUtility.HtmlEncode(Convert.ToString(all.Value(m))));
                }

                sb.AppendLine("</tr>");
            }

            // Rows are sorted by UUID; getmethods follows the header column order, so each row's
            // cells line up under their headings.
            foreach (IDeviceInfo info in mgr.List().OrderBy(n => n.UUID))
            {
                sb.AppendLine("<tr>");
                sb.AppendFormat("<td class=\"t_line02 no_img\">{0}</td>", info.IsChecked ? "○" : "");
                sb.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", WebUtility.HtmlEncode(info.UUID));
                sb.AppendFormat("<td class=\"t_line01 no_img\">{0}</td>", WebUtility.HtmlEncode(info.Name));

                foreach (string m in getmethods)
                {
                    sb.AppendFormat("<td class=\"t_line04 no_img\" title=\"{0}\">{0}</td>", WebUtility.HtmlEncode(Convert.ToString(info.Value(m))));
                }

                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");

            return sb.ToString();
        }

        #endregion
    }

    [Module(Name = "CountPCList")]
    public class CountPCList : ITagHelper
    {
        #region ITagHelper メンバ

        object ITagHelper.Process(object obj)
        {
            DeviceManagerFactory factory = DeviceManagerFactory.newFactory("PCDevice");
            IDeviceManager mgr = factory.newManager();
            mgr.UpdateAll();

            
            // Counts every device regardless of its checked state.
            return mgr.List().Count().ToString();
        }

        #endregion
    }
}
