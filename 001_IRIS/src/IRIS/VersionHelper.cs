/*
 * Compares dotted numeric version strings and firmware file paths, returning -1, 0 or 1 like a
 * comparer. Any field that doesn't parse counts as 0. CompareVersion walks all fields from left to
 * right, CompareVersionTail compares only the last count fields, and CompareFwVersion compares the
 * number after "_v" in the file names.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace IRIS.Helpers
{
    class VersionHelper
    {
        public static int CompareVersion(string A, string B)
        {

            // A null on either side returns -1, so with nulls the result depends on argument
            // order.
            if (A == null || B == null)
            {
                return -1;
            }

            string[] As = A.Split('.');
            string[] Bs = B.Split('.');

            // Missing fields count as 0, so "1.2" equals "1.2.0", and "1.10" is greater than
            // "1.9".
            for (int i = 0; i < As.Length || i < Bs.Length; i++)
            {
                int Aver = 0, Bver = 0;

                if (i < As.Length)
                    int.TryParse(As[i], out Aver);
                if (i < Bs.Length)
                    int.TryParse(Bs[i], out Bver);

                if (Aver < Bver)
                    return -1;

                if (Aver > Bver)
                    return 1;
            }

            return 0;
        }

        public static int CompareVersionTail(string A, string B, int count)
        {
            int[] Tail(string version)
            {
                string[] parts = version.Split('.');
                int[] tail = new int[count];
                for (int i = 0; i < count; i++)
                {
                    int idx = parts.Length - count + i;
                    if (idx >= 0 && idx < parts.Length)
                        int.TryParse(parts[idx], out tail[i]);
                }
                return tail;
            }

            if (A == null || B == null || count <= 0) return -1;

            int[] tailA = Tail(A);
            int[] tailB = Tail(B);
            for (int i = 0; i < count; i++)
            {
                if (tailA[i] < tailB[i]) return -1;
                if (tailA[i] > tailB[i]) return 1;
            }
            return 0;
        }

        public static int CompareFwVersion(string fw1_path, string fw2_path)
        {
            // A null path counts as older; when both are null, the result is 1.
            if (fw2_path == null) return 1;
            if (fw1_path == null) return -1;

            string fwFileName1 = Path.GetFileName(fw1_path);
            string fwFileName2 = Path.GetFileName(fw2_path);

            int fw1_ver = 0, fw2_ver = 0;
            // The greedy .* picks the last "_v" followed by digits, so "fw_v12.bin" yields 12; a
            // name without a match counts as version 0.
            string pattern = @".*_v(\d+)(.*)";
            Match match = Regex.Match(fwFileName1, pattern);
            if (match.Success && match.Groups.Count > 1) { int.TryParse(match.Groups[1].Value, out fw1_ver); }
            match = Regex.Match(fwFileName2, pattern);
            if (match.Success && match.Groups.Count > 1) { int.TryParse(match.Groups[1].Value, out fw2_ver); }

            if (fw1_ver > fw2_ver) return 1;
            if (fw1_ver < fw2_ver) return -1;
            return 0;
        }
    }
}
