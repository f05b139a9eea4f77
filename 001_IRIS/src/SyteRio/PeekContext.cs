using System.IO;

namespace SyteRio
{
    /// <summary>What a reader is handed: a seekable stream of the file and how much to do with it.</summary>
    public sealed class PeekContext
    {
        public Stream Stream;
        /// <summary>File name with extension, shown as the title.</summary>
        public string Name;
        /// <summary>Full path when the host gave one; null when only a stream is known.</summary>
        public string FullPath;
        /// <summary>Largest edge, in pixels, of the image a reader returns.</summary>
        public int MaxSize;
        /// <summary>True for the preview pane, which may do more work than a thumbnail.</summary>
        public bool ForPreview;
        /// <summary>True when the reader may look for media on disk beyond the file itself.</summary>
        public bool AllowSearch;
    }
}
