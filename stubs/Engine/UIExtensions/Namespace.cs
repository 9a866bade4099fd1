// Stand-in for the Unity UI Extensions package: src only imports its namespace.
namespace UnityEngine.UI.Extensions
{
    internal static class NamespaceAnchor { }
}
