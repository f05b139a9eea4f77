// Namespace named by the editor's files (using Compositor.Native); its members live in Compositor.Windows.
namespace Compositor.Native { }
