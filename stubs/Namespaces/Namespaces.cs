// Stands in for namespaces that the code only imports: UnityEngine.Networking, UniRx.Triggers,
// Unity.Jobs and JetBrains.Annotations. Nothing in them is used; a namespace reaches another
// assembly only through a type in it, hence the one empty internal class each.
namespace UnityEngine.Networking
{
    internal static class NamespaceMarker { }
}

namespace UniRx.Triggers
{
    internal static class NamespaceMarker { }
}

namespace Unity.Jobs
{
    internal static class NamespaceMarker { }
}

namespace JetBrains.Annotations
{
    internal static class NamespaceMarker { }
}
