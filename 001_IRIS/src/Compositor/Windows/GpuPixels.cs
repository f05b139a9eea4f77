/*
 * Runs photo tone and exposure adjustments on the GPU through a native library, using a shader
 * embedded in the assembly. The device is created lazily on first use under one lock. A failed
 * creation, or a failed run that releases the device, is never retried. PhotoLight and Exposure
 * pack their settings into one 16-float parameter layout and hand it to Apply. Apply returns null
 * whenever the GPU is not used, so callers must produce the result another way.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;

namespace Compositor.Windows;

public static class GpuPixels
{
    private const string Library = "GpuPixel.dll";
    [DllImport(Library, EntryPoint = "iris_gpu_create", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    private static extern int Create(byte[] source, uint length, out DeviceHandle device, StringBuilder adapter, uint capacity, [MarshalAs(UnmanagedType.LPStr)] StringBuilder error, uint errorCapacity);
    [DllImport(Library, EntryPoint = "iris_gpu_apply", CallingConvention = CallingConvention.Cdecl)]
    private static extern int Execute(DeviceHandle device, byte[] input, [Out] byte[] output, uint count, float[] parameters);
    [DllImport(Library, EntryPoint = "iris_gpu_destroy", CallingConvention = CallingConvention.Cdecl)]
    private static extern void Destroy(nint device);
    /// <summary>
    /// Ensures the native device is destroyed exactly once when the handle is disposed or
    /// finalized. Zero and -1 count as invalid.
    /// </summary>
    private sealed class DeviceHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public DeviceHandle() : base(true) { }
        protected override bool ReleaseHandle() { Destroy(handle); return true; }
    }
    private static readonly object Sync = new();
    private static DeviceHandle? _device;
    private static bool _attempted;
    /// <summary>
    /// Volatile because Apply reads it outside the lock; Apply checks it again after taking the
    /// lock.
    /// </summary>
    private static volatile bool _enabled = true;
    private static long _dispatches;
    private static string _adapter = "";
    private static string _reason = "尚未初始化";

    public static bool Enabled { get => _enabled; set => _enabled = value; }
    /// <summary>
    /// Interlocked.Read keeps the 64-bit counter read atomic even in a 32-bit process.
    /// </summary>
    public static long CompletedDispatches => Interlocked.Read(ref _dispatches);
    public static bool Available { get { lock (Sync) { Initialize(); return _device is not null; } } }
    public static string AdapterName { get { lock (Sync) { Initialize(); return _adapter; } } }
    public static string FailureReason { get { lock (Sync) { Initialize(); return _reason; } } }

    /// <summary>
    /// Callers must hold Sync. _attempted is never reset, so a failure reason stays for the life of
    /// the process.
    /// </summary>
    private static void Initialize()
    {
        if (_attempted) return;
        _attempted = true;
        try
        {
            using var stream = typeof(GpuPixels).Assembly.GetManifestResourceStream("IrIs.PhotoTone.hlsl") ?? throw new FileNotFoundException("缺少内嵌着色器 PhotoTone.hlsl。");
            using var reader = new StreamReader(stream);
            var source = Encoding.UTF8.GetBytes(reader.ReadToEnd());
            var adapter = new StringBuilder(128);
            var error = new StringBuilder(2048);
            var status = Create(source, (uint)source.Length, out var device, adapter, (uint)adapter.Capacity, error, (uint)error.Capacity);
            // On failure the handle is disposed, and the reason records the status in hex plus any
            // native error text.
            if (status < 0)
            {
                device.Dispose();
                _reason = $"显卡或驱动暂不支持计算加速（0x{status:X8}）" + (error.Length == 0 ? "" : "\n" + error);
                return;
            }
            _device = device;
            _adapter = adapter.ToString();
            _reason = "";
        }
        catch (Exception error) when (error is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException or IOException)
        {
            _reason = "GPU 组件不可用：" + error.Message;
        }
    }

    public static LoadedAsset? PhotoLight(LoadedAsset source, IReadOnlyDictionary<string, double> values)
    {
        // Most values are divided by 100, so a slider value of 50 becomes 0.5. Exposure is passed
        // unscaled, and missing keys become 0.
        float N(string key, double divisor = 100) => (float)(values.GetValueOrDefault(key) / divisor);
        return Apply(source, new[] { 0f, 0f, N("Exposure", 1), N("Contrast"), N("Highlights"), N("Shadows"),
            N("Whites"), N("Blacks"), N("Saturation"), N("Vibrance"), N("Temperature"), N("Tint"), 0f, 1f, 0f, 0f });
    }

    public static LoadedAsset? Exposure(LoadedAsset source, JsonElement settings)
    {
        // A missing or non-numeric setting uses the fallback; gamma falls back to 1.
        static float N(JsonElement settings, string key, float fallback = 0)
            => settings.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetSingle(out var n) ? n : fallback;
        var gamma = N(settings, "gamma", 1);
        // A gamma of zero or less returns null without a dispatch. The second slot is 1 here and 0
        // in PhotoLight.
        return gamma <= 0 ? null : Apply(source, new[] { 0f, 1f, N(settings, "exposure"), 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f,
            N(settings, "offset"), gamma, 0f, 0f });
    }

    private static LoadedAsset? Apply(LoadedAsset source, float[] parameters)
    {
        // Masks, images under 16384 pixels (for example 100×150 = 15000) and non-finite parameters
        // are not sent to the GPU.
        if (!Enabled || source.IsMask || (long)source.Width * source.Height < 128L * 128 ||
            parameters.Any(p => !float.IsFinite(p))) return null;
        lock (Sync)
        {
            if (!Enabled) return null;
            Initialize();
            if (_device is null) return null;
            var count = checked(source.Width * source.Height);
            var packed = checked(source.Width * 4);
            var input = source.Pixels;
            // Padded rows are copied into a tightly packed buffer, because the native call takes
            // only a pixel count. With width 10 and stride 48, each row copies 40 of its 48 bytes.
            if (source.Stride != packed)
            {
                input = new byte[checked(count * 4)];
                for (var y = 0; y < source.Height; y++) Buffer.BlockCopy(source.Pixels, y * source.Stride, input, y * packed, packed);
            }
            var output = new byte[checked(count * 4)];
            var status = Execute(_device, input, output, (uint)count, parameters);
            // A failed run releases the device for good, so Available then reports false and every
            // later call returns null.
            if (status < 0)
            {
                _reason = $"GPU 运算中断，已切换 CPU（0x{status:X8}）";
                _device.Dispose(); _device = null; return null;
            }
            Interlocked.Increment(ref _dispatches);
            return PixelEngine.Asset(source.Width, source.Height, output, false);
        }
    }
}
