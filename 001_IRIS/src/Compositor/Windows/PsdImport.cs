namespace Compositor.Windows;

/// <summary>A Photoshop file read into a document, with a note for each layer that was converted or simplified.</summary>
public sealed record PsdImport(ProjectDocument Document, List<PsdConversion> Conversions);
public sealed record PsdConversion(string LayerName, string Message);
