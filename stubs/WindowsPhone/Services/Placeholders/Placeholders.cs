// Stand-ins for Silverlight namespaces that src only names in `using` (System.Windows.Ink, System.Windows.Documents, System.Windows.Media.Animation): one small type each so the namespaces exist.
namespace System.Windows.Ink
{
    public sealed class Stroke { }
}

namespace System.Windows.Documents
{
    public sealed class TextPointer { }
}

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd, Stop }
}
