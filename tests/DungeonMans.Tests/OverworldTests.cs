using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class OverworldTests
    {
        const int slot = 4;
        readonly ITestOutputHelper output;
        public OverworldTests(ITestOutputHelper o) { output = o; }

        void Run(TestGame game, Func<bool> until, int max = 600)
        {
            for (int i = 0; i < max && !until(); i++) game.Frames(1);
        }

        void Info(TestGame game)
        {
            output.WriteLine("level " + game.theCurrentLevel.GetType() + " name=" + game.theCurrentLevel.levelName + " save=" + game.theCurrentLevel.saveName + " at " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + " overworld=" + game.dungeonMans.bIsInOverworld);
        }

        void Enter(TestGame game, dmGateway g)
        {
            game.TeleportHeroToLocation(new LocValue(g.Location.X - 1, g.Location.Y));
            game.dungeonMans.UpdatePositionBasedOnPlayerInput(1, 0, game, false);
            output.WriteLine("at " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + " gateway=" + (game.currentActivatedGateway == null ? "null" : game.currentActivatedGateway.levelName));
            Run(game, () => game.dungeonMans.DoneSmoothMoving(), 100);
            game.bFakeUsingEnterAreaNextFrame = true;
            wgWorldData old = game.theCurrentLevel;
            Run(game, () => game.theCurrentLevel != old && !game.theRenderer.bFadeMode);
            Info(game);
        }

        [Fact]
        public void Scratch()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Walkmans");
                    Info(game);
                    game.theCurrentLevel.LeaveArea(game);
                    Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);
                    Info(game);
                    dmGateway dungeon = game.allActors.OfType<dmGateway>().First(g => g.areaGenerationData == "standard_dungeon_a");
                    int id = dungeon.locationDataID;
                    Enter(game, dungeon);
                    var e = dmGazetteer.GetLocationEntry(id);
                    output.WriteLine("entry " + e.strLocationName + " " + e.status + " visited=" + e.bVisitedByHero);
                    foreach (dmGateway g in game.allActors.OfType<dmGateway>())
                        output.WriteLine("gate " + g.GetType().Name + " " + g.ArchetypeName + " " + g.worldArchetypeToLoad + " dir=" + g.direction + " toOW=" + g.bSendToOverworld + " gen=" + g.areaGenerationData + " save=" + g.saveName + " at " + g.Location.X + "," + g.Location.Y);
                    Enter(game, game.allActors.OfType<dmGateway>().First(g => g.bSendToOverworld));
                    Info(game);
                    dmGateway town = game.allActors.OfType<dmGateway>().Where(g => g.worldArchetypeToLoad == "dmTown").OrderBy(g => Math.Abs(g.Location.X - game.dungeonMans.Location.X) + Math.Abs(g.Location.Y - game.dungeonMans.Location.Y)).First();
                    id = town.locationDataID;
                    Enter(game, town);
                    output.WriteLine("town npcs: " + string.Join(", ", game.allActors.OfType<dmTownsmans>().Select(t => t.GetType().Name + ":" + t.Name + "@" + t.Location.X + "," + t.Location.Y)));
                    game.theCurrentLevel.LeaveArea(game);
                    Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);
                    Info(game);
                    game.theOverworldMap.ActivateMap(); game.bAreaMapMode = true; game.bGameMenuIsOpen = true;
                    game.Frames(5);
                    output.WriteLine("map ok");
                    game.TurnOffAllDialogModes();
                    var ow = (dmVoronoiOverworld)game.theWorld;
                    for (int k = 0; k < 40 && !game.bDialogBoxMode; k++) ow.SpawnRandomEncounterAtLocation(ow.GetTile(game.dungeonMans.Location));
                    output.WriteLine("dialog " + game.bDialogBoxMode + " reason " + game.dungeonMans.dialogReason + " arc " + game.dungeonMans.strOverworldEncounterArc);
                    game.currentDialogBox.ProcessDialogResponse(0, game);
                    Run(game, () => game.theCurrentLevel != game.theWorld && !game.theRenderer.bFadeMode);
                    Info(game);
                    game.bAreaMapMode = true; game.Frames(3); game.TurnOffAllDialogModes();
                    output.WriteLine("area map ok");
                    game.theCurrentLevel.LeaveArea(game);
                    Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);
                    Info(game);
                    foreach (string arc in new[] { "outdoor_camp_bandits", "outdoor_roadblock_bandits" })
                    {
                        dmGateway og = game.allActors.OfType<dmGateway>().First(g => g.areaGenerationData == arc);
                        Enter(game, og);
                        output.WriteLine("outdoor npcs: " + game.allActors.OfType<dmCreature>().Count());
                        game.theCurrentLevel.LeaveArea(game);
                        Run(game, () => game.theCurrentLevel == game.theWorld && !game.theRenderer.bFadeMode);
                        Info(game);
                    }
                    foreach (var g in dmGazetteer.locationDictionary.Values.Where(v => v.bVisitedByHero || v.status != LocationStatus.unvisited))
                        output.WriteLine("gaz " + g.GetType().Name + " " + g.strLocationName + " " + g.status + " " + g.bVisitedByHero);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
