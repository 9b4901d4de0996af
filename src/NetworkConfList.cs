/*
 * Holds a network configuration table parsed from a Shift_JIS CSV file, keyed by the first
 * column's value, with each row stored as a header-to-cell dictionary. Init validates every cell
 * against the method definitions in pcdata\client\methods.xml and, on failure, records the error
 * kind plus the row and column where parsing stopped. Save and Load persist the object through a
 * DataContract serializer to pcdata\networklist.xml, and Clear deletes that file. SaveInitialFile
 * writes one data\initial.xml per key through CreateDataFile, and Table renders the parsed rows as
 * HTML.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

using Microsoft.VisualBasic.FileIO;
using Util;
using jp.co.belnoria.impl.action;

namespace jp.co.belnoria.impl
{
    [DataContract(Namespace = "")]
    public class NetworkConfList
    {
        /// <summary>
        /// Fixed location shared by Save, Load and Clear, so a list saved by one request can be
        /// loaded by a later one.
        /// </summary>
        private static readonly string xmlFile = Path.Combine(Application.GetProgramDirectory(), @"pcdata\networklist.xml");
        
        [DataMember]
        Dictionary<string, Dictionary<string, string>> _contents;
        [DataMember]
        string _keyname;        //一行目の一列目

        PCImportError _importError;

        /// <summary>
        /// _row counts lines read including the header, and _column is the 1-based column of the
        /// cell being validated. After a failure they point at the offending cell: the third cell
        /// of the second data row gives row 3, column 3.
        /// </summary>
        int _row, _column;


        public string Keyname
        {
            get { return _keyname; }
        }

        public Dictionary<string, string> Values(string keyvalue)
        {
            // Returns the row dictionary for a first-column value, or null when no row has that
            // key.
            if (_contents.ContainsKey(keyvalue))
            {
                return _contents[keyvalue];
            }
            return null;
        }

        public PCImportError ImportError
        {
            get { return _importError; }
        }

        public int Row
        {
            get { return _row; }
        }

        public int Column
        {
            get { return _column; }
        }

        public NetworkConfList()
        {
            _contents = new Dictionary<string, Dictionary<string, string>>();
        }

        Dictionary<string, string> _itemname;

        // エスケープファイル読み込みメソッド
        public void ReadItemFile()
        {
            string itempath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "initial");
            // Each call resets _itemname to a new empty dictionary.
            _itemname = new Dictionary<string, string>();
        }

        // コンフィグ読み込みメソッド
        public bool Init(string csvfile)
        {
            // The counters are reset first so Row and Column describe this run only, even when the
            // file turns out to be missing.
            _row = 0;
            _column = 0;

            if (!File.Exists(csvfile))
            {
                // Both a missing CSV and a missing methods.xml report NotFound, with Row and
                // Column left at 0.
                _importError = PCImportError.NotFound;
                return false;
            }

            // クライアントパスが間違っていていれば諦める
            string methodpath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "client", "methods.xml");
            MethodXml methodxml = new MethodXml(methodpath);
            if (!methodxml.Initialized)
            {
                _importError = PCImportError.NotFound;
                return false;
            }

            // TextFieldParser honours quoted fields, so a comma inside quotes stays in one cell;
            // the file is always decoded as Shift_JIS.
            using (TextFieldParser parser = new TextFieldParser(csvfile, Encoding.GetEncoding("Shift_JIS")))
            {
                parser.TextFieldType = FieldType.Delimited;
                parser.SetDelimiters(",");

                // An empty file skips parsing entirely and still returns true, leaving the table
                // empty.
                if (!parser.EndOfData)
                {
                    // ヘッダーの読み込み
                    string[] header = parser.ReadFields();
                    _row++;

                    if (header.Length < 1)
                    {
                        _importError = PCImportError.NoHeader;
                        return false;
                    }

                    // Distinct uses case-sensitive equality, so "IP" and "ip" count as different
                    // headers, while two empty header cells count as a duplicate.
                    if (header.Length != header.Distinct().Count())
                    {
                        _importError = PCImportError.DuplicateHeader;
                        return false;
                    }

                    // The first header cell names the key column, and that column's values become
                    // the dictionary keys.
                    _keyname = header[0];

                    while (!parser.EndOfData)
                    {
                        // 列の読み込み
                        string[] fields = parser.ReadFields();
                        _row++;
                        _column = 0;

                        // Every data row must have exactly as many cells as the header; a shorter
                        // or longer row stops the import with Count at that row, column 0.
                        if (fields.Length != header.Length)
                        {
                            _importError = PCImportError.Count;
                            return false;
                        }

                        string key = fields[0];
                        // Keys compare exactly as strings, and a repeated first-column value stops
                        // the import rather than overwriting the earlier row.
                        if (_contents.ContainsKey(key))
                        {
                            _importError = PCImportError.DuplicateKey;
                            return false;
                        }

                        Dictionary<string, string> item = new Dictionary<string, string>();

                        for (int i = 0; i < fields.Length; i++)
                        {
                            // Columns with an empty header are neither validated nor stored, so a
                            // row dictionary can hold fewer entries than the CSV row has cells.
                            if (string.IsNullOrEmpty(header[i]))
                            {
                                continue;
                            }

                            _column = i + 1;

                            // メソッドの引数チェック
                            if (!methodxml.Validate(header[i], fields[i]))
                            {
                                _importError = PCImportError.InvalidFormat;
                                return false;
                            }

                            item.Add(header[i], fields[i]);

                        }

                        

                        // Rows are added as they pass, so after a failure the earlier rows remain
                        // in this instance's _contents.
                        _contents.Add(key, item);
                    }


                }
            }

            // ReadItemFile runs only after the whole file has parsed without error.
            ReadItemFile();

            return true;
        }

        // 保存
        public bool Save()
        {
            string programdir = Application.GetProgramDirectory();
            string pcdata = Path.Combine(programdir, @"pcdata");
            // The pcdata folder is created first so that writing networklist.xml does not fail on
            // a missing directory.
            if (!Directory.Exists(pcdata))
            {
                Directory.CreateDirectory(pcdata);
            }

            // Save returns true without checking the serializer's outcome.
            Serializer<NetworkConfList>.Serialize2(this, xmlFile);

            return true;
        }

        public bool SaveInitialFile(string key, string outdir)
        {
            // 保存ファイルの作成
            if (_contents.ContainsKey(key))
            {
                string outpath = Path.Combine(outdir, key);
                // A key such as "..\x", or an absolute path, makes Path.Combine point outside
                // outdir, and such a key is refused here.
                if (!IsUnderDirectory(outdir, outpath))
                {
                    return false;
                }

                string datadir = Path.Combine(outpath, "data");
                if (!Directory.Exists(datadir))
                {
                    Directory.CreateDirectory(datadir);
                }

                // 保存
                string saveFileName = Path.Combine(outpath, "data", "initial.xml");
                // CreateDataFile creates initial.xml if it is absent and then rewrites its Values
                // section in place.
                CreateDataFile(key, _contents[key], saveFileName);
            }

            return true;
        }

        internal static bool IsUnderDirectory(string baseDir, string path)
        {
            // Both paths are normalised with GetFullPath, stripped of trailing separators and
            // compared without regard to case. Appending a separator before StartsWith keeps
            // "C:\out2" from counting as under "C:\out".
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public bool CreateDataFile(string serial, Dictionary<string, string> values, string file)
        {
            // クライアントパスが間違っていていれば諦める
            string methodpath = Path.Combine(Application.GetProgramDirectory(), "pcdata", "client", "methods.xml");
            // methods.xml supplies the InParam names that decide how unbracketed values are nested
            // below.
            MethodXml methodxml = new MethodXml(methodpath);

            if (!File.Exists(file))
            {
                // A new file starts as a Data root holding an empty Inventory element and is then
                // reloaded like an existing file.
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmlDec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                XmlElement rootElem = xmlDoc.CreateElement("Data");

                xmlDoc.AppendChild(xmlDec);
                rootElem.AppendChild(xmlDoc.CreateElement("Inventory"));
                xmlDoc.AppendChild(rootElem);
                xmlDoc.Save(file);
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            XmlElement elem = doc.DocumentElement;
            XmlNode orgvals = elem.SelectSingleNode(@"/Data/Values");

            if (orgvals != null)
            {
                // RemoveAll clears the existing Values children (and its attributes), so each call
                // writes the values afresh instead of appending to an earlier run.
                orgvals.RemoveAll();
            }
            else
            {
                orgvals = doc.CreateElement("Values");
                elem.AppendChild(orgvals);
            }

            foreach (KeyValuePair<string, string> v in values)
            {
                // 名前と引数を別々に取得
                string name = v.Key;

                // A bracketed key such as "Proxy[port]" becomes a nested Value named port under a
                // Value whose Name and Method are both Proxy.
                if (name.Contains('[') && name.Contains(']'))
                {
                    string[] split = name.Split(new char[] { '[', ']' });
                    if (split.Count() > 1)
                    {
                        string xpath = string.Format("/Data/Values/Value[@Name='{0}']", split[0]);
                        // The lookup runs against the live document, so a parent created for an
                        // earlier key in this loop is found again and shared, e.g. "Proxy[host]"
                        // and "Proxy[port]" end up under one Proxy element.
                        XmlNode orginputval = elem.SelectSingleNode(xpath);

                        // valueタグ作成
                        if (orginputval == null)
                        {
                            // 第1階層
                            XmlElement workvalue = doc.CreateElement("Value");
                            orgvals.AppendChild(workvalue);
                            workvalue.SetAttribute("Name", split[0]);
                            workvalue.SetAttribute("Method", split[0]);

                            // 第2階層
                            XmlElement workvalvalue = doc.CreateElement("Value");
                            workvalue.AppendChild(workvalvalue);

                            workvalvalue.SetAttribute("Name", split[1]);
                            workvalvalue.InnerText = v.Value;
                        }
                        else
                        {
                            // 第2階層
                            XmlElement workvalvalue = doc.CreateElement("Value");
                            orginputval.AppendChild(workvalvalue);

                            workvalvalue.SetAttribute("Name", split[1]);
                            workvalvalue.InnerText = v.Value;
                        }
                    }
                    
                }
                else
                {
                    // valueタグ作成
                    XmlElement workvalue = doc.CreateElement("Value");
                    orgvals.AppendChild(workvalue);

                    workvalue.SetAttribute("Name", name);
                    workvalue.SetAttribute("Method", v.Key);

                    // 詳細列挙型が存在しないかチェック
                    string[] valuenames = methodxml.GetValueNames(name);

                    if (valuenames == null)
                    {
                        workvalue.InnerText = v.Value;
                        continue;
                    }

                    if (valuenames.Count() == 1)
                    {
                        // 第2階層
                        XmlElement workvalvalue = doc.CreateElement("Value");
                        workvalue.AppendChild(workvalvalue);

                        workvalvalue.SetAttribute("Name", valuenames[0]);
                        workvalvalue.InnerText = v.Value;
                        continue;
                    }

                }
            }

            // Any Done element under the root is removed before the file is saved.
            XmlNode tempnode = elem.SelectSingleNode(@"/Data/Done");
            if (tempnode != null)
            {
                elem.RemoveChild(tempnode);
            }

            doc.Save(file);

            return true;
        }

        public static NetworkConfList Load()
        {
            // Returns whatever the serializer yields for networklist.xml; SetupNWAgent treats null
            // as no saved configuration.
            return Serializer<NetworkConfList>.Deserialize2(xmlFile);
        }

        public static void Clear()
        {
            if (File.Exists(xmlFile))
            {
                File.Delete(xmlFile);
            }
        }

        // テーブル出力
        public string Table()
        {
            // An empty list gives an empty string rather than an empty table element.
            if (_contents.Count == 0)
            {
                return string.Empty;
            }

            List<string> headers = new List<string>();

            // Column headings come from the first row's keys; every row was filled from the same
            // CSV header, skipping the same empty headings.
            foreach (string h in _contents.Values.First().Keys)
            {
                headers.Add(h);
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<table>");
            sb.AppendLine("<tr>");

            foreach (string header in headers)
            {
                sb.AppendFormat("<th class=\"t_top\">{0}</th>", header);
            }

            sb.AppendLine("</tr>");

            foreach (KeyValuePair<string, Dictionary<string, string>> contents in _contents)
            {
                sb.AppendLine("<tr>");
                foreach (KeyValuePair<string, string> content in contents.Value)
                {
                    sb.AppendFormat("<td class=\"t_line04 no_img\">{0}</td>", content.Value);
                }
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");

            return sb.ToString();
        }

        public IEnumerable<string> Keys
        {
            // Enumerates the first-column values; SetupNWAgent iterates these to create one output
            // folder per key.
            get {return _contents.Keys;}
        }


    }

    

}
