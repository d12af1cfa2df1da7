// The game's scene, built as Unity would load it (filled in with the start).
namespace Host
{
    public static class GameScene
    {
        public static void Build(string webAddress, string username, string requestedGameModeId)
        {
        }
    }
}
