// Stand-in for Microsoft.Phone.Info.DeviceExtendedProperties (Windows Phone 8 SDK): a fixed 20-byte DeviceUniqueId per machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value)) throw new ArgumentOutOfRangeException(nameof(propertyName));
            return value;
        }

        static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                case "DeviceUniqueId": propertyValue = UniqueId(); return true;
            }
            propertyValue = null;
            return false;
        }

        // SHA-1 (20 bytes, the phone's id length) of the machine id, so it stays the same on this machine.
        static byte[] UniqueId()
        {
            string id = Environment.MachineName;
            try { if (File.Exists("/etc/machine-id")) id = File.ReadAllText("/etc/machine-id").Trim(); } catch (IOException) { }
            return SHA1.HashData(Encoding.UTF8.GetBytes("dornedex-device:" + id));
        }
    }
}
