// The start of the game: does the engine's part (filled in with the start).
namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
