/*
 * Reads an XML file of named Data entries and answers two questions about it. One is which
 * parameter names a Data entry lists under Set/InParam. The other is whether an input string
 * passes the check declared under that entry's Set/Validate. The constructor loads the file only
 * if it exists, so callers test Initialized before querying, because both query methods use the
 * loaded document directly. Validation is permissive: a missing Data entry, type or pattern all
 * yield true.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace jp.co.belnoria.impl
{
    // あるDataタグの下にSetタグを持つDataはPCでのデータ取得、取り込みが可能

    class MethodXml
    {
        XmlDocument _doc;
        bool _init;

        public MethodXml(string file)
        {
            _init = false;

            if (File.Exists(file))
            {
                _doc = new XmlDocument();
                // Setting XmlResolver to null stops Load from fetching external DTDs or entities
                // that the file references.
                _doc.XmlResolver = null;
                _doc.Load(file);

                _init = true;
            }
        }

        public bool Initialized
        {
            get { return _init; }
        }

        public string[] GetValueNames(string name)
        {
            XmlElement elem = _doc.DocumentElement;

            // 該当Dataを取得
            string xpath = string.Format("/Datas/Data[./Name='{0}']/Set/InParam/Param/@name", name);
            XmlNodeList nodes = elem.SelectNodes(xpath);

            if (nodes.Count == 0)
            {
                // メソッドが見つからないか、名前のみ完全指定のメソッド
                return null;
            }

            // The result keeps document order, so index 0 is the first Param under InParam;
            // callers treat a one-element array as a special case.
            return nodes.OfType<XmlAttribute>().Select(n => n.InnerText).ToArray();
        }

        public bool Validate(string methodparam, string input)
        {
            // A header such as "Proxy[port]" splits on both brackets into "Proxy", "port" and "",
            // so split[0] is the Data name and split[1] the parameter name. A name without
            // brackets is checked against the Validate section with no parameter name.
            if (methodparam.Contains('[') && methodparam.Contains(']'))
            {
                string[] split = methodparam.Split(new char[] { '[', ']' });
                if (split.Count() > 1)
                {
                    return Validate(split[0], split[1], input);
                }
            }
            else
            {
                return Validate(methodparam, string.Empty, input);
            }

            return true;

        }

        public bool Validate(string methodname, string paramname, string input)
        {
            XmlElement elem = _doc.DocumentElement;
            string xpath;

            if (!string.IsNullOrEmpty(paramname))
            {
                xpath = string.Format("/Datas/Data[./Name='{0}']/Set/Validate/Param[./@name='{1}']/@type", methodname, paramname);
            }
            else
            {
                // Without a parameter name, SelectSingleNode takes the first Param under Validate,
                // whatever its name attribute is.
                xpath = string.Format("/Datas/Data[./Name='{0}']/Set/Validate/Param/@type", methodname, paramname);
            }

            XmlNode node = elem.SelectSingleNode(xpath);
            if (node == null)
            {
                return true;
            }

            // The type comparison ignores case, so "Regex" also selects the pattern check; an
            // unrecognised type falls through to true.
            if (string.Compare(node.InnerText, "regex", true) == 0)
            {
                if (!string.IsNullOrEmpty(paramname))
                {
                    xpath = string.Format("/Datas/Data[./Name='{0}']/Set/Validate/Param[./@name='{1}']/@pattern", methodname, paramname);
                }
                else
                {
                    xpath = string.Format("/Datas/Data[./Name='{0}']/Set/Validate/Param/@pattern", methodname, paramname);
                }

                XmlNode ipnode = elem.SelectSingleNode(xpath);
                if (ipnode == null)
                {
                    return true;
                }

                Regex regex = new Regex(ipnode.InnerText);
                // IsMatch succeeds on a match anywhere in the input unless the pattern itself is
                // anchored with ^ and $.
                return regex.IsMatch(input);
            }
            else if (string.Compare(node.InnerText, "FileExist", true) == 0)
            {
                // FileExist and DirectoryExist treat the input as a path on this machine and test
                // it when validation runs.
                if (File.Exists(input))
                {
                    return true;
                }
                return false;
            }
            else if (string.Compare(node.InnerText, "DirectoryExist", true) == 0)
            {
                if (Directory.Exists(input))
                {
                    return true;
                }
                return false;
            }

            return true;
        }
    }
}
