using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace SyteRio.App {
    // This PC's code: eight characters from the machine's identity (Windows' MachineGuid, else
    // the machine name), shown beside the key field so a key can be bound to the PC.
    public static class PcId {
        const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";   // no 0/O or 1/I to misread
        static string _code;

        public static string Code {
            get {
                if (_code != null) return _code;
                string id = null;
                try {
                    using (RegistryKey k = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
                        if (k != null) id = k.GetValue("MachineGuid") as string;
                } catch { }
                if (string.IsNullOrEmpty(id)) id = Environment.MachineName;
                byte[] h;
                using (var sha = SHA256.Create()) h = sha.ComputeHash(Encoding.UTF8.GetBytes(id.ToUpperInvariant()));
                var sb = new StringBuilder();
                for (int i = 0; i < 8; i++) {
                    if (i == 4) sb.Append('-');
                    sb.Append(Alphabet[h[i] % Alphabet.Length]);
                }
                return _code = sb.ToString();
            }
        }
    }
}
