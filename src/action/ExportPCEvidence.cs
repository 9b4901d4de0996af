/*
 * Builds an evidence CSV covering every PC device known to the PC device manager. The header is
 * the first line of pcdata\CSV_header.csv, then the item titles from pcdata\items, then an
 * optional second header line. After the header comes one block per device, made by running its
 * XML file through CSV_Evidence.xslt in UUID order. The CSV goes to a temp file whose path
 * FileName returns, while the response body carries only a display file name.
 */
namespace jp.co.belnoria.impl.action {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Net;
    using System.Security.Principal;
    using System.IO;
    using Microsoft.CSharp.RuntimeBinder;

    using jp.co.belnoria.appserver.resource.jxa;
    using jp.co.belnoria.ws;
    using jp.co.belnoria.ws.controller;
    using jp.co.belnoria.impl.ios.device;
    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.app.policy;
    using jp.co.belnoria.ios.app.distribute;
    using jp.co.belnoria.ios.device.policy;
    using jp.co.belnoria.impl;
    using jp.co.belnoria.util;
    using jp.co.belnoria.exception;

	[ModuleAttribute(Name="ExportPCEvidence")]
    public class ExportPCEvidence : HttpAction, IExportAction
    {
        /// <summary>
        /// Set by Proceed; FileName returns null until Proceed has run on this instance.
        /// </summary>
        private string _path;

        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var factory = DeviceManagerFactory.newFactory("PCDevice");
            var dmanager = factory.newManager();

            // Must run before List, because the PC manager builds its device dictionary only
            // inside UpdateAll.
            dmanager.UpdateAll(false);

            var tempDir = Util.FileUtil.GetTempPath();
            Directory.CreateDirectory(tempDir);

            response.ContentType = "application/x-iosinspector-filename";

            var sb = new StringBuilder();
			
            var csvheaderpath = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "CSV_header.csv");
			var csvheader = File.ReadAllLines(csvheaderpath);

            var listFile = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "items");
            // With no items file, this single blank entry still yields one empty header column, so
            // the first line becomes the first header line plus ",".
            var fullitems = new string[]{""};

            if(File.Exists(listFile))
            {
                fullitems = File.ReadAllLines(listFile);
            }

            // Titles are appended directly after the first header line, with nothing between them.
            sb.Append(csvheader[0]);

			foreach(var item in fullitems)
            {
                if(!string.IsNullOrEmpty(item))
			    {
					string title;

					// An item written as "key;title" contributes only its second field; for
					// example, "cpu;CPU" splits to {"cpu","CPU"} and the column header is "CPU".
					if(item.Contains(";"))
					{
						var both = item.Split(new []{';'});
						title = both[1];
					}
					else
					{
						title = item;
					}

				    sb.Append(title);
                }
                else
                {
                    // A blank items line still produces an empty column, so header positions keep
                    // matching the lines of the items file.
                    sb.Append("");
                }
                sb.Append(",");
            }

			sb.AppendLine();

			if(csvheader.Count() > 1)
			{
				sb.AppendLine(csvheader[1]);
			}

            var xsltpath = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "CSV_Evidence.xslt");

            foreach (var item in dmanager.List().OrderBy(n => n.UUID))
            {
                var input = item.OpenStream();
                // Each device's own XML is transformed to its CSV text by the stylesheet, with no
                // parameters passed.
                var csv = Util.XML.XslTransformToString(input, xsltpath, null);
				sb.AppendLine(csv);

				input.Close();
            }

            _path = Path.Combine(tempDir, "evidencelist.csv");
            // The temp file evidencelist.csv is overwritten on every export and written as UTF-8.
            File.WriteAllText(_path, sb.ToString(), System.Text.Encoding.UTF8);

            response.ContentEncoding = Encoding.UTF8;
            // The response body is only this UTF-8 file name, and the content type marks it as a
            // file name.
            var filename = "設定結果.csv";
            using (var writer = new MemoryStream())
            {
				var buff = Encoding.UTF8.GetBytes(filename);
                writer.Write(buff, 0, buff.Length);

                writer.Position = 0;
                writer.CopyTo(response.OutputStream);

                writer.Close();
            }
        }
    
        #endregion

        #region IExportAction メンバ

        public string FileName
        {
            get { return _path; }
        }

        #endregion
    }
}
