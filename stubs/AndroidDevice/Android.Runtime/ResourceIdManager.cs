// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager, the one member of it that the
// head's generated Resource designer calls. There is no Android workload here and no resource
// ids to update, so it does nothing.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
