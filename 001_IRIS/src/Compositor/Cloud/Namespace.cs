// Namespace named by the editor's files (using Compositor.Cloud); its members live in Compositor.Windows.
namespace Compositor.Cloud { }
