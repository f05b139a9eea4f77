// Namespace named by the editor's files (using Compositor.Controls); its members live in Compositor.Windows.
namespace Compositor.Controls { }
