// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager, which the head's generated Resource
// pieces call from their static constructors. On Android it updates the resource ids of referenced
// libraries; here there are no Android resources and so no ids to update: it does nothing.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
