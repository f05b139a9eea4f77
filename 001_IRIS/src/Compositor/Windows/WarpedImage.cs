/*
 * Holds a warped image asset and its left and top offsets.
 */
using System.Text.Json.Serialization;
using Compositor.Windows;

namespace Compositor.Windows;

public sealed record WarpedImage(LoadedAsset Asset, double Left, double Top);
