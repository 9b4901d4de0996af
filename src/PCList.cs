/*
 * Loads a Shift_JIS CSV of per-PC settings into a dictionary keyed by the first column. Each cell
 * is checked against methods.xml and the wired/wireless IP–DHCP pairing, and the position of the
 * first failure is recorded. Init must run first; afterwards the instance can be persisted with
 * Save/Load, rendered as an HTML table, or written out as XML data files. SaveDataFiles writes one
 * file per key, SaveCommonFile writes only the first entry to common.xml, and both build the XML
 * through CreateDataFile and rewrite the items list from the first file written.
 */
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.IO;
using jp.co.belnoria.http.session;
using System.Runtime.Serialization;
using jp.co.belnoria.so.access;
using System.Xml;
using System.Net;
using Util;
using System.Security.Cryptography;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.impl
{
	/// <summary>
	/// Serialized by DataContract with an empty namespace; only members marked DataMember survive
	/// Save/Load, so the import error fields are not persisted.
	/// </summary>
	[DataContractAttribute(Namespace="")]
	public class PCList
	{
		/// <summary>
		/// Under the program directory, where Save creates the pcdata folder.
		/// </summary>
		static readonly string xmlFile = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata\pcList.xml");

		/// <summary>
		/// Key is the first CSV column of a row, an empty string for the row meaning all PCs. Value
		/// is the list of (header name, cell) pairs in header order, skipping columns whose header
		/// is empty.
		/// </summary>
		[DataMemberAttribute]
		Dictionary<string, List<Tuple<string,string>>> _contents;

		[DataMemberAttribute]
		string _keyname;

		/// <summary>
		/// Error state set by Init. _row is the 1-based count of lines read, including the header.
		/// _column is the 1-based column being validated, 0 when no cell was being checked. _serial
		/// is the key of the last row read. _data is the failing header name for InvalidFormat, or
		/// "0"/"1" for Constraint.
		/// </summary>
		PCImportError _importError;
		int _row;
		int _column;
		string _serial;
		string _data;
		/// <summary>
		/// True once a row with an empty key has been read; Table then shows すべて in every key cell.
		/// </summary>
		[DataMemberAttribute]
		bool _common;

		public string Keyname{ get { return _keyname; } }
		/// <summary>
		/// Returns the stored list itself, not a copy, or null when the key was never imported.
		/// </summary>
		public List<Tuple<string,string>> Values(string keyvalue) {
			if (_contents.ContainsKey(keyvalue)) {
				return _contents[keyvalue];
			}
			return null;
		}

		public PCImportError ImportError { get { return _importError; } }
		public int Row { get { return _row; } }
		public int Column { get { return _column; } }
		public string ErrorSerial { get { return _serial; } }
		public string ErrorData { get { return _data; } }
		public bool Common { get { return _common; } }

		public PCList() {
			_contents = new Dictionary<string, List<Tuple<string, string>>>();
		}

		Dictionary<string, string> _itemname;
        /// <summary>
        /// Replaces _itemname with a new empty dictionary on each call.
        /// </summary>
        public void ReadItemFile()
        {
			var pcdir = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "items");
			_itemname = new Dictionary<string, string>();
        }

		public bool Init(string csvfile)
		{
            // Row and column restart at 0 on each call, but _contents does not. Keys kept from an
            // earlier call on this instance count as duplicates, and rows accepted before a
            // failure stay stored.
            _row = 0;
            _column = 0;

			if (!File.Exists(csvfile))
			{
				_importError = PCImportError.NotFound;
                return false;
			}

			// Validation rules come from methods.xml under the program directory. When it cannot
			// be loaded, the failure is reported as NotFound, the same code as a missing CSV.
			var methodfile = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "client", "methods.xml");
			var methods = new MethodXml(methodfile);
			if (!methods.Initialized) {
				_importError = PCImportError.NotFound;
				return false;
			}

			// Input is read as Shift_JIS comma-separated text, with field splitting and quoting
			// handled by TextFieldParser.
			using (TextFieldParser parser = new TextFieldParser(csvfile, Encoding.GetEncoding("Shift_JIS")))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.SetDelimiters(",");

				// An empty file skips the loop entirely, and Init still returns true with no
				// entries.
				if (!parser.EndOfData)
				{
					var header = parser.ReadFields();
					_row++;
					if (header.Length < 1) {
						_importError = PCImportError.NoHeader;
						return false;
					}
					// The first header cell only names the key column and is never validated.
					_keyname = header[0];

					_common = false;

					while (!parser.EndOfData)
					{
						var fields = parser.ReadFields();
						_row++;
                        _column = 0;
                        // Every data row must have exactly as many fields as the header. For
                        // example, a 5-column header with a 4-field row gives Count, with _row
                        // pointing at that line.
                        if (fields.Length != header.Length)
						{
                            _importError = PCImportError.Count;
							return false;
						}

						var serial = fields[0];
						_serial = serial;
						// The duplicate test runs before the empty-key check, so a second
						// empty-key row fails as DuplicateKey rather than TooMany.
						if (_contents.ContainsKey(serial))
						{
							_importError = PCImportError.DuplicateKey;
							return false;
						}

                        if (string.IsNullOrEmpty(serial))
                        {
                            _common = true;
                        }

                        // TextFieldParser.LineNumber is -1 once no characters remain. An empty-key
                        // row therefore passes only when nothing follows it; if any line follows,
                        // LineNumber is positive and Init fails with TooMany.
                        if (_common && parser.LineNumber > 1) {
							_importError = PCImportError.TooMany;
							return false;
						}

						var values = new List<Tuple<string,string>>();
						// Column 0 is the key, so validation starts at index 1. Columns with an
						// empty header name are skipped without validation and left out of the
						// stored pairs.
						for(int i=1; i<fields.Length; i++) {
							if (!string.IsNullOrEmpty(header[i]))
							{
								// _column is 1-based, so a failure at fields[2] reports column 3.
								_column = i + 1;

								if (!methods.Validate(header[i], fields[i])) {
									_importError = PCImportError.InvalidFormat;
                                    _data = header[i];
									return false;
								}

								values.Add(Tuple.Create(header[i], fields[i]));
							}
						}
						// The wired pair rule applies only when both columns are present. An empty
						// IP with DHCP "no" fails with _data "0"; a non-empty IP with DHCP "yes"
						// fails with _data "1". Both comparisons ignore case, and any other DHCP
						// value passes.
						if (values.Exists(n => n.Item1 == "IPアドレス有線")) {
							if (values.Exists(n => n.Item1 == "DHCP有線")) {
								var ip = values.Find(n => n.Item1 == "IPアドレス有線").Item2;
								var dhcp = values.Find(n => n.Item1 == "DHCP有線").Item2;
								if (string.IsNullOrEmpty(ip) && string.Compare(dhcp, "no", true) == 0) {
									_importError = PCImportError.Constraint;
									_data = "0";
									return false;
								} else if (!string.IsNullOrEmpty(ip) && string.Compare(dhcp, "yes", true) == 0) {
									_importError = PCImportError.Constraint;
									_data = "1";
									return false;
								}
							}
						}
						// Same rule and same _data codes for the wireless pair.
						if (values.Exists(n => n.Item1 == "IPアドレス無線")) {
							if (values.Exists(n => n.Item1 == "DHCP無線")) {
								var ip = values.Find(n => n.Item1 == "IPアドレス無線").Item2;
								var dhcp = values.Find(n => n.Item1 == "DHCP無線").Item2;
								if (string.IsNullOrEmpty(ip) && string.Compare(dhcp, "no", true) == 0) {
									_importError = PCImportError.Constraint;
									_data = "0";
									return false;
								} else if (!string.IsNullOrEmpty(ip) && string.Compare(dhcp, "yes", true) == 0) {
									_importError = PCImportError.Constraint;
									_data = "1";
									return false;
								}
							}
						}

						_contents.Add(serial, values);
					}
				}
			}

			// Reached only after every row has passed.
			ReadItemFile();
			
			return true;
		}

		/// <summary>
		/// Creates pcdata first because xmlFile sits inside it. The only value returned is true.
		/// </summary>
		public bool Save()
		{
			var appdir = Util.Application.GetProgramDirectory();
			var pcdata = Path.Combine(appdir, "pcdata");
			if (!Directory.Exists(pcdata)) {
				Directory.CreateDirectory(pcdata);
			}

			Serializer<PCList>.Serialize2(this, xmlFile);

			return true;
		}
        /// <summary>
        /// Writes one XML data file per entry under the client data directory, deleting common.xml
        /// first. Only the first entry's file is read back to rebuild the items list.
        /// </summary>
        public bool SaveDataFiles()
        {
            var clientDir = WinDevice.GetClientDirectory();

			var datadir = Path.Combine(clientDir, "client", "data");
			if (!Directory.Exists(datadir)) {
				Directory.CreateDirectory(datadir);
			}

			var commonfile = Path.Combine(datadir, "common.xml");
			File.Delete(commonfile);

			var sha1 = SHA1.Create();
			bool itemfile = true;
			foreach (var kv in _contents)
			{
				// The file name is the SHA-1 of the key's UTF-8 bytes as uppercase hex with the
				// dashes removed: 40 hex characters plus .xml. An empty common key also gets a
				// hashed name here.
				var hash = BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(kv.Key)));
				var target = Path.Combine(datadir, hash.Replace("-", "")+".xml");
				this.CreateDataFile(kv.Key, kv.Value, target);
				if (itemfile) {
					var xdoc = new XmlDocument();
					xdoc.Load(target);
					var xroot = xdoc.DocumentElement;
					var nodelist = xroot.SelectNodes("/Data/Values/Value");

					var itemsfile = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "items");
					var list = new List<string>();
					foreach (XmlElement elem in nodelist) {
						var name = elem.GetAttribute("Method");
						var number = elem.GetAttribute("Number");
						// Each item line is Method_Number;Method. For example, Method DHCP有線 with
						// Number 0 gives DHCP有線_0;DHCP有線.
						var line = string.Format("{0}_{1};{0}", name, number);
						list.Add(line);
					}
					// The items file is overwritten, not appended to.
					File.WriteAllLines(itemsfile, list);

					itemfile = false;
				}
			}
            return true;
        }

        /// <summary>
        /// Writes only the first entry to common.xml with the Common flag, then rebuilds the items
        /// list from it. The loop exits after one pass, and with no entries nothing is written.
        /// </summary>
        public bool SaveCommonFile()
        {
            var clientDir = WinDevice.GetClientDirectory();

			var datadir = Path.Combine(clientDir, "client", "data");
			if (!Directory.Exists(datadir)) {
				Directory.CreateDirectory(datadir);
			}

			bool itemfile = true;
			foreach (var kv in _contents)
			{
				var commonfile = Path.Combine(datadir, "common.xml");
				this.CreateDataFile(kv.Key, kv.Value, commonfile, true);
				if (!itemfile) break;

				var xdoc = new XmlDocument();
				xdoc.Load(commonfile);
				var xroot = xdoc.DocumentElement;
				var nodelist = xroot.SelectNodes("/Data/Values/Value");

				var itemsfile = Path.Combine(Util.Application.GetProgramDirectory(), @"pcdata", "items");
				var list = new List<string>();
				foreach (XmlElement elem in nodelist) {
					var name = elem.GetAttribute("Method");
					var number = elem.GetAttribute("Number");
					var line = string.Format("{0}_{1};{0}", name, number);
					list.Add(line);
				}
				File.WriteAllLines(itemsfile, list);

				itemfile = false;
				break;
			}
            return true;
        }

		/// <summary>
		/// Creates or updates one data file. A new file gets a Data root with Serial, plus
		/// Common=true when requested. An existing file keeps its other elements, has its Values
		/// children cleared and refilled, and loses any Done and Progress elements. The methods.xml
		/// read here is the one in the client directory.
		/// </summary>
		public bool CreateDataFile(string serial, List<Tuple<string,string>> values, string file, bool common = false)
		{
			var clientDir = WinDevice.GetClientDirectory();

			var methodfile = Path.Combine(clientDir, @"client", "methods.xml");
			var methods = new MethodXml(methodfile);

			if (!File.Exists(file))
			{
				var xdoc = new XmlDocument();
				var xmldecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", null);
				var xroot = xdoc.CreateElement("Data");
				xdoc.AppendChild(xmldecl);

				var ser = xdoc.CreateElement("Serial");
				ser.InnerText = serial;
				xroot.AppendChild(ser);

				if (common) {
					var com = xdoc.CreateElement("Common");
					com.InnerText = "true";
					xroot.AppendChild(com);
				}

				xdoc.AppendChild(xroot);
				xdoc.Save(file);
			}

			var tdoc = new XmlDocument();
			tdoc.Load(file);
			var troot = tdoc.DocumentElement;
			XmlNode tnode = troot.SelectSingleNode(@"/Data/Values");
			if (tnode != null)
			{
				// RemoveAll also strips the attributes of Values. Clearing first means later
				// lookups by Name see only nodes added in this call.
				tnode.RemoveAll();
			} else {
				tnode = tdoc.CreateElement("Values");
				troot.AppendChild(tnode);
			}
			foreach (var kv in values)
			{
				var name = kv.Item1;
				// A name like Parent[Child] splits into Parent, Child and an empty tail. The child
				// goes into the first existing Parent node that lacks it; when every Parent
				// already has it, a new Parent is added, numbered by the count of existing ones.
				// For example, Parent[A], Parent[B], Parent[A] yields Parent 0 holding A and B,
				// then Parent 1 holding A.
				if (name.Contains("[") && name.Contains("]")) {
					var subitem = name.Split(new char[] { '[', ']' });
					if (subitem.Count() > 1) {
						var xpath = string.Format(@"/Data/Values/Value[@Name='{0}']", subitem[0]);
						var lastNodeList = troot.SelectNodes(xpath);
						if (lastNodeList.Count > 0) {
							// 要素が親項目に存在している
							bool unmatch = false;
							foreach (XmlNode lastnode in lastNodeList) {
								var xpath2 = string.Format("Value[@Name='{0}']", subitem[1]);
								var matchnode = lastnode.SelectSingleNode(xpath2);
								if (matchnode == null) {
									// 一致する要素が無いので追加
									var subvalue = tdoc.CreateElement("Value");
									lastnode.AppendChild(subvalue);
									subvalue.SetAttribute("Name", subitem[1]);
									subvalue.InnerText = kv.Item2;
									unmatch = true;
									break;
								}
							}
							// 未割り当ての部分掃を追加
							if (!unmatch) {
								var prevalue = tdoc.CreateElement("Value");
								tnode.AppendChild(prevalue);
								prevalue.SetAttribute("Name", subitem[0]);
								prevalue.SetAttribute("Method", subitem[0]);
								prevalue.SetAttribute("Number", lastNodeList.Count.ToString());
								var subvalue = tdoc.CreateElement("Value");
								prevalue.AppendChild(subvalue);
								subvalue.SetAttribute("Name", subitem[1]);
								subvalue.InnerText = kv.Item2;
							}
						} else {
							// 親項目と子項目を追加
							var prevalue = tdoc.CreateElement("Value");
							tnode.AppendChild(prevalue);
							prevalue.SetAttribute("Name", subitem[0]);
							prevalue.SetAttribute("Method", subitem[0]);
							prevalue.SetAttribute("Number", "0");
							var subvalue = tdoc.CreateElement("Value");
							prevalue.AppendChild(subvalue);
							subvalue.SetAttribute("Name", subitem[1]);
							subvalue.InnerText = kv.Item2;
						}
					}
					continue;
				}
				var xpath1 = string.Format(@"/Data/Values/Value[@Name='{0}']", name);
				var nodelist = troot.SelectNodes(xpath1);
				// Plain names are numbered by how many same-named Values already exist, so a
				// repeated header gives 0, 1, 2.
				int number = nodelist.Count;
				var value = tdoc.CreateElement("Value");
				tnode.AppendChild(value);
				value.SetAttribute("Name", name);
				value.SetAttribute("Method", name);
				value.SetAttribute("Number", number.ToString());
				// With no value names in methods.xml, the cell becomes the element's text. With
				// exactly one name, it goes into a nested Value of that name. With more than one,
				// the element gets no text.
				var names = methods.GetValueNames(name);
				if (names == null) { value.InnerText = kv.Item2; }
				else {
					if (names.Count() == 1)
					{
						var subvalue = tdoc.CreateElement("Value");
						value.AppendChild(subvalue);
						subvalue.SetAttribute("Name", names[0]);
						subvalue.InnerText = kv.Item2;
					}
				}
			}
			// Done and Progress are removed on every rewrite.
			tnode = troot.SelectSingleNode(@"/Data/Done");
			if (tnode != null) {
				troot.RemoveChild(tnode);
			}
			tnode = troot.SelectSingleNode(@"/Data/Progress");
			if (tnode != null) {
				troot.RemoveChild(tnode);
			}
			tdoc.Save(file);
			return true;
		}

		public static PCList Load()
		{
			return Serializer<PCList>.Deserialize2(xmlFile);
		}

		/// <summary>
		/// Deletes only the saved pcList.xml; an instance already loaded keeps its data.
		/// </summary>
		public static void Clear()
		{
			if (System.IO.File.Exists(xmlFile)) {
				System.IO.File.Delete(xmlFile);
			}
		}

		/// <summary>
		/// Column headings come from the first entry's pair names. Init's equal-length rule and
		/// fixed header order give every entry the same columns.
		/// </summary>
		public string Table()
		{
			if (_contents.Count == 0) return string.Empty;

			var header = new List<string>();
			header.Add(Keyname);
			foreach (Tuple<string, string> hdr in _contents.Values.First()) {
				header.Add(hdr.Item1);
			}

			var sb = new System.Text.StringBuilder();
			sb.AppendLine(@"<table class=""t_ellipsis"">");
			sb.AppendLine(@"<tr>");
			foreach (var h in header)
			{
				sb.AppendFormat(@"<th class=""t_top"" title=""{0}"" width=""130"" >{0}</th>", WebUtility.HtmlEncode(h));
			}
			sb.AppendLine(@"</tr>");

			// In common mode the key cell shows すべて instead of the empty key. All cell text is
			// HTML-encoded and used both as the title attribute and as the body.
			if (_common)
			{
				foreach (var row in _contents)
				{
					sb.AppendLine(@"<tr>");
					sb.AppendFormat(@"<td class=""t_line01 no_img"" title=""{0}"">{0}</td>", "すべて");
					foreach (var elem in row.Value)
					{
						sb.AppendFormat(@"<td class=""t_line04 no_img"" title=""{0}"">{0}</td>", WebUtility.HtmlEncode(elem.Item2));
					}
					sb.AppendLine(@"</tr>");
				}
			}
			else
			{
				foreach (var row in _contents)
				{
					sb.AppendLine(@"<tr>");
					sb.AppendFormat(@"<td class=""t_line01 no_img"" title=""{0}"">{0}</td>", WebUtility.HtmlEncode(row.Key));
					foreach (var elem in row.Value)
					{
						sb.AppendFormat(@"<td class=""t_line04 no_img"" title=""{0}"">{0}</td>", WebUtility.HtmlEncode(elem.Item2));
					}
					sb.AppendLine(@"</tr>");
				}
			}
			sb.AppendLine(@"</table>");

			return sb.ToString();
		}
	}
}
