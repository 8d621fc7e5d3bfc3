namespace Spacewar
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the game.
        /// </summary>
        static void Main(string[] args)
        {
            using (SpacewarGame game = new SpacewarGame())
            {
                game.Run();
            }
        }
    }
}
