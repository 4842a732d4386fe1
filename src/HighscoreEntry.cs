/*
 * Pairs a player name with a reached level and score.
 */
namespace GemChase
{
    public struct HighscoreEntry
    {
        public int Level;
        public int Score;
        public string Name;
    }
}
