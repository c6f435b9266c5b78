/*
 * A dying bandit townsperson carrying two items that are forced to drop on its death: an adventure
 * map locked to a specific tower dungeon, and a mountain_destroy_item. Each Update keeps blood
 * drip emitters on it. The bandit begs once when the hero first comes within 7 tiles, and on a
 * later update it takes lethal damage from itself if the hero is within 4 tiles. Every end-of-turn
 * recovery logs a random gurgle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class NPCDyingMapBandit : dmTownsmans
    {
        /// <summary>
        /// Set after the begging dialog so it shows only once. The 4-tile death check can only run
        /// after this is true, because before that any hero within 4 tiles is also within 7 and
        /// gets the dialog instead.
        /// </summary>
        private bool bHasBegged = false;

        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            // Both items are created after the base cleanup and registered as forced drops for
            // when the bandit dies.
            dmAdventureMap adventureMap = dmUtilities.theGame.SpawnItemFromArchetype("adventure_map") as dmAdventureMap;
            adventureMap.ForceSpecificDungeon("purple_plot_tower_dungeon_data", "Anarosh-Cai, The Tower Imperiled", 8);
            AddItemToForceDropOnDeath(adventureMap);

            dmItem mountainDestroy = dmUtilities.theGame.SpawnItemFromArchetype("mountain_destroy_item");
            AddItemToForceDropOnDeath(mountainDestroy);
        }

        public override void Update(dmGame theGame)
        {
            // When there is no anchored emitter list, or it is empty, a new list is made and three
            // blood drips are placed at small negative X and Y offsets from the bandit, each
            // anchored to it.
            if ((anchoredEmitter == null) || (anchoredEmitter.Count == 0))
            {
                anchoredEmitter = new List<dmEmitter>();
                dmEmitter drip = theGame.SpawnEmitterFromArchetype("blood_drip_emitter");
                drip.SetExactLocation(new Vector2(Location.X - 0.5f, Location.Y - 0.5f));
                drip.SetAnchorActor(this);
                dmEmitter drip2 = theGame.SpawnEmitterFromArchetype("blood_drip_emitter");
                drip2.SetExactLocation(new Vector2(Location.X - 0.7f, Location.Y - 0.4f));
                drip2.SetAnchorActor(this);
                dmEmitter drip3 = theGame.SpawnEmitterFromArchetype("blood_drip_emitter");
                drip3.SetExactLocation(new Vector2(Location.X - 0.3f, Location.Y - 0.4f));
                drip3.SetAnchorActor(this);
            }

            LocValue heroLoc = theGame.dungeonMans.Location;
            // Example: with the hero at 6 tiles, the first update shows the plea. If the hero then
            // steps to 3 tiles, the next update deals 10000 damage with the bandit as its own
            // source.
            if (!bHasBegged && heroLoc.FlatTileDistanceFrom(Location) < 7)
            {
                dmDialogBox dialog = new dmDialogBox();
                dialog.dialogInstigator = this;
                dialog.strDialogText = "^1*gurgle*^7 gu... ya... please... p... ^1*cough*^7 Sa... save them!  ";
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;

                dialog.iNumResponses = 3;
                dialog.dialogResponses[0] = "I will save anyone that needs saving! Including you. I think I've got an expired healing potion in here I can spare...";
                dialog.dialogResponses[1] = "The monsters are showing up pre-crushed now? Booooorinnnnggg.";
                dialog.dialogResponses[2] = "You may die in a heap of leaking indignity, but leak easy knowing that I will likely kill whatever tore you up so bad.";
                theGame.dungeonMans.overworldEncounterStartCondition = OverworldEncounterStartCondition.normal;

                theGame.SpawnDialog(dialog);
                bHasBegged = true;
            }
            else if (heroLoc.FlatTileDistanceFrom(Location) < 4f)
            {
                TakeDamage(10000, this);
            }

            base.Update(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            base.EndOfTurnRecovery();

            String sWord = "";
            // 1d6 picks one of six lines. The empty default shows only if the roll falls outside 1
            // to 6.
            switch (dmUtilities.RollDice("1d6"))
            {
                case 1:
                    sWord = "urrglgl";
                    break;
                case 2:
                    sWord = "h...hal...halp";
                    break;
                case 3:
                    sWord = "...p..p...";
                    break;
                case 4:
                    sWord = "..the...so strong...";
                    break;
                case 5:
                    sWord = "...mmmfff...";
                    break;
                case 6:
                    sWord = "...arrrghh";
                    break;
            }
            dmUtilities.AddStringToLog("^3Dying Bandit gurgles:^7 " + sWord);
        }
    }
}
