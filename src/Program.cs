/*
 * Sets up input access, Steam, online access and networking, runs MapGame until it exits, then
 * shuts networking and Steam down in reverse order.
 */
using System;

namespace PlainSight
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            InputAccess.Evaluate(args);
            SteamManager.Init();
            OnlineAccess.Evaluate();
            NetworkManager.Init(args);

            using (MapGame game = new MapGame())
                game.Run();

            NetworkManager.Shutdown();
            SteamManager.Shutdown();
        }
    }
}
