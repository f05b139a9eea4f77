/*
 * Translates English UI captions into Chinese, either one string at a time through Text or across
 * a whole WPF logical tree through LocalizeControls. Text first tries an exact, case-sensitive
 * match in MenuLabels. It then strips a trailing ellipsis or unwraps the "New … Adjustment", "Edit
 * … Adjustment" and "Edit …" phrasings, translating the inner part recursively. Last, it falls
 * back to the case-insensitive Details table. Strings found in neither table come back unchanged,
 * so unknown captions stay in English.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Compositor.Windows;

/// <summary>
/// Both tables are private and the shown code only reads them, so calling Text or LocalizeControls
/// again on the same input gives the same result.
/// </summary>
public static class UiStrings
{
    /// <summary>
    /// The order of checks matters: a full phrase in MenuLabels wins over every pattern, so "New
    /// Adjustment Layer", "Edit Adjustment" and "Edit Text" get their own wording instead of being
    /// split. Each pattern recurses, so forms combine: "New Curves Adjustment..." loses "...",
    /// becomes "新建 曲线 调整图层", and then gets "..." appended again.
    /// </summary>
    public static string Text(string text)
    {
        if (MenuLabels.TryGetValue(text, out var label)) return label;
        // The ordinal test matches three literal periods only, so a single ellipsis character is
        // not unwrapped; "Save As..." becomes Text("Save As") + "...", i.e. "另存为...".
        if (text.EndsWith("...", StringComparison.Ordinal)) return Text(text[..^3]) + "...";
        // The floor of 15 is "New " (4) plus " Adjustment" (11). Without it, "New Adjustment"
        // passes both tests by sharing its space, which gives the range 4..3, and the slice would
        // throw.
        if (text.Length >= 15 && text.StartsWith("New ", StringComparison.Ordinal) && text.EndsWith(" Adjustment", StringComparison.Ordinal))
            return "新建 " + Text(text[4..^11]) + " 调整图层";
        // No length floor is needed here: the only string where "Edit " and " Adjustment" overlap
        // is "Edit Adjustment", and MenuLabels already answers that before this point.
        if (text.StartsWith("Edit ", StringComparison.Ordinal) && text.EndsWith(" Adjustment", StringComparison.Ordinal))
            return "编辑 " + Text(text[5..^11]) + " 调整图层";
        // This branch only unwraps a remainder that is itself a MenuLabels key, e.g. "Edit Curves"
        // → "编辑 曲线". "Edit Radius" is not unwrapped here and goes to Supplement whole, which
        // returns it unchanged.
        if (text.StartsWith("Edit ", StringComparison.Ordinal) && MenuLabels.ContainsKey(text[5..])) return "编辑 " + Text(text[5..]);
        return Supplement(text);
    }

    /// <summary>
    /// Details uses OrdinalIgnoreCase, so "radius" and "RADIUS" both give "半径". On a miss the input
    /// string itself is returned.
    /// </summary>
    private static string Supplement(string text)
        => Details.TryGetValue(text, out var value) ? value : text;

    /// <summary>
    /// Walks the logical tree depth-first from root and rewrites caption-like properties in place
    /// through Text. An element tagged "UserText" stops the walk for itself and its whole subtree,
    /// so content under it is left as typed.
    /// </summary>
    public static void LocalizeControls(DependencyObject root)
    {
        if (root is FrameworkElement element && element.Tag is string tag && tag == "UserText") return;
        // Bound TextBlocks are skipped, because assigning Text would replace the binding with a
        // local value.
        if (root is TextBlock text && !BindingOperations.IsDataBound(text, TextBlock.TextProperty))
            text.Text = Text(text.Text);
        // HeaderedContentControl derives from ContentControl, so a control such as a TabItem or
        // GroupBox gets both its Content and its Header translated by these two checks.
        if (root is ContentControl content && content.Content is string value)
            content.Content = Text(value);
        if (root is HeaderedContentControl header && header.Header is string label)
            header.Header = Text(label);
        // Only string tooltips are replaced; a ToolTip object or other tooltip content is left
        // alone.
        if (root is FrameworkElement framework && framework.ToolTip is string tip)
            framework.ToolTip = Text(tip);
        // An existing ItemTemplate is kept. Otherwise "UiLabelTemplate" is looked up along the
        // resource chain, and if it is missing or not a DataTemplate the ComboBox stays as it is.
        // Its items are not rewritten here.
        if (root is ComboBox comboBox && comboBox.ItemTemplate is null
                                      && comboBox.TryFindResource("UiLabelTemplate") is DataTemplate template)
            comboBox.ItemTemplate = template;
        // Children are copied to an array before recursing. Children that are not
        // DependencyObjects, such as plain strings, are dropped, since the property holding them
        // was already handled above.
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>().ToArray())
            LocalizeControls(child);
    }

    /// <summary>
    /// Exact, case-sensitive table, consulted first and also used to decide whether an "Edit …"
    /// prefix can be unwrapped. Keys here shadow the same key in Details, e.g. "Layer" and "New
    /// Guide".
    /// </summary>
    private static readonly Dictionary<string, string> MenuLabels =
        new(StringComparer.Ordinal)
        {
            ["Progressive Blur"] = "渐进模糊",
            ["Lens Effects"] = "镜头效果",
            ["Rim Light"] = "轮廓光",
            ["Volumetric Light"] = "体积光",
        ["File"] = "文件",
        ["Edit"] = "编辑",
        ["Image"] = "图像",
        ["Layer"] = "图层",
        ["Select"] = "选择",
        ["Filter"] = "滤镜",
        ["View"] = "视图",
        ["Help"] = "帮助",
        ["New Canvas"] = "新建画布",
        ["Open Project"] = "打开项目",
        ["Open Photoshop Project"] = "打开 Photoshop 项目",
        ["Open Recent"] = "最近打开",
        ["Import Images"] = "导入图像",
        ["Save"] = "保存",
        ["Save As"] = "另存为",
        ["Export PNG/JPEG"] = "导出为",
        ["Close Project"] = "关闭项目",
        ["Sharpen"] = "锐化",
        ["Reduce Noise"] = "降噪",
        ["Dither"] = "抖色",
        ["Scanlines"] = "扫描线",
        ["RGB Split"] = "RGB 色散",
        ["Undo"] = "撤销",
        ["Redo"] = "重做",
        ["Copy"] = "复制",
        ["Copy Merged"] = "合并复制",
        ["Paste"] = "粘贴",
        ["Paste Layer"] = "粘贴图层",
        ["Fill with Foreground Color"] = "填充前景色",
        ["Fill with Background Color"] = "填充背景色",
        ["Fill"] = "填充",
        ["Clear Pixels"] = "清除像素",
        ["Curves"] = "曲线",
        ["Levels"] = "色阶",
        ["Hue/Saturation"] = "色相/饱和度",
        ["Black & White"] = "黑白",
        ["Color Balance"] = "色彩平衡",
        ["Exposure"] = "曝光",
        ["Gradient Map"] = "渐变映射",
        ["Grain"] = "颗粒",
        ["Invert"] = "反相",
        ["Brightness/Contrast"] = "亮度/对比度",
        ["Canvas Size"] = "画布大小",
        ["Image Size"] = "图像大小",
        ["Trim"] = "修边",
        ["Crop"] = "裁剪",
        ["Flip Canvas Horizontal"] = "水平翻转画布",
        ["Flip Canvas Vertical"] = "垂直翻转画布",
        ["Flip Canvas"] = "翻转画布",
        ["New Adjustment Layer"] = "新建调整图层",
        ["Duplicate Layer"] = "复制图层",
        ["Create / Release Clipping Mask"] = "创建 / 释放剪贴蒙版",
        ["Group Selected Layers"] = "编组所选图层",
        ["Group Layers"] = "图层编组",
        ["Ungroup Layers"] = "取消图层编组",
        ["Ungroup"] = "取消编组",
        ["Move Out of Folder"] = "移出图层组",
        ["New Blank Layer"] = "新建空白图层",
        ["New Layer"] = "新建图层",
        ["Rename Layer"] = "重命名图层",
        ["Edit Adjustment"] = "编辑调整图层",
        ["Transform Selection"] = "变换选区",
        ["Transform Layer"] = "变换图层",
        ["Transform"] = "变换",
        ["Transform Mask"] = "变换蒙版",
        ["Nudge Layer"] = "微移图层",
        ["Flip Layer Horizontal"] = "水平翻转图层",
        ["Flip Layer Vertical"] = "垂直翻转图层",
        ["Flip Layer"] = "翻转图层",
        ["Move Layer Up"] = "上移图层",
        ["Move Layer Down"] = "下移图层",
        ["Merge Down"] = "向下合并",
        ["Delete Layer"] = "删除图层",
        ["Delete Layers"] = "删除图层",
        ["Reorder Layer"] = "调整图层顺序",
        ["Layer Lock"] = "图层锁定",
        ["Fill Opacity"] = "填充不透明度",
        ["All"] = "全部",
        ["Deselect"] = "取消选择",
        ["Inverse"] = "反向",
        ["Layer's Pixels"] = "图层像素",
        ["Subject"] = "主体",
        ["Color Range"] = "色彩范围",
        ["Mask's Black Areas"] = "蒙版黑色区域",
        ["Expand"] = "扩展",
        ["Contract"] = "收缩",
        ["Feather"] = "羽化",
        ["Expand Selection"] = "扩展选区",
        ["Contract Selection"] = "收缩选区",
        ["Feather Selection"] = "羽化选区",
        ["Gaussian Blur"] = "高斯模糊",
        ["Motion Blur"] = "动感模糊",
        ["Add Noise"] = "添加杂色",
        ["Vignette"] = "暗角",
        ["Bloom / Glow"] = "辉光",
        ["Tonal Contrast"] = "色调对比度",
        ["Lens Correction"] = "镜头校正",
        ["Camera Raw Filter"] = "相机原始数据滤镜",
        ["Remove Background"] = "移除背景",
        ["Content-Aware Fill"] = "内容识别填充",
        ["Fit Canvas"] = "适合画布",
        ["Actual Pixels"] = "实际像素",
        ["Zoom In"] = "放大",
        ["Zoom Out"] = "缩小",
        ["Show Transform Controls"] = "显示变换控件",
        ["Rulers"] = "标尺",
        ["Grid"] = "网格",
        ["Guides"] = "参考线",
        ["Grid Settings"] = "网格设置",
        ["Snap To"] = "吸附到",
        ["Snap"] = "吸附",
        ["Layers"] = "图层",
        ["Document Bounds"] = "文档边界",
        ["Clear Guides"] = "清除参考线",
        ["New Guide"] = "新建参考线",
        ["About IrIs"] = "关于 IrIs",
        ["Move"] = "移动",
        ["Marquee"] = "选框",
        ["Lasso"] = "套索",
        ["Wand"] = "魔棒",
        ["Brush"] = "画笔",
        ["Eraser"] = "橡皮擦",
        ["Spot Healing"] = "污点修复",
        ["Clone Stamp"] = "仿制图章",
        ["Blur"] = "模糊",
        ["Gradient"] = "渐变",
        ["Shape"] = "形状",
        ["Type"] = "文字",
        ["Eyedropper"] = "吸管",
        ["Hand"] = "抓手",
        ["Zoom"] = "缩放",
        ["Add Layer Mask"] = "添加图层蒙版",
        ["Enable / Disable Mask"] = "启用 / 停用蒙版",
        ["Link / Unlink Mask"] = "链接 / 取消链接蒙版",
        ["Invert Mask"] = "反相蒙版",
        ["Delete Mask"] = "删除蒙版",
        ["Mask Visibility"] = "蒙版可见性",
        ["Mask Link"] = "蒙版链接",
        ["Clipping Mask"] = "剪贴蒙版",
        ["Opacity"] = "不透明度",
        ["Blend Mode"] = "混合模式",
        ["Visibility"] = "可见性",
        ["Stroke"] = "描边",
        ["Drop Shadow"] = "投影",
        ["Color Overlay"] = "颜色叠加",
        ["Inner Shadow"] = "内阴影",
        ["Outer Glow"] = "外发光",
        ["Inner Glow"] = "内发光",
        ["Edit Text"] = "编辑文字"
        };

    /// <summary>
    /// Fallback table for parameter labels, blend modes, units and dialog fields, matched without
    /// regard to case. It is reached only after every MenuLabels check and pattern has failed, and
    /// it does not recurse. The "保存项目" entry maps to itself, so that caption passes through
    /// unchanged.
    /// </summary>
    private static readonly Dictionary<string, string> Details =
        new(StringComparer.OrdinalIgnoreCase)
        {
        ["Radius"] = "半径",
        ["Angle"] = "角度",
        ["Distance"] = "距离",
        ["Amount"] = "强度",
        ["Spacing"] = "间距",
        ["Black"] = "黑场",
        ["White"] = "白场",
        ["Gamma"] = "伽马",
        ["Offset"] = "偏移",
        ["Midtone"] = "中间调",
        ["Hue"] = "色相",
        ["Saturation"] = "饱和度",
        ["Lightness"] = "明度",
        ["Brightness"] = "亮度",
        ["Contrast"] = "对比度",
        ["Cyan / Red"] = "青色 / 红色",
        ["Magenta / Green"] = "洋红 / 绿色",
        ["Yellow / Blue"] = "黄色 / 蓝色",
        ["Size"] = "大小",
        ["Roughness"] = "粗糙度",
        ["Midpoint"] = "中点",
        ["Roundness"] = "圆度",
        ["Shadows"] = "阴影",
        ["Midtones"] = "中间调",
        ["Highlights"] = "高光",
        ["Whites"] = "白色色阶",
        ["Blacks"] = "黑色色阶",
        ["Reds"] = "红色",
        ["Yellows"] = "黄色",
        ["Greens"] = "绿色",
        ["Cyans"] = "青色",
        ["Blues"] = "蓝色",
        ["Magentas"] = "洋红",
        ["Tint"] = "着色",
        ["Tint Hue"] = "着色色相",
        ["Tint Saturation"] = "着色饱和度",
        ["Distortion"] = "畸变",
        ["Temperature"] = "色温",
        ["Vibrance"] = "自然饱和度",
        ["Texture"] = "纹理",
        ["Clarity"] = "清晰度",
        ["Dehaze"] = "去朦胧",
        ["Glow"] = "辉光",
        ["Glow Range"] = "辉光范围",
        ["Glow Spread"] = "辉光扩散",
        ["Glow Warmth"] = "辉光暖度",
        ["Glow Style"] = "辉光样式",
        ["Vignette Midpoint"] = "暗角中点",
        ["Vignette Roundness"] = "暗角圆度",
        ["Vignette Feather"] = "暗角羽化",
        ["Vignette Highlights"] = "暗角高光保护",
        ["Vignette Style"] = "暗角样式",
        ["Grain Size"] = "颗粒大小",
        ["Grain Roughness"] = "颗粒粗糙度",
        ["Sharpening"] = "锐化",
        ["Sharpen Radius"] = "锐化半径",
        ["Sharpen Detail"] = "锐化细节",
        ["Sharpen Masking"] = "锐化蒙版",
        ["Luminance Noise"] = "亮度降噪",
        ["Luminance Detail"] = "亮度细节",
        ["Luminance Contrast"] = "亮度对比度",
        ["Color Noise"] = "颜色降噪",
        ["Color Detail"] = "颜色细节",
        ["Color Smoothness"] = "颜色平滑度",
        ["Purple Amount"] = "紫边消除",
        ["Green Amount"] = "绿边消除",
        ["Lens Vignette"] = "镜头暗角",
        ["Lens Midpoint"] = "镜头暗角中点",
        ["Shadow Tint"] = "阴影色调",
        ["Red Hue"] = "红色色相",
        ["Red Saturation"] = "红色饱和度",
        ["Green Hue"] = "绿色色相",
        ["Green Saturation"] = "绿色饱和度",
        ["Blue Hue"] = "蓝色色相",
        ["Blue Saturation"] = "蓝色饱和度",
        ["Diffusion"] = "柔光扩散",
        ["Bloom"] = "辉光",
        ["Halation"] = "光晕",
        ["Highlight Priority"] = "高光优先",
        ["Color Priority"] = "颜色优先",
        ["Paint Overlay"] = "颜色叠加",
        ["Remove Chromatic Aberration"] = "移除色差",
        ["Preview"] = "预览",
        ["Colorize"] = "着色",
        ["Invert Range"] = "反转色彩范围",
        ["Master"] = "全色域",
        ["Darken"] = "变暗",
        ["Multiply"] = "正片叠底",
        ["Color Burn"] = "颜色加深",
        ["Linear Burn"] = "线性加深",
        ["Lighten"] = "变亮",
        ["Screen"] = "滤色",
        ["Color Dodge"] = "颜色减淡",
        ["Linear Dodge (Add)"] = "线性减淡（添加）",
        ["Overlay"] = "叠加",
        ["Soft Light"] = "柔光",
        ["Hard Light"] = "强光",
        ["Vivid Light"] = "亮光",
        ["Linear Light"] = "线性光",
        ["Pin Light"] = "点光",
        ["Hard Mix"] = "实色混合",
        ["Difference"] = "差值",
        ["Exclusion"] = "排除",
        ["Divide"] = "划分",
        ["Color"] = "颜色",
        ["Luminosity"] = "明亮度",
        ["Solid"] = "实线",
        ["Dashed"] = "虚线",
        ["Long Dash"] = "长虚线",
        ["Dotted"] = "点线",
        ["Square"] = "方形",
        ["Round"] = "圆形",
        ["Width (px)"] = "宽度（像素）",
        ["Height (px)"] = "高度（像素）",
        ["Spacing (px)"] = "间距（像素）",
        ["Radius (px)"] = "半径（像素）",
        ["Amount (px)"] = "数量（像素）",
        ["Width"] = "宽度",
        ["Height"] = "高度",
        ["Rotation"] = "旋转",
        ["Scale X (%)"] = "水平缩放（%）",
        ["Scale Y (%)"] = "垂直缩放（%）",
        ["X"] = "水平位置",
        ["Y"] = "垂直位置",
        ["Sample color"] = "取样颜色",
        ["Sample"] = "取样",
        ["Fuzziness"] = "颜色容差",
        ["Name"] = "名称",
        ["Text"] = "文字",
        ["Content"] = "内容",
        ["Project Name"] = "项目名称",
        ["保存项目"] = "保存项目",
        ["Photoshop Conversion"] = "Photoshop 导入转换",
        ["New Guide"] = "新建参考线",
        ["Position (px)"] = "位置（像素）",
        ["Horizontal"] = "水平",
        ["Vertical"] = "垂直",
        ["Normal"] = "正常",
        ["Subtract"] = "减去",
        ["Untitled"] = "未命名",
        ["Layer"] = "图层",
        ["Group"] = "图层组",
        ["Pixels"] = "像素",
        ["X (px)"] = "水平位置（像素）",
        ["Y (px)"] = "垂直位置（像素）",
        ["Angle (degrees)"] = "角度（度）",
        ["Rotation (degrees)"] = "旋转（度）",
        ["Add Mask"] = "添加蒙版",
        ["Rotation (°)"] = "旋转（度）",
        ["Width (%)"] = "宽度（%）",
        ["Height (%)"] = "高度（%）",
        ["Offset X"] = "水平偏移",
        ["Offset Y"] = "垂直偏移",
        ["Scale (%)"] = "缩放（%）",
        ["New Shape"] = "新建形状",
        ["New Text"] = "新建文字",
        ["Selection"] = "选区",
        ["New Gradient"] = "新建渐变",
        ["Rectangle"] = "矩形",
        ["Ellipse"] = "椭圆",
        ["Line"] = "直线"
        };
}
