using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SyteRio.App {
    // Licence keys as typed: tidied to groups of four (XXXX-XXXX-XXXX-XXXX), recognised by that
    // shape, and graded offline. A key proves its kind (Individual, Studio or Lifetime) and
    // scope with the publisher's signature, checked against the publisher's key data. That data
    // is not part of this source, so no key verifies here: every well-formed key is refused
    // with that reason.
    public static class OfflineKey {
        public sealed class Info {
            public string TypeName;   // Individual, Studio, Lifetime
            public string Scope;      // who or what the key covers
        }

        static readonly Regex Shape = new Regex("^[A-Z0-9]{4}(-[A-Z0-9]{4}){3,11}$");

        // Upper case, letters and digits only, in groups of four. Text with no letters or
        // digits gives "".
        public static string Tidy(string text) {
            string raw = new string((text ?? "").ToUpperInvariant().Where(c => (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')).ToArray());
            var sb = new StringBuilder();
            for (int i = 0; i < raw.Length; i++) {
                if (i > 0 && i % 4 == 0) sb.Append('-');
                sb.Append(raw[i]);
            }
            return sb.ToString();
        }

        // True once the text holds a whole key: four or more full groups and nothing but
        // letters, digits, dashes and spaces.
        public static bool LooksLikeKey(string text) {
            if (string.IsNullOrWhiteSpace(text) || text.Trim().Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != ' ')) return false;
            return Shape.IsMatch(Tidy(text));
        }

        public static bool TryVerifyAny(string text, out Info info, out string whyNot) {
            info = null;
            if (!LooksLikeKey(text)) {
                whyNot = "That isn't a licence key - keys look like XXXX-XXXX-XXXX-XXXX.";
                return false;
            }
            whyNot = "No key can be checked: the publisher's key data isn't in this build.";
            return false;
        }
    }
}
