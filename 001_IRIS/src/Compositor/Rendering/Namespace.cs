// Namespace named by the editor's files (using Compositor.Rendering); its members live in Compositor.Windows.
namespace Compositor.Rendering { }
