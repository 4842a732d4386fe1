namespace GemChase
{
#if WINDOWS || XBOX
    static class Program
    {

        static void Main(string[] args)
        {
            using (GemChaseGame game = new GemChaseGame())
            {
                game.Run();
            }
        }
    }
#endif
}
