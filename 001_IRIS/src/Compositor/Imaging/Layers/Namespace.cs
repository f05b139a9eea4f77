// Namespace named by the editor's files (using Compositor.Imaging.Layers); its members live in Compositor.Windows.
namespace Compositor.Imaging.Layers { }
