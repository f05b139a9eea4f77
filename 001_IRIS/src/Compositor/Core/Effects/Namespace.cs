// Namespace named by the editor's files (using Compositor.Core.Effects); its members live in Compositor.Windows.
namespace Compositor.Core.Effects { }
