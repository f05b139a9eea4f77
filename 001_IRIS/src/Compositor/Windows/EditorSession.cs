/*
 * Keeps the current document together with bounded undo and redo histories of whole-document
 * snapshots. It decides the dirty flag by comparing revision Guids rather than counting edits.
 * Callers must call BeginEdit before changing Document, so the entry it stores holds the pre-edit
 * state. Undo and Redo swap the live state with the top of the opposite stack, and MarkSaved
 * records the current revision as the saved one.
 */
using System.IO;
using System.Windows.Media;

namespace Compositor.Windows;

public sealed class EditorSession
{
    /// <summary>
    /// Each entry stores the selection and mask-target mode with the document, plus that state's
    /// revision and the action label shown to the user.
    /// </summary>
    private readonly List<(ProjectDocument Document, Geometry? Selection, bool MaskTarget, Guid Revision, string Name)>
        _undo = [];

    private readonly List<(ProjectDocument Document, Geometry? Selection, bool MaskTarget, Guid Revision, string Name)>
        _redo = [];

    /// <summary>
    /// Stays Guid.Empty when the session opens on an already dirty document, so no revision matches
    /// it until MarkSaved runs.
    /// </summary>
    private Guid _savedRevision;
    private Guid _revision = Guid.NewGuid();

    public ProjectDocument Document { get; private set; }
    public Geometry? Selection { get; set; }
    public bool MaskTarget { get; set; }
    public double Zoom { get; set; } = 1;
    public bool FitToView { get; set; } = true;
    public HashSet<Guid> CollapsedGroups { get; } = [];
    public bool IsStartupCanvas { get; init; }
    public string? ImportedName { get; set; }
    public string Title => Path.GetFileNameWithoutExtension(Document.FolderPath ?? ImportedName ?? "未命名");
    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;
    public string UndoName => CanUndo ? _undo[^1].Name : "";
    public string RedoName => CanRedo ? _redo[^1].Name : "";

    public EditorSession(ProjectDocument document)
    {
        Document = document;
        if (!document.IsDirty)
            _savedRevision = _revision;
    }

    public void BeginEdit(string name)
    {
        _undo.Add((Document.Snapshot(), Selection?.Clone(), MaskTarget, _revision, name));
        // Only the latest 40 edits are kept; the oldest one is dropped.
        if (_undo.Count > 40)
            _undo.RemoveAt(0);
        // A new edit makes the redo history meaningless, so it is discarded.
        _redo.Clear();
        _revision = Guid.NewGuid();
        Document.IsDirty = true;
        Document.Manifest.Version = Math.Max(24, Document.Manifest.Version);
    }

    public void Undo()
    {
        if (!CanUndo)
            return;
        var state = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        _redo.Add((Document.Snapshot(), Selection?.Clone(), MaskTarget, _revision, state.Name));
        Replace(state.Document, state.Selection, state.MaskTarget, state.Revision);
    }

    public void Redo()
    {
        if (!CanRedo)
            return;
        var state = _redo[^1];
        _redo.RemoveAt(_redo.Count - 1);
        _undo.Add((Document.Snapshot(), Selection?.Clone(), MaskTarget, _revision, state.Name));
        Replace(state.Document, state.Selection, state.MaskTarget, state.Revision);
    }

    private void Replace(ProjectDocument document, Geometry? selection, bool maskTarget, Guid revision)
    {
        // The current folder path is carried over, so restoring an older snapshot does not change
        // where the document is saved.
        var folder = Document.FolderPath;
        Document = document;
        Document.FolderPath = folder;
        _revision = revision;
        // For example, saving at revision A, editing to B and undoing back to A leaves the
        // document clean again.
        Document.IsDirty = _revision != _savedRevision;
        // The selection is cloned, so later changes to the live selection cannot alter the stored
        // entry.
        Selection = selection?.Clone();
        MaskTarget = maskTarget;
    }

    public void MarkSaved()
    {
        _savedRevision = _revision;
        Document.IsDirty = false;
    }
}
