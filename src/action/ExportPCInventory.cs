/*
 * Exports the PC inventory as CSV after refreshing every device. The text starts with
 * CSV_header.csv, then adds one transformed block per device. The result is written as UTF-8 to
 * exportlist.csv in a temp folder, whose path FileName exposes. Only the download name is sent in
 * the response.
 */
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Util;
using System.Net;
using System.Security.Principal;

namespace jp.co.belnoria.impl.action
{
	[Module(Name="ExportPCInventory")]
	public class ExportPCInventory : jp.co.belnoria.ws.controller.HttpAction, jp.co.belnoria.ws.controller.IExportAction
	{
		String _path;

		void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
		{
			var factory = DeviceManagerFactory.newFactory("PCDevice");
			var manager = factory.newManager();
			manager.UpdateAll();

			var temp = FileUtil.GetTempPath();
			Directory.CreateDirectory(temp);
			response.ContentType = "application/x-iosinspector-filename";
			var sb = new System.Text.StringBuilder();

			// ヘッダを取得しておく
			var csvheaderpath = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "CSV_header.csv");
			sb.AppendLine(File.ReadAllText(csvheaderpath));

			var xsltpath = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "CSV_Inventory.xslt");
			// Devices are ordered by UUID. CSV_Inventory.xslt turns each device's XML stream into
			// CSV text.
			foreach (var device in manager.List().OrderBy(n => n.UUID)) {
				using (var stream = device.OpenStream())
				{
					var csv = Util.XML.XslTransformToString(stream, xsltpath);
					sb.AppendLine(csv);
					stream.Close();
				}
			}

			_path = Path.Combine(temp, "exportlist.csv");
			File.WriteAllText(_path, sb.ToString(), Encoding.UTF8);

			response.ContentEncoding = Encoding.UTF8;
			{
				var filename = "inventory.csv";
				using (var ms = new MemoryStream())
				{
					// The response body is just the UTF-8 bytes of the name inventory.csv,
					// matching the filename content type set above.
					byte[] buff = Encoding.UTF8.GetBytes(filename);
					ms.Write(buff, 0, buff.Length);
					ms.Position = 0;
					ms.CopyTo(response.OutputStream);
					ms.Close();
				}
			}
		}

		/// <summary>
		/// Null until Proceed has run.
		/// </summary>
		String IExportAction.FileName { get { return _path; } }
	}
}
