using System;
using System.Collections.Generic;
using System.Drawing;

namespace SyteRio
{
    /// <summary>
    /// What a reader found in a file: the picture to show, and the facts beside it. The result
    /// owns its image; a caller that keeps the image takes it out (sets Image to null) before
    /// disposing the result.
    /// </summary>
    public sealed class PeekResult : IDisposable
    {
        public string AppName, AppCode, Title, Subtitle, Meta, ItemsLabel, ImageSource, Warning;
        public Color Accent = Color.FromArgb(0x8B, 0x6A, 0xFF);
        public Bitmap Image;
        public readonly List<string> Items = new List<string>();
        public readonly List<KeyValuePair<string, string>> Details = new List<KeyValuePair<string, string>>();
        /// <summary>The project holds nothing yet (no sequences, comps or media).</summary>
        public bool Empty;
        /// <summary>Media files the project names that are not on disk, out of MissingTotal checked.</summary>
        public int Missing, MissingTotal;

        /// <summary>Adds one detail line; a missing or blank value adds nothing.</summary>
        public void Add(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            Details.Add(new KeyValuePair<string, string>(key, value));
        }

        public void Dispose()
        {
            if (Image != null) { Image.Dispose(); Image = null; }
        }
    }
}
