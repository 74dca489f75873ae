// Stand-in for DryIoc, which is not served here. The callers only import the namespace: their
// `Type.IsAssignableTo(Type)` binds to System.Type's own method, so no member is needed.
namespace DryIoc
{
    /// <summary>
    /// DryIoc's ReflectionTools holds many Type helpers, and this one holds none.
    /// </summary>
    public static class ReflectionTools
    {
    }
}
