// WMI stand-in (Mono's System.Management only throws NotImplementedException): answers
// "SELECT * FROM win32_share" with the machine's SMB shares, read from Samba's smb.conf. Its place is the
// setting SMB_CONF (an environment variable), /etc/samba/smb.conf by default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        public object this[string name]
        {
            get { return _properties[name]; }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        /// <summary>One object per share section of smb.conf that has a path, with its Name and Path.</summary>
        public IEnumerable Get()
        {
            if (!string.Equals(_query.Trim(), "SELECT * FROM win32_share", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(_query);
            }
            var conf = Environment.GetEnvironmentVariable("SMB_CONF");
            var shares = new List<ManagementObject>();
            if (string.IsNullOrEmpty(conf)) conf = "/etc/samba/smb.conf";
            if (!File.Exists(conf)) return shares;

            string name = null;
            foreach (var raw in File.ReadAllLines(conf))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    name = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var eq = line.IndexOf('=');
                if (name != null && !name.Equals("global", StringComparison.OrdinalIgnoreCase) && eq > 0
                    && line.Substring(0, eq).Trim().Equals("path", StringComparison.OrdinalIgnoreCase))
                {
                    shares.Add(new ManagementObject(new Dictionary<string, object> { { "Name", name }, { "Path", line.Substring(eq + 1).Trim() } }));
                }
            }
            return shares;
        }

        public void Dispose() { }
    }
}
