// Licence stand-ins for the server's licence reader and option checker. They always refuse: the licence is
// expired, no device is registered or may be added, and no option is licensed, whatever key, setting or date.
using System;

namespace jp.co.belnoria.license
{
    public class LicenseReader
    {
        public void Initialize() { }

        public bool CheckExpire() { return false; }

        public bool IsRegistered(string uuid) { return false; }

        public bool CheckNumberOfDevices() { return false; }

        public bool CheckNumberOfDevices2() { return false; }

        public void Consume(Tuple<string, string, DateTime> device)
        {
            throw new InvalidOperationException("No licence to consume.");
        }
    }
}

namespace jp.co.belnoria.ws.license
{
    public class LicenseCheckerFactory
    {
        public static LicenseCheckerFactory newFactory(string name) { return new LicenseCheckerFactory(); }

        public LicenseChecker CreateChecker(string name) { return new LicenseChecker(); }
    }

    public class LicenseChecker
    {
        public void Initialize() { }

        public bool CheckOption(string option) { return false; }
    }
}
