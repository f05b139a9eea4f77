// Namespace named by the editor's files (using Compositor.Editor); its members live in Compositor.Windows.
namespace Compositor.Editor { }
