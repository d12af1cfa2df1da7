// The player asset's demo scene, built as Unity would load it (filled in with the demo).
namespace Host
{
    public static class DemoScene
    {
        public static void Build()
        {
        }
    }
}
