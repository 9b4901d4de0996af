/*
 * Exports a CSV with one row per PC. Each row holds the serial, then the value of every configured
 * item. Items from pcdata\items are expanded through the value names in methods.xml, so one item
 * becomes one column or one column per value name. At the same time, a parallel list of lookup
 * keys is built in the same order, so each device's cells line up with the header. If methods.xml
 * cannot be initialised, the action answers with a noprog content type and writes no file.
 */
namespace jp.co.belnoria.impl.action {
    using System;
    using System.Net;
    using System.Linq;
    using System.Collections.Generic;
    using System.Security.Principal;
	using System.IO;
	using System.Text;

	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.controller;
	using jp.co.belnoria.impl.ios.device;
	using jp.co.belnoria.impl;
	using jp.co.belnoria.ios.check;
	using jp.co.belnoria.ios.device;
	using jp.co.belnoria.util;
	using jp.co.belnoria.ios.diagnostic;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.app.policy;
    using jp.co.belnoria.ios.app.distribute;
    using jp.co.belnoria.ios.device.policy;

	[ModuleAttribute(Name="ExportPCList")]
    public class ExportPCList : HttpAction, IExportAction
    {
        private string _path;

        #region HttpAction メンバ

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            var factory = DeviceManagerFactory.newFactory("PCDevice");
            var dmanager = factory.newManager();

            dmanager.UpdateAll(false);

            var tempDir = Util.FileUtil.GetTempPath();
            Directory.CreateDirectory(tempDir);

			var sb = new StringBuilder();
	
			sb.Append("SerialNumber,");

			var listFile = Path.Combine(Util.Application.GetProgramDirectory(), "pcdata", "items");
			// Blank lines are skipped below, so unlike the evidence export they add no column.
			var fullitems = new string[]{""};

			if(File.Exists(listFile))
			{
				fullitems = File.ReadAllLines(listFile);
			}

            var methodpath = Path.Combine(WinDevice.GetClientDirectory(),"client", "methods.xml");
            var xmlMethods = new MethodXml(methodpath);

            // Nothing is written and _path is left unset on this path.
            if(!xmlMethods.Initialized)
            {

                response.ContentType = "application/x-iosinspector-noprog";
                return;
            }

            response.ContentType = "application/x-iosinspector-filename";

            // Holds one lookup key per header column after SerialNumber, in the same order, so row
            // cells line up with their headers.
            var itemlist = new List<string>();

			foreach(var item in fullitems)
			{
			    if(!string.IsNullOrEmpty(item))
			        {
					string title, eng;

					// In "key;title", the first field builds the device lookup key, and the second
					// is both the header text and the name looked up in methods.xml.
					if(item.Contains(";"))
					{
						var both = item.Split(new []{';'});
						eng = both[0];
						title = both[1];
					}
					else
					{
						eng = item;
						title = item;
					}

	                var values = xmlMethods.GetValueNames(title);
                    // No value names means one column, whose lookup key is the plain key part.
                    if(values == null)
                    {
	                    sb.AppendFormat("{0},", title);
                        itemlist.Add(eng);
                        continue;
                    }

                    // With exactly one value name, the header stays the bare title but the key
                    // gets the value suffix; for example, "mem;Memory" with value "Size" gives
                    // header "Memory" and key "mem[Size]".
                    if(values.Count() == 1)
                    {
	                    sb.AppendFormat("{0},", title);
                        var methodparam = string.Format("{0}[{1}]",eng, values[0]);
                        itemlist.Add(methodparam);
                        continue;
                    }

                    // With several value names, each becomes its own column headed "title[value]"
                    // and looked up as "key[value]".
                    foreach(var value in values)
                    {
                        var lineitem = string.Format("{0}[{1}],", title, value);
	                    sb.Append(lineitem);

                        var methodparam = string.Format("{0}[{1}]",eng, value);
                        itemlist.Add(methodparam);
                    }
                }
            }

			sb.AppendLine();

			foreach (var d in dmanager.List().OrderBy(n => n.UUID))
			{
				// Every cell, the last included, is followed by a comma, so data rows end in a
				// trailing comma just as the header does.
				sb.AppendFormat("{0},", CsvCell(d.UUID));

                foreach(var item in itemlist)
                {
                    // A PC device returns "" for a key it does not hold, which gives an empty
                    // cell.
                    sb.AppendFormat("{0},", CsvCell(d.Value(item)));
                }

				sb.AppendLine();
			}
			
			_path = Path.Combine(tempDir, "exportlist.csv");
			File.WriteAllText(_path, sb.ToString(), System.Text.Encoding.UTF8);

            response.ContentEncoding = Encoding.UTF8;
            var filename = "pclist.csv";
            using (var writer = new MemoryStream())
            {
                var buff = Encoding.UTF8.GetBytes(filename);
                writer.Write(buff, 0, buff.Length);

                writer.Position = 0;
                writer.CopyTo(response.OutputStream);

                writer.Close();
            }
        }

        /// <summary>A CSV cell, quoted when the value holds a comma, a quote or a line break.</summary>
        static string CsvCell(object value)
        {
            var text = Convert.ToString(value);
            // Convert.ToString turns null into "". Some examples: a,b becomes "a,b" with quotes
            // around it, and say "hi" becomes "say ""hi""" with its quotes doubled.
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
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
