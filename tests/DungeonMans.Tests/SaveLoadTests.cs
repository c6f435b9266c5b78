using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class SaveLoadTests
    {
        const int slot = 8;
        readonly ITestOutputHelper output;
        public SaveLoadTests(ITestOutputHelper o) { output = o; }

        void Dump(TestGame game, string tag)
        {
            output.WriteLine(tag + ": menu " + game.bShowMainMenu + " state " + game.mainMenu.eMainMenuState + " phase " + game.gamePhase
                + " hero " + (game.dungeonMans == null ? "null" : game.dungeonMans.Name + " at " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + " inv " + game.dungeonMans.GetInventoryList().Count)
                + " level " + (game.theCurrentLevel == null ? "null" : game.theCurrentLevel.saveName + " " + game.theCurrentLevel.GetType().Name) + " err " + game.mainMenu.strErrorText);
        }

        void Copy(string tag)
        {
            string src = dmUtilities.GetSaveDirectory(slot);
            string dst = "/tmp/saveload/scratch/" + tag + "/";
            if (Directory.Exists(dst)) Directory.Delete(dst, true);
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string t = dst + f.Substring(src.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
        }

        [Fact]
        public void Explore()
        {
            try
            {
                LocValue where; string level; int inv;
                using (TestGame game = TestGame.Start())
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Savemans");
                    Dump(game, "made");
                    game.SaveAllGameData();
                    Copy("A");
                    where = game.dungeonMans.Location; level = game.theCurrentLevel.saveName; inv = game.dungeonMans.GetInventoryList().Count;
                    foreach (string f in Directory.GetFiles(dmUtilities.GetSaveDirectory(slot), "*", SearchOption.AllDirectories))
                        output.WriteLine(f);
                }
                using (TestGame game = TestGame.Start())
                {
                    game.Frames(2);
                    game.bNeedToShowWizardsHollowNotes = false;
                    game.theRenderer.ui_SelectedStartMenuOption = (int)MainMenuOption.load_game;
                    NewGame.Press(game, ActionButton.Enter);
                    Dump(game, "load menu");
                    game.mainMenu.iMainMenuSelect = slot;
                    NewGame.Press(game, ActionButton.Enter);
                    game.mainMenu.fReadyToGoTimer = 0;
                    NewGame.Press(game, ActionButton.Wait);
                    Dump(game, "loaded");
                    Copy("B");

                    output.WriteLine("expected " + where.X + "," + where.Y + " " + level + " inv " + inv);
                }
            }
            finally
            {
                NewGame.DeleteSlot(slot);
            }
        }
    }
}
