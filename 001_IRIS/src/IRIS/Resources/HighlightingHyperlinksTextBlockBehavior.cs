/*
 * Hides TextBlock.Text with a setter that rebuilds Inlines: text between matches becomes Runs, and
 * each http or https match becomes a Hyperlink opened through the shell.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IRIS.Resources
{
    /// <summary>
    /// TextBlock whose Text shows the web addresses it holds as links that open in the browser.
    /// </summary>
    public class HighlightingHyperlinksTextBlockBehavior : TextBlock
    {
        /// <summary>
        /// A match runs to the next whitespace, so trailing punctuation stays inside the link.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"https?://[^\s]+");

        public new string Text
        {
            get { return base.Text; }
            set
            {
                // Clearing first stops an earlier assignment's inlines from piling up; null leaves
                // the block empty.
                Inlines.Clear();
                if (value == null) return;
                int pos = 0;
                foreach (Match m in UrlRegex.Matches(value))
                {
                    if (m.Index > pos)
                        Inlines.Add(new Run(value.Substring(pos, m.Index - pos)));
                    var link = new Hyperlink(new Run(m.Value)) { NavigateUri = new Uri(m.Value) };
                    link.RequestNavigate += (s, e) =>
                        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                    Inlines.Add(link);
                    pos = m.Index + m.Length;
                }
                if (pos < value.Length)
                    Inlines.Add(new Run(value.Substring(pos)));
            }
        }
    }
}
