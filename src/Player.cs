namespace Spacewar
{
    /// <summary>
    /// What the game keeps of a player between levels.
    /// </summary>
    public class Player
    {
        public int Health;
        public int Cash;
    }
}
