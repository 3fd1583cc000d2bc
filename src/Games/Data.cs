/*
 * Holds the GamesList result for the games list.
 */
namespace Games
{
    public class Data
    {
        public GamesList result;
    }
}
