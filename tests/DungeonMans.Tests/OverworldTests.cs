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

        [Fact]
        public void Scratch()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Walkmans");
                    output.WriteLine("level " + game.theCurrentLevel.GetType() + " " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y);
                    game.theCurrentLevel.LeaveArea(game);
                    for (int i = 0; i < 400 && game.theCurrentLevel != game.theWorld; i++) {
                        try { game.Frames(1); } catch (Exception e) {
                            var lv = game.theCurrentLevel; output.WriteLine("crash in " + lv.GetType() + " gen=" + lv.genData.ArchetypeName);
                            for (int t = 0; t < lv.genData.terrainTextureIDs.Length; t++) output.WriteLine(" terrain " + (TerrainType)t + " tex " + lv.genData.terrainTextureIDs[t] + " " + lv.genData.terrainTileTypes[t]);
                            throw; } }
                    output.WriteLine("level " + game.theCurrentLevel.GetType() + " " + game.dungeonMans.Location.X + "," + game.dungeonMans.Location.Y + " overworld=" + game.dungeonMans.bIsInOverworld);
                    foreach (dmGateway g in game.allActors.OfType<dmGateway>())
                        output.WriteLine("gate " + g.GetType().Name + " " + g.ArchetypeName + " " + g.worldArchetypeToLoad + " gen=" + g.areaGenerationData + " save=" + g.saveName + " name=" + g.levelName + " id=" + g.locationDataID + " at " + g.Location.X + "," + g.Location.Y);
                    foreach (var e in dmGazetteer.locationDictionary.Values)
                        output.WriteLine("gaz " + e.GetType().Name + " " + e.strLocationName + " " + e.status + " at " + e.location.X + "," + e.location.Y);
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
