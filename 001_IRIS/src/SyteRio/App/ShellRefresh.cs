using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SyteRio.App {
    /// <summary>
    /// Static helpers that nudge Explorer and its thumbnail cache. Every call here is best-effort
    /// and logs instead of throwing, except that RefreshFolder lets enumeration errors through.
    /// </summary>
    public static class ShellRefresh {
        // Ask Explorer to repaint a file's thumbnail and any open previewer.
        public static void RefreshFile(string path) {
            // Have the shell's thumbnail cache extract the file again at both cached sizes.
            // Best-effort; never blocks on UI.
            try {
                // The try wraps the whole loop, so a failure at 256 also skips 96. The change
                // notification below still runs either way.
                foreach (uint size in new uint[] { 256, 96 })
                    ForceExtract(path, size);
            }
            catch (Exception e) { Log.Error("ForceExtract " + path, e); }
            // Then broadcast the change so open windows repaint the item.
            SHChangeNotify(SHCNE_UPDATEITEM, SHCNF_PATHW | SHCNF_FLUSH, path, IntPtr.Zero);
        }

        /// <summary>
        /// Returns how many files were refreshed. Errors from Directory.EnumerateFiles, such as a
        /// missing folder, reach the caller.
        /// </summary>
        public static int RefreshFolder(string folder, bool recurse) {
            int n = 0;
            SearchOption so = recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (string f in Directory.EnumerateFiles(folder, "*.*", so)) {
                // The extension arrives with its leading dot and is lowercased, so
                // Setup.Extensions must hold entries like ".psd" in lower case.
                if (!Setup.Extensions.Contains(Path.GetExtension(f).ToLowerInvariant())) continue;
                RefreshFile(f);
                n++;
            }
            return n;
        }

        // --- thumbnail-cache force-extract -----------------------------------------
        // IID 091162A4-BC96-411F-AAE8-C5122CD03363
        [ComImport, Guid("091162a4-bc96-411f-aae8-c5122cd03363"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface ISharedBitmap {
            /// <summary>
            /// Only GetSharedBitmap is called. The declaration order must follow the native vtable,
            /// so don't reorder or drop the placeholders.
            /// </summary>
            void GetSharedBitmap(out IntPtr h);
            void GetSize();                 // SIZE* out — never read, just occupies its vtable slot
            void GetFormat();               // WTS_ALPHATYPE* out — same
            void InitializeBitmap();
            void Detach();
        }
        // WTS_THUMBNAILID is 16 opaque bytes (a GUID key)
        [StructLayout(LayoutKind.Sequential)]
        struct WTS_THUMBNAILID { public long a, b; }

        // IID F676C15D-596A-4ce2-8234-33996F445DB1
        [ComImport, Guid("F676C15D-596A-4ce2-8234-33996F445DB1"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IThumbnailCache {
            /// <summary>
            /// GetThumbnail must stay the first method after IUnknown, because COM calls go by slot
            /// position, not by name.
            /// </summary>
            void GetThumbnail(IShellItem item, uint size, uint flags,
                              out ISharedBitmap bmp, out uint outFlags, out WTS_THUMBNAILID id);
            void GetThumbnailByID();        // never called — only the vtable slot matters
        }
        // IID 43826d1e-e718-42ee-bc55-a1e261c37bfe
        [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"),
         InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellItem {
            /// <summary>
            /// These are declared without their real parameters, so they must never be called.
            /// </summary>
            void BindToHandler(); void GetParent(); void GetDisplayName();
            void GetAttributes(); void Compare();     // unused, but fill vtable slots 3..7 so
        }                                             // the Guid is a consistent IUnknown layout

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into an exception, which RefreshFile catches
        /// and logs.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        static extern void SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string path,
            IntPtr pbc, ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppv);

        static void ForceExtract(string path, uint size) {
            Guid iid = typeof(IShellItem).GUID;   // the interface declares it; no second copy
            // If the path can't be parsed, this throws before the cache exists, so nothing needs
            // releasing yet.
            SHCreateItemFromParsingName(path, IntPtr.Zero, ref iid, out object item);
            // CLSID_LocalThumbnailCache
            var cache = (IThumbnailCache)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("50EF4544-AC9F-4A8E-B21B-8A26180DB13F")));
            try {
                // flags 0x4 = WTS_FORCEEXTRACTION: extract anew even when a cached image exists.
                cache.GetThumbnail((IShellItem)item, size, 4,
                                   out ISharedBitmap bmp, out uint _, out WTS_THUMBNAILID _);
                // The bitmap itself is never used. Only the side effect of refilling the cache
                // matters.
                if (bmp != null) Marshal.ReleaseComObject(bmp);
            }
            finally {
                Marshal.ReleaseComObject(cache);
                Marshal.ReleaseComObject(item);
            }
        }

        // --- kill stale shell hosts --------------------------------------------------
        // Surrogate hosts keep our shell extension loaded with what it read earlier, and
        // refresh broadcasts can't reach them. Killing the hosts gives the next request a
        // fresh load. dllhost is matched by our extension's CLSID in its command line, so
        // we never touch any other COM+ application's dllhost.
        public static void StopShellHosts() {
            try {
                string q = "SELECT ProcessId, Name, CommandLine FROM Win32_Process WHERE " +
                    "Name='dllhost.exe' OR Name='prevhost.exe'";
                using (var searcher = new System.Management.ManagementObjectSearcher(q)) {
                    foreach (System.Management.ManagementObject o in searcher.Get()) {
                        using (o) {
                            // Either value may be null and is treated as empty, so a dllhost whose
                            // command line can't be read never matches.
                            string name = (o["Name"] as string ?? "").ToLowerInvariant();
                            string cmd  = o["CommandLine"] as string ?? "";
                            // prevhost only hosts previewers, so it goes wholesale.
                            bool mine = name == "prevhost.exe" ||
                                cmd.IndexOf("AB8902B4-09CA-4BB6-B78D-A8F59079A8D5",
                                            StringComparison.OrdinalIgnoreCase) >= 0;
                            if (!mine) continue;
                            try {
                                // ProcessId comes back boxed as an unsigned int, hence Convert. If
                                // the process has already exited, this throws into the catch
                                // below.
                                using (var p = Process.GetProcessById(Convert.ToInt32(o["ProcessId"]))) {
                                    p.Kill();
                                    // Waits at most 2 s per process, then moves on whether or not
                                    // it has gone.
                                    p.WaitForExit(2000);
                                }
                            } catch { /* already exited / denied — fine */ }
                        }
                    }
                }
            }
            catch (Exception e) { Log.Error("StopShellHosts", e); }
        }

        /// <summary>
        /// Two overloads: IntPtr for events with no item, and string for SHCNF_PATHW, which expects
        /// a wide path, hence CharSet.Unicode.
        /// </summary>
        [DllImport("shell32.dll")] static extern void SHChangeNotify(int e, uint f, IntPtr a, IntPtr b);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern void SHChangeNotify(int e, uint f, string a, IntPtr b);

        const int SHCNE_ASSOCCHANGED = 0x08000000;
        const int SHCNE_UPDATEITEM = 0x00002000;
        const uint SHCNF_PATHW = 0x0005;
        const uint SHCNF_FLUSH = 0x1000;  // process the notification synchronously

        public static void NotifyAssociationsChanged() {
            // Flags 0 with both items null: association changes carry no item.
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
