using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SyteRio
{
    /// <summary>
    /// Produces the still image Iris puts on the recovered timeline.
    ///
    /// Stills are read straight from the file; PSD/PSB go through the program's own reader.
    /// Video comes from the Media Foundation Source Reader: seek to the wanted time,
    /// read forward to the sample containing it, one CPU copy to BGRA.
    ///
    /// Video decoding and shell thumbnails run under <see cref="Bounded"/>: a codec
    /// that hangs spoils one tile, not the whole view.
    /// </summary>
    public static class Media
    {
        /// <summary>
        /// Lower-case and with the dot, as Path.GetExtension returns it. Membership here decides
        /// whether LoadFrame reads the file directly or goes to Media Foundation.
        /// </summary>
        private static readonly string[] Stills = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".psd", ".psb" };
        private static readonly string[] Videos = { ".mp4", ".mov", ".m4v", ".mts", ".m2ts", ".avi", ".wmv", ".mkv", ".3gp",
                                                    ".webm", ".mpg", ".mpeg", ".ts" };

        public static bool IsSupported(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return Array.IndexOf(Stills, ext) >= 0 || Array.IndexOf(Videos, ext) >= 0;
        }

        /// <summary>One bitmap for the timeline lane. <paramref name="seconds"/> is where in the
        /// clip the lane tile sits; stills take the first frame, which for a graphic is all there is.</summary>
        /// <param name="max">Largest size of the returned bitmap.</param>
        public static Bitmap LoadFrame(string path, double seconds, int max)
        {
            // Lower-cased so ".MOV" and ".mov" take the same branch.
            string ext = Path.GetExtension(path).ToLowerInvariant();

            // PSD/PSB is decoded by the program's own reader, the same one used for opening images.
            if (ext == ".psd" || ext == ".psb")
                using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open,
                    System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete))
                using (var r = Psd.Load(new PeekContext { Stream = fs, Name = System.IO.Path.GetFileName(path), MaxSize = max }))
                {
                    Bitmap b = r.Image;
                    r.Image = null;               // the caller owns it now — do not dispose the result
                    return b;
                }

            // Stills are decoded on the calling thread with no time limit. File.ReadAllBytes
            // closes the file before decoding starts, so no handle stays open while the bitmap is
            // in use.
            if (Array.IndexOf(Stills, ext) >= 0)
            {
                using (Bitmap img = Img.FromBytes(File.ReadAllBytes(path)))
                    return img == null ? null : Img.Fit(img, max);    // Img.Fit always returns a fresh Bitmap
            }

            // Every extension not listed in Stills ends up here, including ones IsSupported
            // rejects. A decode exception is logged and gives null, the same as a timeout or a
            // saturated Bounded, so the caller only ever sees null on failure.
            using (var raw = Bounded.Run(() =>
            {
                try { return VideoFrame.Grab(path, seconds); }
                catch (Exception ex) { Log.Info("Media Foundation cannot decode " + Path.GetFileName(path) + ": " + ex.Message); return null; }
            }, 20000, null, "decoding " + Path.GetFileName(path), System.Threading.ApartmentState.MTA))
            {
                // Img.Fit returns a fresh bitmap, so raw can be disposed by the using block. A
                // null raw is allowed by using.
                return raw == null ? null : Img.Fit(raw, max);
            }
        }

        /// <summary>
        /// Windows' own picture of the file — the one Explorer shows.
        /// </summary>
        public static Bitmap ShellThumbnail(string path, int max)
        {
            // Shell thumbnail providers are called on an STA thread. Up to 15 s is spent here
            // before null comes back.
            return Bounded.Run(() => ShellThumbnailNow(path, max), 15000, null,
                "Windows thumbnail of " + Path.GetFileName(path), ApartmentState.STA);
        }

        private static Bitmap ShellThumbnailNow(string path, int max)
        {
            object unk = null;
            try
            {
                // This must equal the Guid on IShellItemImageFactory below, because the object
                // returned is cast to that interface.
                var guid = new Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b");
                // PreserveSig = false turns a failing HRESULT into an exception. The catch below
                // turns that into null.
                SHCreateItemFromParsingName(path, IntPtr.Zero, ref guid, out unk);
                var sz = new NativeSize { cx = max, cy = max };
                IntPtr hbm;
                // With SIIGBF_BIGGERSIZEOK the shell may hand back an image larger than max.
                int hr = ((IShellItemImageFactory)unk).GetImage(sz, SIIGBF_BIGGERSIZEOK, out hbm);
                if (hr != 0 || hbm == IntPtr.Zero) return null;
                try
                {
                    // The HBITMAP belongs to this code after GetImage, so it is deleted in finally
                    // once FromHbitmap has copied it.
                    using (var bmp = Image.FromHbitmap(hbm))
                        return Img.Detach(bmp);
                }
                finally { Native.DeleteObject(hbm); }
            }
            catch { return null; }
            finally { if (unk != null) Marshal.ReleaseComObject(unk); }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateItemFromParsingName(string path, IntPtr pbc,
            ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItemImageFactory
        {
            [PreserveSig] int GetImage(NativeSize size, uint flags, out IntPtr phbm);
        }
        private struct NativeSize { public int cx; public int cy; }
        private const uint SIIGBF_BIGGERSIZEOK = 0x8;
    }

    /// <summary>
    /// Runs a call with a time limit.
    ///
    /// The work runs on a thread of its own and the caller waits at most the given
    /// timeout — on expiry the caller gets the fallback and moves on, while the stuck
    /// thread is left to finish or not (abandoning a COM call is not safe to force,
    /// but it is safe to ignore).
    /// </summary>
    public static class Bounded
    {
        /// <summary>Threads abandoned on timeout, counted until their work finishes.
        /// Three stuck at once means something below us needs a restart — decoding
        /// more on top of it only adds memory and handle pressure.</summary>
        private static int _hung;
        private static readonly object Gate = new object();
        /// <summary>
        /// Reads 3 or more mean three abandoned calls are still stuck; Run then refuses new work.
        /// </summary>
        public static bool Saturated { get { return Thread.VolatileRead(ref _hung) >= 3; } }

        /// <summary>
        /// The apartment depends on what is called: shell thumbnails and the property
        /// store are run on STA, Media Foundation on MTA.
        /// </summary>
        public static T Run<T>(Func<T> work, int timeoutMs, T fallback, string what, ApartmentState apartment)
        {
            // Checked before a thread is spawned, so a saturated state costs nothing and returns
            // fallback at once.
            if (Thread.VolatileRead(ref _hung) >= 3) return fallback;
            // Stays fallback when work throws, because the exception is swallowed in the worker.
            T result = fallback;
            // The worker and the timeout race for the gate: whichever takes it first
            // decides whether the answer is used or the thread counts as hung.
            bool finished = false;
            var t = new Thread(() =>
            {
                // The worker decrements only when the timeout side got the gate first and counted
                // it as hung. Otherwise it just marks itself done.
                try { result = work(); } catch { }
                finally { lock (Gate) { if (finished) Interlocked.Decrement(ref _hung); finished = true; } }
            }) { IsBackground = true, Name = "Iris bounded call" };
            // Must be set before Start; setting it afterwards throws.
            t.SetApartmentState(apartment);
            t.Start();
            if (t.Join(timeoutMs)) return result;
            lock (Gate)
            {
                // The worker finished between Join expiring and this lock. Its result is used and
                // nothing is counted.
                if (finished) return result;       // it did land — take it
                finished = true;
                Interlocked.Increment(ref _hung);  // now it is what it looks like
            }
            // Integer division: 20000 ms logs as "20 s".
            Log.Info("gave up after " + (timeoutMs / 1000) + " s: " + what);
            return fallback;
        }
    }

    public static class VideoFrame
    {
        // ---- Media Foundation plumbing ---------------------------------------

        [DllImport("mfplat.dll")] private static extern int MFStartup(int version, int flags);
        [DllImport("mfplat.dll")] private static extern int MFCreateAttributes(out IMFAttributes attr, int initialSize);
        [DllImport("mfplat.dll")] private static extern int MFCreateMediaType(out IMFMediaType type);
        [DllImport("mfreadwrite.dll", CharSet = CharSet.Unicode)]
        private static extern int MFCreateSourceReaderFromURL(string url, IMFAttributes attr, out IMFSourceReader reader);

        [ComImport, Guid("2cd2d921-c447-44a7-a13c-4adabfc247e3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFAttributes
        {
            /// <summary>
            /// Every member stands for one native vtable slot, in declaration order. The
            /// argument-less stubs only hold positions and must never be called. Removing or
            /// reordering any of them shifts every later call onto the wrong function.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            [PreserveSig] int GetUINT32([In] ref Guid key, out uint v);
            [PreserveSig] int GetUINT64([In] ref Guid key, out ulong v);
            void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            void SetUINT32([In] ref Guid key, uint v);
            void SetUINT64(); void SetDouble();
            void SetGUID([In] ref Guid key, [In] ref Guid v);
            void SetString(); void SetBlob(); void SetUnknown(); void LockStore(); void UnlockStore();
            void GetCount(); void GetItemByIndex(); void CopyAllItems();
        }

        [ComImport, Guid("44ae0fa8-ea31-4109-8d2e-4cae4997c555"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFMediaType
        {
            /// <summary>
            /// Interop does not inherit slots from a base interface, so the attribute slots are
            /// repeated before the media-type ones.
            /// </summary>
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            [PreserveSig] int GetUINT32([In] ref Guid key, out uint v);
            [PreserveSig] int GetUINT64([In] ref Guid key, out ulong v);
            void GetDouble(); void GetGUID(); void GetStringLength(); void GetString(); void GetAllocatedString();
            void GetBlobSize(); void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            void SetUINT32([In] ref Guid key, uint v);
            void SetUINT64(); void SetDouble();
            void SetGUID([In] ref Guid key, [In] ref Guid v);
            void SetString(); void SetBlob(); void SetUnknown(); void LockStore(); void UnlockStore();
            void GetCount(); void GetItemByIndex(); void CopyAllItems();
            void GetMajorType(); void IsCompressedFormat(); void IsEqual(); void GetRepresentation(); void FreeRepresentation();
        }

        [ComImport, Guid("c40a00f2-b93a-4d80-ae8c-5a1c634f58e4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFSample
        {
            void GetItem(); void GetItemType(); void CompareItem(); void Compare();
            void GetUINT32(); void GetUINT64(); void GetDouble(); void GetGUID();
            void GetStringLength(); void GetString(); void GetAllocatedString(); void GetBlobSize();
            void GetBlob(); void GetAllocatedBlob(); void GetUnknown();
            void SetItem(); void DeleteItem(); void DeleteAllItems();
            void SetUINT32(); void SetUINT64(); void SetDouble(); void SetGUID(); void SetString(); void SetBlob(); void SetUnknown();
            void LockStore(); void UnlockStore();
            void GetCount(); void GetItemByIndex(); void CopyAllItems();
            void GetSampleFlags(); void SetSampleFlags();
            /// <summary>
            /// Without PreserveSig, a failing HRESULT from these calls throws instead of returning.
            /// </summary>
            void GetSampleTime(out long t);
            void SetSampleTime();
            void GetSampleDuration(out long d);
            void SetSampleDuration();
            void GetBufferCount(); void GetBufferByIndex();
            void ConvertToContiguousBuffer(out IMFMediaBuffer b);
            void AddBuffer(); void RemoveBufferByIndex(); void RemoveAllBuffers(); void GetTotalLength(); void CopyToBuffer();
        }

        [ComImport, Guid("045FA593-8799-42b8-BC8D-8968C6453507"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFMediaBuffer
        {
            void Lock(out IntPtr p, out int maxLen, out int curLen);
            void Unlock();
            void GetCurrentLength(); void SetCurrentLength(); void GetMaxLength();
        }

        [ComImport, Guid("70ae66f2-c809-4e4f-8915-bdcb406b7993"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IMFSourceReader
        {
            void GetStreamSelection();
            void SetStreamSelection(uint stream, [MarshalAs(UnmanagedType.Bool)] bool selected);
            void GetNativeMediaType();
            void GetCurrentMediaType(uint stream, out IMFMediaType type);
            void SetCurrentMediaType(uint stream, IntPtr reserved, IMFMediaType type);
            void SetCurrentPosition([In] ref Guid timeFormat, [In] ref PropVariant pos);
            void ReadSample(uint stream, uint control, out uint actual, out uint flags, out long timestamp, out IMFSample sample);
            void Flush();
            void GetServiceForStream();
            [PreserveSig] int GetPresentationAttribute(uint stream, [In] ref Guid key, out PropVariant value);
        }

        /// <summary>
        /// Only vt and a 64-bit value are read. The rest is padding so native code can write a full
        /// PROPVARIANT.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)] // large enough for PROPVARIANT on x64
        private struct PropVariant { [FieldOffset(0)] public ushort vt; [FieldOffset(8)] public long hVal; }

        private static Guid MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING = new Guid("fb394f3d-ccf1-42ee-bbb3-f9b845d5681d");
        private static Guid MF_MT_MAJOR_TYPE = new Guid("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        private static Guid MF_MT_SUBTYPE = new Guid("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        private static Guid MF_MT_FRAME_SIZE = new Guid("1652c33d-d6b2-4012-b834-72030849a37d");
        private static Guid MF_MT_DEFAULT_STRIDE = new Guid("644b4e48-1e02-4516-b0eb-c01ca9d49ac6");
        private static Guid MF_MT_PIXEL_ASPECT_RATIO = new Guid("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
        private static Guid MFMediaType_Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        private static Guid MFVideoFormat_RGB32 = new Guid("00000016-0000-0010-8000-00AA00389B71"); // D3DFMT_X8R8G8B8
        private const uint FIRST_VIDEO_STREAM = 0xFFFFFFFC;
        private const uint ALL_STREAMS = 0xFFFFFFFE;
        private const uint MF_SOURCE_READERF_ENDOFSTREAM = 2;

        /// <summary>
        /// MFStartup runs once per process and is shared by Grab and DurationNow under Gate.
        /// </summary>
        private static bool _started;
        private static readonly object Gate = new object();
        private static Guid MF_PD_DURATION = new Guid("6c990d33-bb8e-477a-8598-0d5d96fcd88a");

        /// <summary>Length of the media file in seconds. Failure is zero.</summary>
        public static double DurationSeconds(string path)
        {
            return Bounded.Run(() => DurationNow(path), 10000, 0.0, "reading duration of " + Path.GetFileName(path),
                ApartmentState.MTA);
        }

        private static double DurationNow(string path)
        {
            // MF_PD_DURATION of the media source, read without decoding anything.
            lock (Gate) { if (!_started) { if (MFStartup(0x00020070, 1) < 0) return 0; _started = true; } }
            IMFSourceReader reader = null;
            try
            {
                // Any failure here gives 0, which callers treat as an unknown length.
                if (MFCreateSourceReaderFromURL(path, null, out reader) < 0 || reader == null) return 0;
                PropVariant v;
                if (reader.GetPresentationAttribute(0xFFFFFFFF, ref MF_PD_DURATION, out v) < 0) return 0;
                // Example: 90,000,000 units of 100 ns is 9.0 s.
                return v.hVal / 1e7;                       // 100 ns units
            }
            catch { return 0; }
            finally { if (reader != null) Marshal.ReleaseComObject(reader); }
        }

        /// <summary>Returns a detached bitmap of the frame at (approximately) the given time.</summary>
        public static Bitmap Grab(string path, double seconds)
        {
            // Unlike DurationNow, a startup failure throws here; LoadFrame logs it and returns
            // null.
            lock (Gate) { if (!_started) { Check(MFStartup(0x00020070 /*MF_VERSION 2.112*/ , 1)); _started = true; } }

            IMFAttributes attr = null;
            IMFSourceReader reader = null;
            IMFMediaType want = null, cur = null;
            try
            {
                Check(MFCreateAttributes(out attr, 1));
                attr.SetUINT32(ref MF_SOURCE_READER_ENABLE_VIDEO_PROCESSING, 1);   // deinterlace + pixel aspect via the VideoProcessorMFT
                Check(MFCreateSourceReaderFromURL(path, attr, out reader));
                // Only the first video stream is left selected, so ReadSample decodes nothing
                // else.
                reader.SetStreamSelection(ALL_STREAMS, false);
                reader.SetStreamSelection(FIRST_VIDEO_STREAM, true);

                Check(MFCreateMediaType(out want));
                want.SetGUID(ref MF_MT_MAJOR_TYPE, ref MFMediaType_Video);
                want.SetGUID(ref MF_MT_SUBTYPE, ref MFVideoFormat_RGB32);
                // RGB32 is requested here, and the reader converts to it.
                reader.SetCurrentMediaType(FIRST_VIDEO_STREAM, IntPtr.Zero, want);

                // Size, stride and aspect ratio are read from the type the reader actually settled
                // on, not from the request.
                reader.GetCurrentMediaType(FIRST_VIDEO_STREAM, out cur);

                ulong size;  cur.GetUINT64(ref MF_MT_FRAME_SIZE, out size);
                // Width is packed in the high 32 bits and height in the low: 1920×1080 is (1920 <<
                // 32) | 1080.
                int w = (int)(size >> 32), h = (int)(size & 0xFFFFFFFF);

                int stride = 0; uint uStride = 0;
                // The stride is stored unsigned but is signed: 0xFFFFF100 casts to -3840, a
                // bottom-up 960-pixel row. It stays 0 when absent, and ToBitmap derives it.
                if (cur.GetUINT32(ref MF_MT_DEFAULT_STRIDE, out uStride) == 0) stride = (int)uStride;

                ulong par; double parX = 1.0;
                // The numerator is in the high half. The zero check avoids dividing by zero; 4:3
                // gives 1.333.
                if (cur.GetUINT64(ref MF_MT_PIXEL_ASPECT_RATIO, out par) == 0 && (par & 0xFFFFFFFF) != 0)
                    parX = (double)(par >> 32) / (par & 0xFFFFFFFF);

                // Seek to the wanted time, then read forward to the sample that contains it.
                long wanted = (long)(seconds * 10000000.0);
                // 2.5 s becomes 25,000,000 units of 100 ns. At 0 or below there is no seek, and
                // reading starts at the first frame.
                if (wanted > 0)
                {
                    // Guid.Empty as the time format means the position is in 100-ns units.
                    var pos = new PropVariant { vt = 0x14 /*VT_I8*/, hVal = wanted };
                    var tf = Guid.Empty;
                    reader.SetCurrentPosition(ref tf, ref pos);
                }

                IMFSample best = null;
                // At most 240 reads. If none of them covers the wanted time, the last sample read
                // is used.
                for (int tries = 0; tries < 240; tries++)
                {
                    uint actual, flags; long ts;
                    reader.ReadSample(FIRST_VIDEO_STREAM, 0, out actual, out flags, out ts, out IMFSample s);
                    if (s != null)
                    {
                        // Only one sample is held at a time. Each new one replaces and releases
                        // the previous.
                        if (best != null) Marshal.ReleaseComObject(best);
                        best = s;
                        long dur; s.GetSampleDuration(out dur);
                        // The minimum of 1 lets a zero-duration sample count: ts 25,000,000 with
                        // dur 0 gives 25,000,001, which is past 25,000,000.
                        if (ts + Math.Max(dur, 1) > wanted) break;   // this sample covers the time we want
                    }
                    // Checked even when no sample came back, so end of stream stops the loop with
                    // the last good sample kept.
                    if ((flags & MF_SOURCE_READERF_ENDOFSTREAM) != 0) break;
                }
                if (best == null) return null;

                // ToBitmap copies the pixels, so the sample can be released right after.
                try { return ToBitmap(best, w, h, stride, parX); }
                finally { Marshal.ReleaseComObject(best); }
            }
            finally
            {
                // Released in reverse order of creation.
                if (cur != null) Marshal.ReleaseComObject(cur);
                if (want != null) Marshal.ReleaseComObject(want);
                if (reader != null) Marshal.ReleaseComObject(reader);
                if (attr != null) Marshal.ReleaseComObject(attr);
            }
        }

        private static Bitmap ToBitmap(IMFSample sample, int w, int h, int stride, double par)
        {
            IMFMediaBuffer buf;
            // A sample may hold several buffers. The row arithmetic below needs one contiguous
            // block.
            sample.ConvertToContiguousBuffer(out buf);
            try
            {
                IntPtr p; int max, cur;
                buf.Lock(out p, out max, out cur);
                try
                {
                    // The derived stride is always positive, so top-down rows are assumed. For
                    // example, 8,294,400 bytes / 1080 rows = 7680 for 1920 wide.
                    if (stride == 0) stride = h > 0 ? cur / h : w * 4;   // no stride attribute: derive it
                    int abs = Math.Abs(stride);

                    // One copy, row by row, into a tightly packed BGRA buffer. X8R8G8B8
                    // leaves the byte at +3 undefined — force it opaque.
                    var px = new byte[w * h * 4];
                    // Rows are packed at w*4 bytes. For 1920×1080 that is an 8,294,400-byte array.
                    for (int y = 0; y < h; y++)
                    {
                        int src = stride > 0 ? y : (h - 1 - y);          // negative stride = bottom-up
                        // Only w*4 bytes of each source row are copied, which skips any padding
                        // out to abs. The offset is computed in long, so large frames do not
                        // overflow int.
                        Marshal.Copy(new IntPtr(p.ToInt64() + (long)src * abs), px, y * w * 4, w * 4);
                    }
                    for (int i = 3; i < px.Length; i += 4) px[i] = 255;

                    Bitmap bmp = Img.FromBgra(px, w, h);
                    // Only corrects when the ratio is more than 1% off square. 1440×1080 at 4:3
                    // becomes 1920×1080.
                    if (Math.Abs(par - 1.0) > 0.01)
                    {
                        var fixedBmp = Img.Resize(bmp, (int)Math.Round(w * par), h);
                        bmp.Dispose();
                        return fixedBmp;
                    }
                    return bmp;
                }
                finally { buf.Unlock(); }
            }
            finally { Marshal.ReleaseComObject(buf); }
        }

        private static void Check(int hr)
        {
            // Negative HRESULTs are failures. Zero and positive success codes pass through.
            if (hr < 0) Marshal.ThrowExceptionForHR(hr);
        }
    }
}
