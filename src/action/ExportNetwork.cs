/*
 * Holds the HTTP actions of the network configuration workflow. ImportNetworkConf parks an
 * uploaded file as pcdata\tmpnetwork.csv. ApplyNetworkConf parses the checked tmp2network.csv
 * again, saves the list and keeps the CSV as pcdata\network.csv. ExportNetwork builds a CSV header
 * line from a list of method entries and the InParam names in methods.xml, writes it to a
 * temporary file exposed through IExportAction.FileName, and sends only the download file name in
 * the response body.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Principal;
using System.Net;
using System.Linq;

using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

using Util;

namespace jp.co.belnoria.impl.action
{
    [Module(Name = "ExportNetwork")]
    public class ExportNetwork : HttpAction , IExportAction
    {
        /// <summary>
        /// Set during Proceed and read through IExportAction.FileName, so FileName stays null if
        /// Proceed returned before building the header.
        /// </summary>
        private string _path; // csvファイルパス

        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            string wired = request.GetParameter("wired");

            // テンポラリフォルダの作成
            string tmp = FileUtil.GetTempPath();
            Directory.CreateDirectory(tmp);

            StringBuilder sb = new StringBuilder();
            string progdir = Application.GetProgramDirectory();
            string filepath = Path.Combine(progdir, "pcdata", "initial_wifi");

            // Only wired=1 selects initial_wired; a missing or any other value uses initial_wifi.
            if (!string.IsNullOrEmpty(wired) && wired == "1")
            {
                filepath = Path.Combine(progdir, "pcdata", "initial_wired");
            }

            // Each non-empty line names a method either once, used for both sides, or as
            // "get;set"; text after a second semicolon is ignored.
            string[] userdatas = File.ReadAllLines(filepath);

            // クライアントパスが間違っていていれば諦める
            string methodpath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "client", "methods.xml");
            
            MethodXml methodxml = new MethodXml(methodpath);
            if (!methodxml.Initialized)
            {
                response.ContentType = "application/x-iosinspector-error";
                return;
            }

            response.ContentType = "application/x-iosinspector-filename";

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
                    sb.AppendFormat("{0},", setmethod);
                    getmethods.Add(getmethod);
                    continue;
                }

                // With exactly one InParam name the column keeps the plain set name, so a later
                // import treats it as unbracketed and CreateDataFile nests it under that single
                // parameter again.
                if (valuenames.Count() == 1)
                {
                    sb.AppendFormat("{0},", setmethod);

                    string methodparam = string.Format("{0}[{1}]", getmethod, valuenames[0]);
                    getmethods.Add(methodparam);
                    continue;
                }

                foreach (string valuename in valuenames)
                {
                    string title = string.Format("{0}[{1}],", setmethod, valuename);
                    sb.AppendFormat(title);

                    string methodparam = string.Format("{0}[{1}]", getmethod, valuename);
                    getmethods.Add(methodparam);

                }
                
            }

            _path = Path.Combine(tmp, "initiallist.csv");

            // Every column is followed by a comma, so the line ends with a trailing comma and has
            // no newline.
            File.WriteAllText(_path, sb.ToString(), Encoding.UTF8);

            response.ContentEncoding = Encoding.UTF8;

            // The body carries only this download name; the CSV itself is reached through
            // IExportAction.FileName.
            string filename = "networkconf.csv";

            using (MemoryStream stream = new MemoryStream())
            {
                byte[] data = Encoding.UTF8.GetBytes(filename);
                stream.Write(data, 0, data.Length);


                // ストリームを先頭に戻す
                stream.Position = 0;
                stream.CopyTo(response.OutputStream);
                stream.Close();
            }
        }

        #endregion
        #region IExportAction メンバ

        string IExportAction.FileName
        {
            get { return _path; }
        }

        #endregion
    }

    [Module(Name = "ApplyNetworkConf")]
    public class ApplyNetworkConf : HttpAction
    {
        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            // Reads the file that CheckNetworkConf left behind and parses it again, since nothing
            // from that check was kept.
            string filepath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmp2network.csv");
            response.ContentType = "application/x-pclist-import-error";

            if (File.Exists(filepath))
            {
                NetworkConfList nwlist = new NetworkConfList();
                if (nwlist.Init(filepath))
                {
                    // The list is saved to networklist.xml before the CSV replaces network.csv, so
                    // SetupNWAgent can load it afterwards.
                    nwlist.Save();

                    string orgpath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "network.csv");
                    if (File.Exists(orgpath))
                    {
                        File.Delete(orgpath);
                    }

                    File.Move(filepath, orgpath);

                    response.ContentType = "application/x-pclist-import-complete";
                }
            }
        }

        #endregion
    }

    [Module(Name = "ImportNetworkConf")]
    public class ImportNetworkConf : HttpAction
    {
        #region HttpAction メンバ

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            // The upload is moved rather than copied, so it no longer exists at request.File; this
            // action sets no content type.
            if (!string.IsNullOrEmpty(request.File) && File.Exists(request.File))
            {
                // テンポラリファイルの作成
                string tmp = Path.Combine(Application.GetProgramDirectory(), "pcdata", "tmpnetwork.csv");

                if(File.Exists(request.File))
                {
                    if (File.Exists(tmp))
                    {
                        File.Delete(tmp);
                    }

                    File.Move(request.File, tmp);
                }
            }
        }

        #endregion
    }
}
