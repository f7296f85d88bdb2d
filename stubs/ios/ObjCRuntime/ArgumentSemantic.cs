// Stand-in for Xamarin.iOS's ObjCRuntime.ArgumentSemantic: how a property setter keeps its value (here only the
// assign semantic that the ApiDefinition declarations name).
namespace ObjCRuntime
{
    public enum ArgumentSemantic
    {
        Assign = 0,
    }
}
