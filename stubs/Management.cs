// WMI stand-in (Mono's System.Management only throws NotImplementedException): answers
// "SELECT * FROM win32_share" with the machine's SMB shares, read from Samba's smb.conf. Its place is the
// setting SMB_CONF (an environment variable), /etc/samba/smb.conf by default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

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
        /// <summary>The query is the one SetupAgentAction makes: SELECT * FROM win32_share.</summary>
        public ManagementObjectSearcher(string query)
        {
        }

        /// <summary>One object per share section of smb.conf that has a path, with its Name and Path.</summary>
        public IEnumerable Get()
        {
            var conf = Environment.GetEnvironmentVariable("SMB_CONF");
            if (string.IsNullOrEmpty(conf)) conf = "/etc/samba/smb.conf";
            return Util.Ini.Entries(conf)
                .Where(e => !e.Item1.Equals("global", StringComparison.OrdinalIgnoreCase) && e.Item2.Equals("path", StringComparison.OrdinalIgnoreCase))
                .Select(e => new ManagementObject(new Dictionary<string, object> { { "Name", e.Item1 }, { "Path", e.Item3 } }))
                .ToList();
        }

        public void Dispose() { }
    }
}
