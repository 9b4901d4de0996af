/*
 * Loads one PC's data XML file into an IDeviceInfo. The serial becomes the UUID, the computer name
 * becomes the Name, and the Done flag and the Registered time are read too. Entries under
 * /Data/Values/Value are flattened into a string dictionary that Value looks up. OpenStream
 * reopens the same file for each call.
 */
namespace jp.co.belnoria.impl.device {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.IO;

    using jp.co.belnoria.ios.device;
    using jp.co.belnoria.ios.device.profile;
    using jp.co.belnoria.ios.app;
    using jp.co.belnoria.ios.check;
    using jp.co.belnoria.ios.diagnostic;
    using jp.co.belnoria.impl.ios.app;
    using jp.co.belnoria.impl.ios.provisioning;

    public partial class PCDeviceInfo : IDeviceInfo
    {
        private string _uuid;
        private string _name;

        /// <summary>
        /// Keys look like "Name_Number" for a text value, or "Name_Number[childName]" for each
        /// child element; for example, Name="cpu" Number="1" with child Name="Speed" gives
        /// "cpu_1[Speed]".
        /// </summary>
        private Dictionary<string, string> _values;
		private string _filepath;
		private DateTime _registered;
		private bool _done;

		public PCDeviceInfo(string file)
        {
			_filepath = file;

			var doc = new XmlDocument();
			doc.Load(file);

			var node = doc.DocumentElement.SelectSingleNode("/Data/Serial");
			if(node != null)
			{
				_uuid = node.InnerText;
			}
			node = doc.DocumentElement.SelectSingleNode("/Data/Inventory/ComputerName");
			if(node != null)
			{
				_name = node.InnerText;
			}

			var valuenodes = doc.DocumentElement.SelectNodes("/Data/Values/Value");

			_values = new Dictionary<string, string>();

			foreach(XmlNode valuenode in valuenodes)
			{
				// Every Value element is expected to carry both the Name and the Number
				// attributes.
				var name = valuenode.Attributes["Name"].InnerText;
				var number = valuenode.Attributes["Number"].InnerText;

				// Empty Value elements add no entries.
				if(valuenode.HasChildNodes)
				{
					if(valuenode.FirstChild is XmlText)
					{
						var newkey = string.Format("{0}_{1}", name, number);
						var val = valuenode.InnerText;
						// When keys repeat, the first occurrence is kept and later ones are
						// ignored.
						if(!_values.ContainsKey(newkey))
						{
							_values.Add(newkey, val);
						}
					}
					else
					{
						foreach(XmlElement item in valuenode.ChildNodes)
						{
							var newkey = string.Format("{0}_{2}[{1}]", name, item.GetAttribute("Name"), number);
							var val = item.InnerText;
							if(!_values.ContainsKey(newkey))
							{
								_values.Add(newkey, val);
							}
						}
					}
				}
			}

            _done = false;
            node = doc.DocumentElement.SelectSingleNode("/Data/Done");
            // Only the exact lowercase text "true" marks the device as checked.
            if(node != null && node.InnerText == "true")
            {
                _done = true;
            }

            node = doc.DocumentElement.SelectSingleNode("/Data/Registered");
            if(node != null)
            {
                // Missing or unparseable text leaves Registered at DateTime.MinValue.
                DateTime.TryParse(node.InnerText, out _registered);
            }
        }

        #region IDeviceInfo メンバ

        string IDeviceInfo.UUID
        {
            get { return _uuid; }
        }

        bool IDeviceInfo.IsChecked
        {
            get { return _done; }
        }

        string IDeviceInfo.Name
        {
            get { return _name; }
        }

        object IDeviceInfo.Value(string name)
        {
			if(_values.ContainsKey(name))
			{
				return _values[name];
			}

			// Unknown names give an empty string, not null, so exported cells come out blank.
			return "";
        }

        DateTime IDeviceInfo.Registered
        {
            get { return _registered; }
        }

        System.IO.Stream IDeviceInfo.OpenStream()
        {
			if(File.Exists(_filepath))
			{
				// The caller owns and must close the stream; FileShare.Read still lets other
				// readers open the file.
				var stream = new FileStream(_filepath, FileMode.Open, FileAccess.Read, FileShare.Read);

				return stream;
			} 

			return null;
        }

        #endregion
    }
}
