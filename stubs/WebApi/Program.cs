// Stand-in for the game's web service (being written).
namespace WebApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
        }
    }
}
