using System;
using System.Windows.Forms;

namespace DungeonMans
{
#if WINDOWS || XBOX
    static class Program
    {
        public static dmSplashScreen splash;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                splash = new dmSplashScreen();
                splash.Show();
                splash.Update();

                using (dmGame game = new dmGame())
                {
                    game.Run();
                }
            }
            catch (Exception e)
            {
                dmErrorForm dialog = new dmErrorForm();
                dialog.thrownException = e;
                dialog.ShowDialog();
            }

            Steamworks.SteamAPI.Shutdown();
        }
    }
#endif
}
