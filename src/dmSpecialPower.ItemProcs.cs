/*
 * Weapon procs and monster scripts built on dmSpecialPower: on-hit, on-miss and take-hit handlers
 * that add damage, status effects, summons, movement and log text, plus a chain of scripts for a
 * boss that dives into swamp terrain and later returns. The dmproc_ handlers take the attacker,
 * defender, item and usually the attack record, and most report through their bool return and the
 * shared bScriptSucceeded field. The swamp boss keeps its state in its own script variables
 * ("submerged", "rounds_to_return", "times_jumped"): the start script jumps it, the jump effect's
 * end script hides it at tile (1,1), and a later start call returns it next to a
 * "swamp_boss_bubble" actor. The ghost horse proc relies on the storedTileIDs and iStoredValues
 * fields being filled by helpers before it reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        // DARKNESS LAND - Begin special power scripts
        public object dmscript_smokestalker_4p_evaluate_take_hit(dmCreature attacker, dmCreature defender, List<DamageData> AllDamages)
        {
            // Take-hit handler: returning true lets the normal hit go on, and returning false
            // after a dodge stops the main evaluation. The flag below starts true and is cleared
            // as soon as any damage entry carries a melee or ranged bit, so the early return skips
            // only hits with no such entry at all.
            dmGame theGame = dmUtilities.theGame;

            // Only attacks from melee or ranged weapons activate this script
            bool bOnlyMeleeOrRanged = true;
            foreach (DamageData dd in AllDamages)
            {
                if ((dd.typeOfDamage & DamageTypes.DMG_MELEE) != 0 || (dd.typeOfDamage & DamageTypes.DMG_RANGED) != 0)
                {
                    bOnlyMeleeOrRanged = false;
                }
            }
            if (bOnlyMeleeOrRanged) return true;

            // Does the artifact activate? 10% chance to dodge
            int iPlusHitToActivate = 10;
            // The dodge fires only on rolls of 1 through 10; any roll from 11 to 100 returns true
            // and the hit lands normally.
            int iRoll = dmUtilities.RollDice("1d100");
            if (iRoll > iPlusHitToActivate) return true;

            // Indentify a nearby empty spot for the user to jump to if they were hit
            wgWorldData theLevel = theGame.theCurrentLevel;
            WorldTile TileToDodgeFrom = theLevel.GetTile(defender.Location);
            bool bFoundClearNeighbor = false;
            LocValue FinalLocation = TileToDodgeFrom.Location;
            // A random starting direction from 0 to 7 means the dodge does not always favour the
            // same side when several neighbours are free.
            CompassDirection StarterCompass = (CompassDirection)dmUtilities.RollDice("1d8-1");
            for (int i = 0; i < 8 && !bFoundClearNeighbor; i++)
            {
                // The neighbour is fetched before the direction is advanced, so the first tile
                // checked is the randomly rolled one; at most eight neighbours are tried.
                WorldTile NeighborWay = theLevel.GetTileNeighbor(TileToDodgeFrom, StarterCompass);

                StarterCompass++;
                // Wraps the direction back to CD_N so a start near the end of the enum still
                // visits all eight directions.
                if (StarterCompass == CompassDirection.CD_MAX) StarterCompass = CompassDirection.CD_N;

                // A tile qualifies only if it exists, is not clipped, is not a wall and is empty;
                // the first one found ends the loop.
                if (NeighborWay != null && !NeighborWay.bClipped)
                {
                    if (!NeighborWay.IsWall())
                    {
                        if (NeighborWay.IsEmpty())
                        {
                            // Great!  Success!  This is our destination
                            bFoundClearNeighbor = true;
                            FinalLocation = NeighborWay.Location;
                        }
                    }
                }
            }
            // With no clear neighbour the dodge is abandoned and the hit proceeds, even though the
            // roll succeeded.
            if (!bFoundClearNeighbor) return true;

            // Ok, make the dodge happen.
            theGame.SpawnEmitterFromArchetype("emitter_dark_smoke_impact").Location = defender.Location;
            // Dashes the defender to the chosen tile at speed 8 after placing the smoke emitter on
            // the tile it leaves.
            dmUtilities.CreatureSpecialMovement(defender, theLevel.GetTile(FinalLocation), 8.0f, theGame, SpecialMovementType.Dash, true, defender, false);

            // Cancel main script evaluations
            return false;
        }

        /// <summary>
        /// Start script for the swamp boss, run once per use of the power; it returns true after a
        /// return to battle, false to cancel the rest of the power, and null once the jump is set
        /// up. While submerged it either brings the boss back or may call in reinforcements;
        /// otherwise it checks the health thresholds and jumps to a nearby swamp tile.
        /// </summary>
        public object dmscript_start_jump_into_swamp(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            dmMonster Me = (dmMonster)invoker;
            // "submerged" is set to 1 by dmscript_end_jump_into_swamp and reset to 0 in
            // ReturnLizardPopeToBattle.
            if (Me.GetScriptVar_Int("submerged") != 0)
            {
                // "rounds_to_return" is rolled with the action_decrement flag at submersion and
                // only read here, so how soon this check passes depends on that flag counting it
                // down.
                if (Me.GetScriptVar_Int("rounds_to_return") <= 0)
                {
                    ReturnLizardPopeToBattle(Me);
                    bScriptSucceeded = true;
                    return true;
                }
                else
                {
                    // chance of escort lizardmens to spawn
                    if (dmUtilities.RandomInt() % 10 < 6)
                    {
                        // Fires when the remainder is 0 through 5, six of the ten possible values.
                        SpawnLizardmensWhileBossIsHidden();
                    }
                }

                // Cancel downstream calls in the power
                bScriptSucceeded = false;
                return false;
            }

            // Is it time to jump for safety?  We'll do it at 66% and 33%
            float fHealthRatio = Me.GetHealthRatio();
            bool bJumpNow = false;
            // "times_jumped" is raised only in ReturnLizardPopeToBattle, so the second threshold
            // can apply only after the boss has come back once. From a count of 2 upward neither
            // check matches and the boss never dives again.
            int iTimesJumped = Me.GetScriptVar_Int("times_jumped");

            // Example: at 60% health with no jumps so far the first check holds; after one return,
            // a jump needs health under 33%.
            if (iTimesJumped == 0 && fHealthRatio < 0.66f) bJumpNow = true;
            else if (iTimesJumped == 1 && fHealthRatio < 0.33f) bJumpNow = true;            
            if (!bJumpNow)
            {
                // Cancel downstream calls in the power, not time to jump yet
                bScriptSucceeded = false;
                return false;
            }

            // Find a nearby tile that is part of the swamp.
            // 500 tries or failsafe to cancel
            int TryCount = 0;
            WorldTile DestinationTile = null;
            while (TryCount < 500 && DestinationTile == null)
            {
                TryCount++;
                // Each offset is 1 to 11 minus 6, giving -5 to +5, so the search covers an 11 by
                // 11 square centred on the boss.
                int iRandX = dmUtilities.RollDice("1d11-6");
                int iRandY = dmUtilities.RollDice("1d11-6");

                DestinationTile = theLevel.GetTile(Me.Location.X + iRandX, Me.Location.Y + iRandY);
                if (DestinationTile != null)
                {
                    // The boss's own tile and any non-swamp tile are rejected; off-map positions
                    // come back null and simply use up a try.
                    if (DestinationTile.Location == Me.Location) DestinationTile = null;
                    else if (DestinationTile.iTerrain != TerrainType.TT_SWAMP) DestinationTile = null;
                }
            }
            // After 500 failed tries the dive is cancelled for this call; the health check will
            // pass again on the next call because "times_jumped" has not changed.
            if (DestinationTile == null)
            {
                // Cancel downstream calls in the power, no nearby swamp tile found
                bScriptSucceeded = false;
                return false;
            }
            
            // Do the jump
            Me.ForceRemoveAllStatusEffects();
            // This call also passes an extra false flag compared with the smokestalker dash call.
            dmParticleEffect jumpEffect = dmUtilities.CreatureSpecialMovement(Me, DestinationTile, 4.0f, theGame, SpecialMovementType.Jump, true, false, (dmActor)Me, false);

            // We need to handle this jump differently than usual.  Store the death script here.
            jumpEffect.script_actorInvoker = Me;
            // This is the script that runs when the jump effect ends; its name matches
            // dmscript_end_jump_into_swamp below, which does the actual hiding.
            jumpEffect.script_runOnEnd = "end_jump_into_swamp";

            theGame.AddStringToLog("^3" + Me.Name + "^7 dives into the murky swamp!");
            bScriptSucceeded = true;

            // We've handled everything this script needs to do.  Do not allow downstream execution
            return null;
        }
        /// <summary>
        /// Spawns one reinforcement at a swamp bubble and has it jump to a nearby non-wall tile.
        /// The monster comes from "table_lizardmens_reinforcements" unless the dungeon has been
        /// modified by the adventure map, in which case the replacement encounter table decides.
        /// </summary>
        private void SpawnLizardmensWhileBossIsHidden()
        {
            dmGame calGames = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)calGames.theCurrentLevel;

            // Identify Lizardmens Destination
            dmActor StartingBubble = FindSwampBubble();

            // We need to spawn a random Lizardmen
            string strMonsterName = dmUtilities.RollOnTable("table_lizardmens_reinforcements", 0);

            // check for dungeon modifier to replace encounters
            bool biDungeonHasBeenModdedByAdventureMap = theLevel.myGDE != null && theLevel.myGDE.bDungeonHasBeenModdedByAdventureMap == true;
            // In a modified dungeon the first roll is discarded and the monster becomes the first
            // element of an encounter rolled on the modifier's replacement table.
            if (biDungeonHasBeenModdedByAdventureMap)
            {
                string strTableToUseInstead = theLevel.myGDE.GetDungeonModifier().strTableToReplaceEncountersWith;
                string strEncounterRolled = dmUtilities.RollOnTable(strTableToUseInstead, 0);
                dmEncounterData encounterAlternate = calGames.ReadGenerationDataArchetype_DontChangeTheseReturnValuesAlviria(strEncounterRolled) as dmEncounterData;
                strMonsterName = encounterAlternate.encounterElements[0].monster;
            }

            // Spawn the lizardmen and do dungeon mods to it
            dmMonster Lizardmen = theLevel.SpawnCreature(StartingBubble.Location, strMonsterName) as dmMonster;

            // Perks and threat scaling apply only to monsters chosen through the modifier path,
            // using the threat at the bubble's location.
            if (biDungeonHasBeenModdedByAdventureMap)
            {
                theLevel.myGDE.AddPerksToSpawnedCreature(Lizardmen);
                Lizardmen.ScaleMonsterToThreatLevel(theLevel.DetermineThreatFromLocation(StartingBubble.Location), true);
            }


            // Find a nearby tile to teleport it to
            // 500 tries or failsafe to just pop it on top of the starting bubble
            int TryCount = 0;
            WorldTile DestinationTile = null;
            while (TryCount < 500 && DestinationTile == null)
            {
                TryCount++;
                // Offsets are 1 to 3 minus 1, giving 0 to 2 on each axis, so the target is the
                // spawn tile itself or a tile with equal or larger X and Y; the spawn tile is
                // accepted unless it is a wall.
                int iRandX = dmUtilities.RollDice("1d3-1");
                int iRandY = dmUtilities.RollDice("1d3-1");

                // Offsets are added to Lizardmen.Location, which at this point is the bubble's
                // location from SpawnCreature.
                DestinationTile = theLevel.GetTile(Lizardmen.Location.X + iRandX, Lizardmen.Location.Y + iRandY);
                if (DestinationTile != null)
                {
                    // Make sure it's not a wall
                    if (DestinationTile.IsWall()) DestinationTile = null;
                }
            }
            // After 500 rejected tries the monster stays on the bubble's tile.
            if (DestinationTile == null)
            {
                // No good destination found, so just put 'em on top of the starting bubble
                DestinationTile = theLevel.GetTile(StartingBubble.Location);
            }
            // Now jump the lizardmen out of the gates to battle
            dmUtilities.CreatureSpecialMovement(Lizardmen, DestinationTile, 4.0f, calGames, SpecialMovementType.Jump, true, false, (dmActor)Lizardmen, false);
            calGames.AddStringToLog("^3Lizardmens reinforcements leap from the bubbling swamp!^7");
        }

        /// <summary>
        /// Brings the hidden boss back: it is moved in code from its hiding tile to a swamp bubble,
        /// then jumps from there to a nearby non-wall tile, and its script variables are updated so
        /// the next dive uses the lower health threshold.
        /// </summary>
        private void ReturnLizardPopeToBattle(dmMonster lizardPope)
        {
            dmGame calGames = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)calGames.theCurrentLevel;

            // Identify Arena to jump to
            dmActor StartingBubble = FindSwampBubble();

            // Move the monster to that spot in code.
            WorldTile TrueTile = theLevel.GetTile(lizardPope.Location);
            // Removing the boss from the old tile's contents, adding it to the new one and
            // updating Location keep tile contents and actor position in step; leaving any of the
            // three out would split them.
            TrueTile.RemoveObjectFromContainedList(lizardPope);
            TrueTile = theLevel.GetTile(StartingBubble.Location);
            TrueTile.AddObjectToContainedList(lizardPope);
            lizardPope.Location = TrueTile.Location;

            // Find a nearby tile to teleport it to
            // 500 tries or failsafe to just pop it on top of the starting bubble
            int TryCount = 0;
            WorldTile DestinationTile = null;
            while (TryCount < 500 && DestinationTile == null)
            {
                TryCount++;
                // Offsets are 1 to 6 minus 3, giving -2 to +3 on each axis around the bubble.
                int iRandX = dmUtilities.RollDice("1d6-3");
                int iRandY = dmUtilities.RollDice("1d6-3");

                DestinationTile = theLevel.GetTile(lizardPope.Location.X + iRandX, lizardPope.Location.Y + iRandY);
                if (DestinationTile != null)
                {
                    // Make sure it's not a wall
                    if (DestinationTile.IsWall()) DestinationTile = null;
                }
            }
            if (DestinationTile == null)
            {
                // No good destination found, so just put 'em on top of the starting bubble
                DestinationTile = theLevel.GetTile(StartingBubble.Location);
            }
            // Now jump the boss out of the gates to battle
            dmUtilities.CreatureSpecialMovement(lizardPope, DestinationTile, 4.0f, calGames, SpecialMovementType.Jump, true, false, (dmActor)lizardPope, false);

            calGames.AddStringToLog("^o" + lizardPope.Name + " returns to the fight!^7");
            // "submerged" returns to 0 so the next start call runs the health checks, and
            // "times_jumped" goes up by one: after the first return it is 1, so the next dive
            // waits for health under 33%.
            lizardPope.SetScriptVar_Int("submerged", 0);
            lizardPope.SetScriptVar_Int("rounds_to_return", 0);
            lizardPope.ModifyScriptVar_Int("times_jumped", 1);
        }

        /// <summary>
        /// Picks the bubble actor for spawns and returns. Bubbles fewer than 9 tiles, by flat tile
        /// distance, from dungeonMans are candidates, and one is chosen at random. With none in
        /// range it falls back to the last bubble met while iterating allActors, and with no
        /// bubbles at all it returns null.
        /// </summary>
        private dmActor FindSwampBubble()
        {
            dmGame calGames = dmUtilities.theGame;
            dmDungeonLevel Level = (dmDungeonLevel)calGames.theCurrentLevel;

            List<dmActor> ValidSpawns = new List<dmActor>();
            dmActor Backup = null;
            foreach (dmActor Dude in calGames.allActors)
            {
                if (Dude.ArchetypeName == "swamp_boss_bubble")
                {
                    // Every bubble updates Backup, whatever its distance, so the fallback is
                    // whichever bubble comes last in the actor list.
                    if (Dude.Location.FlatTileDistanceFrom(calGames.dungeonMans.Location) < 9)
                    {
                        ValidSpawns.Add(Dude);
                    }
                    Backup = Dude;
                }
            }

            dmActor Arena = null;
            if (ValidSpawns.Count == 0) Arena = Backup;
            else Arena = ValidSpawns[dmUtilities.RandomInt() % ValidSpawns.Count];

            return Arena;
        }

        /// <summary>
        /// Runs when the dive jump's effect ends. It marks the boss submerged, rolls 2d6+13 (15 to
        /// 25) for "rounds_to_return", and moves it to tile (1,1) so it is off the fight.
        /// </summary>
        public object dmscript_end_jump_into_swamp(dmActor invoker, dmActor target, dmParticleEffect p)
        {
            wgWorldData theLevel = dmUtilities.theGame.theCurrentLevel;

            dmMonster Me = (dmMonster)invoker;
            Me.SetScriptVar_Int("submerged", 1);
            // The action_decrement flag is set on this variable; the start script returns the boss
            // once the value is zero or below.
            Me.SetScriptVar_Int("rounds_to_return", dmUtilities.RollDice("2d6+13"),dmScriptVar.EVarFlags_Action.action_decrement);

            // Burrow him out of sight
            theLevel.GetTile(Me.Location).RemoveObjectFromContainedList(Me);
            // The same three steps as in ReturnLizardPopeToBattle (remove from old tile, add to
            // new tile, set Location) keep tile and actor in step at the hiding spot.
            theLevel.GetTile(1,1).AddObjectToContainedList(Me);
            Me.Location = new LocValue(1,1);

            return null;
        }

        /// <summary>
        /// On-hit proc that creates a fresh "sp_bolt_of_cyriro" power and fires it from the
        /// attacker's location at the defender's location. It returns true whatever the power does.
        /// </summary>
        public bool dmproc_bolt_of_cyriro(dmCreature attacker, dmCreature defender, dmItem item)
        {
            dmGame Game = dmUtilities.theGame;

            dmSpecialPower sp = (dmSpecialPower)Game.GetNewGenerationDataArchetype("sp_bolt_of_cyriro");

            Game.AddStringToLog("^3" + attacker.Name + "'s  " + item.GetName() + "^7 launches a ^3Bolt of Cyriro!^7");
            sp.ExecuteSpecialPower(attacker, attacker.Location, defender.Location, Game);

            return true;
        }

        /// <summary>
        /// On-hit proc that gives one extra attack per turn, using the ranged version for a
        /// dmRangedWeapon and the melee version for anything else.
        /// </summary>
        public bool dmproc_double_slash(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null) return true;
            if (item == null) return true;

            //Have we already gone?
            if (attacker.GetScriptVar_String("already_eagered") == "true") return true;
            // The flag clears at end of turn, so each attacker gets at most one extra attack per
            // turn; even if the extra attack triggers this proc again, the check above stops it.
            attacker.SetScriptVar_String("already_eagered", "true", dmScriptVar.EVarFlags_Action.action_clearatendofturn);

            dmGame Game = dmUtilities.theGame;

            // Conjure a fake special power
            dmSpecialPower sp = null;

            if (item is dmRangedWeapon)
            {
                sp = (dmSpecialPower)Game.GetNewGenerationDataArchetype("sp_one_extra_ranged_attack");
            }
            else
            {
                sp = (dmSpecialPower)Game.GetNewGenerationDataArchetype("sp_one_extra_attack");
            }

            Game.AddStringToLog("^3" + attacker.Name + "'s  " + item.GetName() + "^7 lashes out in fury!^7");
            sp.ExecuteSpecialPower(attacker, attacker.Location, defender.Location, Game);

            return true;
        }

        /// <summary>
        /// On-hit proc for a trample: it collects the charge tiles, tramples with melee damage of
        /// 200 plus the glory bonus (for example "melee,200+15,0"), spawns ghost horses, then
        /// clears the shared tile list.
        /// </summary>
        public bool dmproc_ghost_horse_proc(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            dmGame calGames = dmUtilities.theGame;
            dmDungeonLevel theLevel = calGames.theCurrentLevel as dmDungeonLevel;
            // Anything other than a dmDungeonLevel makes the proc return false before any effect.
            if (theLevel == null)  return false;

            // Cunning Tactics is used to gather some stuff
            CollectChargeTilesInStoredTileIDs(attacker, defender, theLevel, false, false);

            // NOW LET'S TRAMPLE
            dmDamageModifier TrampleDM = new dmDamageModifier("melee,200+" + attacker.GetGloryDamageBonus().ToString() + ",0");
            HorseTrampleFunction(attacker, theLevel, true, TrampleDM, null, 0.1f);

            // iStoredValues[0] and [1] are read as X and Y after the collect and trample calls, so
            // those calls must run first to fill them.
            LocValue CachedLenny = new LocValue(iStoredValues[0], iStoredValues[1]);
            SpawnTramplingGhostHorses(CachedLenny, calGames, attacker, calGames.theRenderer.GetSpriteByName("gatekeeper_gurlak_sprite"));

            // storedTileIDs is a field on this power, so clearing it here keeps tiles from this
            // trample out of the next use.
            storedTileIDs.Clear();
            calGames.camShakeTime += 500;
            return true;
        }

        /// <summary>
        /// On-hit proc that fires a beam from the attacker toward the defender and makes a ranged
        /// attack, with the attacker's right-hand weapon, on every creature on the beam's tiles.
        /// </summary>
        public bool dmproc_sola_flare_rail_gun(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            dmGame calGames = dmUtilities.theGame;
            wgWorldData theLevel = calGames.theCurrentLevel;
            
            dmRay SolaFlareRay = calGames.GetRay("sola_flare_rail_gun");
            // The tile list returned here drives the hit loop below; the quads drawn next follow
            // the same ray object.
            List<int> LineToFirstEnemy = SolaFlareRay.CalculateTilesInRay(attacker.Location, defender.Location, 20, 2, true, false,null);

            SolaFlareRay.CreateQuadsAlongRay(2, 24 ,4.0f,1.0f, QuadBeamUpdateType.shrink_during_fade, 0.0f, EvlatroColor.Cyan, new Vector2(0, -0.5f));


            // Find all the dudes worth hitting
            List<dmCreature> PriorityToCreatures = new List<dmCreature>();
            List<dmActor> AlsoInterestingtoHit = new List<dmActor>();

            // This counter lets the first dmHero met along the ray be skipped instead of attacked;
            // any later dmHero goes on to the dmCreature check.
            int iMaxHitsOnCreatures = 1;
            foreach (int LIDs in LineToFirstEnemy)
            {
                WorldTile WT = theLevel.GetTile(LIDs);
                if (WT == null) continue;

                foreach (dmActor Actor in WT.ContainedObjects())
                {
                    // Creatures are gathered in ray order and attacked in that same order below.
                    if (Actor is dmHero && iMaxHitsOnCreatures > 0)
                    {
                        iMaxHitsOnCreatures--;
                    }
                    else if (Actor is dmCreature)
                    {
                        dmCreature creature = (dmCreature)Actor;
                        PriorityToCreatures.Add(creature);   
                    }
                    else if (Actor.CanBeTargetedAndDamagedByHero())
                    {
                        if (!AlsoInterestingtoHit.Contains(Actor)) AlsoInterestingtoHit.Add(Actor);
                    }
                }
            }

            // Do the attack on each creature in the ray
            foreach (dmCreature dude in PriorityToCreatures)
            {
                dmAttackRecord faldoRecord = new dmAttackRecord();
                faldoRecord.attackerActor = attacker;
                faldoRecord.defenderActor = dude;

                // The right-hand slot is cast to dmWeapon directly; this power is passed as the
                // source and the damage type is ranged.
                dmUtilities.CreatureVsCreatureAttack(attacker, dude, faldoRecord, false, (dmWeapon)attacker.equippedItems[(int)ESlot.ES_RightHand], this, DamageTypes.DMG_RANGED,null);
            }

            return true;
        }

        /// <summary>
        /// On-hit proc that makes one more attack with the attacker's right-hand weapon, then
        /// summons a single companion next to the attacker if one is not already present.
        /// </summary>
        public bool dmproc_hate_of_oceans(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            // WeaponTrigger is "on_hit" from attacker to defender.
     
            //Figure out all the stuff
            dmGame calGames = dmUtilities.theGame;
            dmDungeonLevel theLevel = calGames.theCurrentLevel as dmDungeonLevel;

            if (theLevel == null) return false;

            // Attack!
            dmAttackRecord realHateOfOceansRecord = new dmAttackRecord();
            realHateOfOceansRecord.attackerActor = attacker;
            realHateOfOceansRecord.defenderActor = defender;
            dmWeapon MeleeWeapon = attacker.equippedItems[(int)ESlot.ES_RightHand] as dmWeapon;

            // Without a right-hand weapon the proc returns false and neither the attack nor the
            // summon happens.
            if (MeleeWeapon == null) return false;

            dmUtilities.AttackFunction(1, attacker, defender, calGames, this, MeleeWeapon, Vector2.Zero);

            // Summon Effect already exists?
            foreach (dmUpdateActor Actor in calGames.allUpdateActors)
            {
                // An existing summon is found by archetype name among update actors; finding one
                // ends the proc, so at most one exists at a time.
                if (Actor.ArchetypeName == "summoned_mansatee") return true;
            }

            // Find a suitable location to spawn
            LocValue FriendLoc = theLevel.FindClearSpaceAdjacentTo(attacker.Location, false, true);

            // Spawn Effect
            dmAudio.PlayFX("necro_bell", 0);

            dmMonster Friendly = theLevel.SpawnCreature(FriendLoc, "summoned_mansatee") as dmMonster;
            // Anchors the summon to the attacker with a value of 4.
            Friendly.SetAnchorActor(attacker, 4);

            dmEmitter Poof = calGames.SpawnEmitterFromArchetype("necro_poof_emitter");
            Poof.Location = Friendly.Location;

            return true;
        }

        /// <summary>
        /// Miss proc that applies only to items whose archetype name contains "anavrin"; the
        /// defender jukes, a floating text appears over it, and one of six messages is logged. It
        /// returns false after the effect and true when it does not apply.
        /// </summary>
        public bool dmproc_anavrin_miss_proc(dmCreature attacker, dmCreature defender, dmItem item)
        {       
            if (item == null || !item.ArchetypeName.Contains("anavrin")) return true;

            dmAudio.PlayUIFX("weapon_miss");

            defender.Juke(16.0f, CompassDirection.CD_MAX);
            dmFloatingText blockText = dmUtilities.theGame.CreateFloatingText("^A1", false, Color.White,defender.Location, 1.2, 64);
            if (blockText != null)
            {
                blockText.bUseDropShadow = false;
            }

            string strMessage = "^3" + attacker.Name + "^7 ";
            // A 1d6 roll picks one of the six messages, each used with equal chance.
            switch (dmUtilities.RollDice("1d6"))
            {
                case 1: strMessage += "swings wide!"; break;
                case 2: strMessage += "barely misses!"; break;
                case 3: strMessage += "can't seem to land a hit!"; break;
                case 4: strMessage += "was so close!"; break;
                case 5: strMessage += "just needs to keep trying!"; break;
                case 6: strMessage += "almost connects!"; break;
            }
            dmUtilities.AddStringToLog(strMessage);

            return false;
        }

        /// <summary>
        /// On-hit proc that puts a bleed on the defender doing damage equal to the attacker's glory
        /// bonus per tick, and places a claw emitter on the defender.
        /// </summary>
        public bool dmproc_torgrim_axe_proc(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            // How much damage does the bleed do?
            int iDoomBonus = attacker.GetGloryDamageBonus();

            // The bleed is created from the "fighter_bleed" archetype, its recurring damage list
            // is replaced with a single entry, and the changed instance is then passed to the
            // other AddNewStatusEffect overload. Example: a bonus of 12 gives "bleed,12,0".
            dmStatusEffect seBleed = defender.AddNewStatusEffect("fighter_bleed", attacker);
            seBleed.RecurringDamage.Clear();
            seBleed.RecurringDamage.Add(new dmDamageModifier("bleed," + iDoomBonus.ToString() + ",0"));
            defender.AddNewStatusEffect(seBleed,attacker);

            // Add an effect
            dmGame theGame = dmUtilities.theGame;
            dmEmitter Emit = theGame.SpawnEmitterFromArchetype("torgrim_raptor_claw");
            Emit.Location = defender.Location;

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// On-hit proc that obliterates the first low-health creature found within 1 tile, and
        /// otherwise the attacker itself if it is low. bScriptSucceeded is set to false and left
        /// that way, and every path returns true.
        /// </summary>
        public bool dmproc_vedar_gal_proc(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            // Find 1-distance creatures
            var creaturesInRange = dmUtilities.GetAllCreaturesInRange(attacker.Location, 1);
            for (int i = 0; i < creaturesInRange.Count; i++)
            {
                dmCreature c = creaturesInRange[i];
                // The attacker is compared by reference and skipped, and creatures already at zero
                // health are ignored.
                if ((object)c != attacker && c.health > 0) // Don't hit yourself!
                {
                    // Non-champions at 5% health are obliterated, champions at 10% health lose half of it
                    if (c.iChampionTier == 0 && c.GetHealthRatio() <= 0.05f)
                    {
                        VedarGalObliteration(c, true);
                        return true;
                    }
                    else if (c.iChampionTier > 0 && c.GetHealthRatio() <= 0.1f)
                    {
                        VedarGalObliteration(c, false);
                        return true;
                    }
                }
            }
            // Reached only when no nearby creature qualified, so the attacker is hit only when
            // nothing else was.
            if (attacker.GetHealthRatio() <= 0.05f)
            {
                VedarGalObliteration(attacker, true);
                return true;
            }
            return true;
        }
        /// <summary>
        /// Shared effect for each obliteration: an emitter on the victim, then either a kill or a
        /// halving, then sound, a taunt rolled from "table_vedar_taunt" and the achievement grant,
        /// which happens on every call.
        /// </summary>
        private void VedarGalObliteration(dmCreature victim, bool bKillVictim)
        {
            dmGame theGame = dmUtilities.theGame;

            dmEmitter Emit = theGame.SpawnEmitterFromArchetype("emitter_gravity_crush");
            Emit.Location = victim.Location;

            if (bKillVictim)
            {
                // Health is set to 0 and then a 1-point typeless hit is dealt with the victim as
                // its own source, so the kill goes through TakeDamage rather than only leaving
                // health at zero.
                victim.health = 0;
                victim.TakeDamage(new DamageData(1, DamageTypes.DMG_TYPELESS), victim);
            }
            else
            {
                // Integer halving: 15 health becomes 7.
                victim.health /= 2;
            }
            dmAudio.PlayFX("vedar_gal_sound", 0);

            theGame.AddStringToLog("^lVedar-Gal, Anticosmic Bringer of the End Howls: " + dmUtilities.RollOnTable("table_vedar_taunt", 0));
            dmChievo.GrantAchievement(AchievementEnum.VEDAR_GAL_GET);
        }

        // This particular script just does the spray based on attacker and defender

        public bool SprayBees(dmCreature attacker, dmCreature defender, string strBaseBeeDamage)
        {
            // Sprays a 5-tile cone from the attacker toward the defender and queues one delayed
            // bleed attack on each creature in it other than the attacker, with damage rolled from
            // the given dice string. The doomsting procs pass their dice here.
            bScriptSucceeded = false;

            dmGame theGame; dmDungeonLevel theLevel; dmCreature casterActor;
            // If the game, level or caster cannot be resolved the spray does nothing and returns
            // false.
            if (!GetGameLevelAndCaster(out theGame, out theLevel, out casterActor, attacker)) return false;

            // Need the direction in which the hit happens
            CompassDirection InitialFacingDirection = dmUtilities.GetDirectionFrom(attacker.Location, defender.Location);

            // Emitter for Spray
            dmEmitter SprayEffect = theGame.SpawnEmitterFromArchetype("bee_spray_emitter");
            SprayEffect.Location = attacker.Location;
            SprayEffect.endLocation = defender.Location;

            // Target Tiles
            List<WorldTile> TargetedTiles = GetTargetsInCone(theLevel.GetTile(attacker.Location), InitialFacingDirection, 5, false);

            // Apply effect to all dudes in cone
            foreach (WorldTile Tile in TargetedTiles)
            {
                foreach (dmObject Obj in Tile.ContainedObjects())
                {
                    dmCreature TargetCreature = Obj as dmCreature;
                    if (TargetCreature != null && TargetCreature != attacker)
                    {
                        dmAttackRecord Attack = new dmAttackRecord();
                        Attack.attackerActor = attacker;
                        Attack.defenderActor = TargetCreature;

                        // Damage is rolled separately for each creature, so two targets in the
                        // same spray usually take different amounts.
                        int iBeeDamage = dmUtilities.RollDice(strBaseBeeDamage);

                        Attack.damageToDefender.Add(new DamageData(iBeeDamage, DamageTypes.DMG_BLEED));

                        // Each attack gets its own random delay from RandomDouble, so the hits
                        // land one by one instead of all together.
                        theGame.PrepareDelayedAttack(attacker, TargetCreature, false, true, Attack, "blood_impact_emitter", (dmStatusEffect)null, (float)dmUtilities.RandomDouble());
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Tier-one doomsting: sprays bees for 4d8 plus the glory bonus. With a bonus of 12 the
        /// string is "4d8+12", giving 16 to 44 per target.
        /// </summary>
        public bool dmproc_doomsting_proc_01(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            // Get Doombonus
            int iDoomBonus = attacker.GetGloryDamageBonus();
            SprayBees(attacker, defender, "4d8+" + iDoomBonus.ToString());

            dmAudio.PlayFX("necro_spooky", 0f);
            return true;
        }

        /// <summary>
        /// Tier-two doomsting: same spray with 6d10 plus the glory bonus, for example 16 to 70 per
        /// target with a bonus of 10.
        /// </summary>
        public bool dmproc_doomsting_proc_02(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            // Get Doombonus
            int iDoomBonus = attacker.GetGloryDamageBonus();
            SprayBees(attacker, defender, "6d10+" + iDoomBonus.ToString());

            dmAudio.PlayFX("necro_spooky", 0f);
            return true;
        }

        /// <summary>
        /// Tier-three doomsting: same spray with 9d12 plus the glory bonus, for example 19 to 118
        /// per target with a bonus of 10.
        /// </summary>
        public bool dmproc_doomsting_proc_03(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            bScriptSucceeded = false;
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;

            // Get Doombonus
            int iDoomBonus = attacker.GetGloryDamageBonus();
            SprayBees(attacker, defender, "9d12+" + iDoomBonus.ToString());

            dmAudio.PlayFX("necro_spooky", 0f);
            return true;
        }

        /// <summary>
        /// On-hit proc that poisons the defender, replacing the poison's recurring damage with half
        /// the glory bonus, raised further by any chemist boost.
        /// </summary>
        public bool dmproc_virulent_poison_proc(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            bScriptSucceeded = false;

            if (attacker == null || defender == null) return false;

            int iDoomBonus = attacker.GetGloryDamageBonus();
            iDoomBonus /= 2; // Only half the bonus for poison

            // Doomspit boost from chemistress
            CachedBattleData bd = attacker.GetBattleData();
            float chemistBoost = 0;
            // The boost stays 0 when there is no battle data or no multiplier dictionary, and
            // TryGetValue sets it to 0 when key 128 is missing.
            bd?.fOutgoingDamageMultipliers?.TryGetValue(128, out chemistBoost);
            // The increase scales the already halved bonus. Example: a bonus of 20 halves to 10,
            // and with a boost of 0.5 and a science increase of 1.2 it becomes 10 + (int)6.0 = 16.
            iDoomBonus += (int)(chemistBoost * attacker.GetScienceEffectIncrease() * iDoomBonus);

            string sStatusName = "poison";
            dmStatusEffect NBEffect = defender.AddNewStatusEffect(sStatusName, attacker);
            // If no poison effect was created, the proc still returns true without applying any
            // damage.
            if (NBEffect != null)
            {
                NBEffect.RecurringDamage.Clear();
                NBEffect.RecurringDamage.Add(new dmDamageModifier("poison," + iDoomBonus.ToString() + ",0"));
            }
            return true;
        }

        /// <summary>
        /// On-hit proc for a hero with an active pet: it heals the pet, sprays feathers on a crit,
        /// and with a 10% chance sets up a timed combo in which the pet joins the attack.
        /// </summary>
        public bool dmproc_cawhammer_on_hit(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null) return false;

            dmHero Hero = attacker as dmHero;
            if (Hero == null)
            {
                return true;
            }

            dmPetBird Pet = Hero.GetActivePet();
            if (Pet == null)
            {
                return true;
            }

            // Integer division: a pet with 95 max health gains 4.
            Pet.GiveHealth(Pet.maxHealth / 20, true);
            dmUtilities.theGame.SpawnEmitterFromArchetype("heal_burst_emitter").Location = Pet.Location;

            if (payload.bWasCriticalHit)
            {
                dmUtilities.SpawnGibs("feather_gibs", defender.Location, Vector2.Zero, 16);
            }

            dmGame theGame = dmUtilities.theGame;

            if (dmUtilities.RollDice("1d100") <= 10) //10% chance for the birb kit thing
            {
                // The combo needs the pet within 1 tile of the defender and the defender's
                // bOmaeWaMouShindeiru flag clear; otherwise the roll is wasted.
                if (Pet.Location.FlatTileDistanceFrom(defender.Location) <= 1 && !defender.bOmaeWaMouShindeiru)
                {
                    Hero.SetScriptVar_Float("highlightcharacters_time", 1.2f);
                    List<dmActor> spotlights = new List<dmActor>();
                    spotlights.Add(Hero);
                    spotlights.Add(defender);
                    spotlights.Add(Pet);
                    // This variable is not saved to game files
                    Hero.SetScriptVar_Object_WillNotSerialize("highlightcharacters_list", spotlights);

                    // Example: with the pet one row below the defender the bird goes 8; with it
                    // one row above it goes 6.
                    float birdDistance = 7 + (Pet.Location.Y - defender.Location.Y); // Negative Y is up in this game
                    // Timeline in seconds: the defender is juggled at 0.25, the pet jumps at 0.5,
                    // and at 0.8 the pet attacks, both are juggled again and a sound plays. The
                    // next phase waits 1.8 seconds so the sequence can finish first.
                    theGame.PrepareDelayedJuggle(defender, 9, "blunt_impact_emitter", 0.25f); //The HammerKAP lands
                    theGame.PrepareDelayedJuggle(Pet, birdDistance, "jumping_dust_emitter", 0.5f);
                    theGame.PrepareDelayedAttack(Pet, defender, true, false, (dmAttackRecord)null, (string)null, (dmStatusEffect)null, 0.8f);
                    theGame.PrepareDelayedJuggle(Pet, 2, null, 0.8f);
                    theGame.PrepareDelayedJuggle(defender, 3, "blunt_impact_emitter", 0.8f);
                    theGame.PrepareDelayedSFX("poultry_excite", 0.8f);
                    theGame.DelayNextPhaseForSeconds(1.8f);
                }
            }
            return true;
        }

        /// <summary>
        /// On-hit proc that, with a 50% chance for either, adds fire or ice melee damage equal to
        /// the glory bonus as a delayed attack with its own emitter and log line.
        /// </summary>
        public bool dmproc_northern_rose_01(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null) return true;

            dmGame theGame = dmUtilities.theGame;

            // Get Doombonus
            int iDoomBonus = attacker.GetGloryDamageBonus();

            // How to get hit data
            dmAttackRecord Attack = new dmAttackRecord();
            Attack.attackerActor = attacker;
            Attack.defenderActor = defender;

            if (dmUtilities.RandomDouble() < 0.5)
            {
                // Do fire damage, delivered as a delayed attack
                Attack.damageToDefender.Add(new DamageData(iDoomBonus, DamageTypes.DMG_MELEE | DamageTypes.DMG_FIRE));
                // The display string is added to the record after the delayed attack is queued,
                // using the same record object.
                theGame.PrepareDelayedAttack(attacker, defender, false, true, Attack, "explosion_emitter", (dmStatusEffect)null, 0.02f);
                Attack.AddDisplayString(attacker.Name + "'s ^3" + item.GetName() + " ^1burns^7 ^3" + defender.Name + "^7 for^1 " + iDoomBonus.ToString() + "^7 damage!");
            }
            else
            {
                // Do ice damage, delivered as a delayed attack
                Attack.damageToDefender.Add(new DamageData(iDoomBonus, DamageTypes.DMG_MELEE | DamageTypes.DMG_ICE));
                theGame.PrepareDelayedAttack(attacker, defender, false, true, Attack, "emitter_snowflake", (dmStatusEffect)null, 0.02f);
                Attack.AddDisplayString(attacker.Name + "'s ^3" + item.GetName() + "^5 chills ^3" + defender.Name + "^7 for^5 " + iDoomBonus.ToString() + "^7 damage!");
            }      

            return true;
        }

        /// <summary>
        /// On-hit proc that only fires against defenders of the greater_beasts or unknown_enemy
        /// knowledge type, dealing three times the glory bonus as delayed fire and melee damage.
        /// Example: a bonus of 10 queues 30.
        /// </summary>
        public bool dmproc_swegknight_proc_01(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null) return true;

            if (defender.monsterKnowledgeType == MonsterKnowledgeEnum.greater_beasts || defender.monsterKnowledgeType == MonsterKnowledgeEnum.unknown_enemy)
            {
                dmGame theGame = dmUtilities.theGame;

                // Get Doombonus
                int iDoomBonus = attacker.GetGloryDamageBonus();
                iDoomBonus = iDoomBonus * 3;

                // How to get hit data
                dmAttackRecord Attack = new dmAttackRecord();
                Attack.attackerActor = attacker;
                Attack.defenderActor = defender;
                Attack.damageToDefender.Add(new DamageData(iDoomBonus, DamageTypes.DMG_MELEE | DamageTypes.DMG_FIRE));

                theGame.PrepareDelayedAttack(attacker, defender, false, true, Attack, "powerdrive_impact_emitter", (dmStatusEffect)null, 0.1f);

                // The yell replaces the usual message only on rolls of 1 to 9 and only when the
                // queued damage exceeds the defender's current health.
                if (dmUtilities.RollDice("1d100") < 10 && iDoomBonus > defender.health)
                {
                    Attack.AddDisplayString(attacker.Name + " yells: ^1'Kaaaaayyyyyy Ooooooohhhh!!!'^7");
                }
                else
                {
                    Attack.AddDisplayString(attacker.Name + "'s ^3" + item.GetName() + "^7 explodes with monster hunting fury for ^3" + iDoomBonus.ToString() + "^7 damage!");
                }
            }
            return true;
        }

        /// <summary>
        /// On-hit proc that launches an exploding pumpkin power from the defender toward a nearby
        /// tile that is good for loot tossing. bScriptSucceeded is set to true even when no tile is
        /// found.
        /// </summary>
        public bool dmproc_halloween_bow_spawn_pumpkin(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null) return true;

            // Find a suitable location
            int iAttempts = 0;
            WorldTile DecentTile = null;
            LocValue TargetL = defender.Location;

            while (iAttempts < 50 && DecentTile == null)
            {
                // Each try adds 0 to 2 to each coordinate of the defender's location, and at most
                // 50 tries are made.
                DecentTile = dmUtilities.IsThisLocationGoodForLootTossing(TargetL.X + dmUtilities.RollDice("1d3-1"),
                                                                          TargetL.Y + dmUtilities.RollDice("1d3-1"),
                                                                          TargetL, false, false, true);
                iAttempts++;
            }
            if (DecentTile == null)
            {
                bScriptSucceeded = true;
                return true;
            }

            dmGame theGame = dmUtilities.theGame;
            dmSpecialPower SP = theGame.GetNewGenerationDataArchetype("sp_explosive_pumpkin_from_arrow") as dmSpecialPower;
            SP.LaunchSpecialPower(attacker, defender.Location, DecentTile.Location, theGame);
            
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Plants "sp_pumpkin_explosion" at the end location with arguments 2 and 1, and always
        /// reports success.
        /// </summary>
        public bool dmscript_plant_pumpkin_bomb(dmActor invoker, LocValue startLoc,LocValue endLoc)
        {
            PlantPowerAtLocation(invoker, endLoc, "sp_pumpkin_explosion", 2, 1);

            bScriptSucceeded = true;
            return true;   
        }

        /// <summary>
        /// On-hit proc that tosses a candy corn skull sprite from the attacker to a nearby tile,
        /// where it spawns the matching actor. Null and inanimate defenders are skipped.
        /// </summary>
        public bool dmproc_halloween_drop_candy_corn_skull(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null || defender.bInanimateObject)
            {
                return true;
            }

            // Find a suitable location
            WorldTile DecentTile = dmUtilities.GetSuitableNearbyTileForLootToss(attacker.Location);
            // DecentTile is used without a null check, so this line needs
            // GetSuitableNearbyTileForLootToss to return a tile.
            dmUtilities.TossSpriteToSpawnActor(attacker.Location, DecentTile.Location, "candy_corn_skull", "candy_corn_skull_sprite", 0f);
            
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// On-hit proc that builds a combo on one victim, kept in the attacker's "kod_victim" and
        /// "kod_sequence" script variables. Each consecutive hit on the same victim adds bleed
        /// damage that grows with the count, and a new victim starts the count over.
        /// </summary>
        public bool dmproc_knife_of_deadly(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null || defender.bInanimateObject)
            {
                // A null or inanimate defender clears the combo; a miss or a missing payload
                // returns below and leaves it as it was.
                attacker.SetScriptVar_Old("kod_victim", "");
                attacker.SetScriptVar_Old("kod_sequence", "0");
                return true;
            }
            if (payload == null || payload.hitResult != PayloadHitResult.hit)
            {
                return true;
            }

            dmGame theGame = dmUtilities.theGame;

            int sequence = 0;

            if (attacker.GetScriptVar("kod_victim") == defender.m_id.ToString())
            {
                sequence = dmUtilities.GetIntValue(attacker.GetScriptVar("kod_sequence"));

                // The first hit on a victim stores sequence 1 and deals no bonus; later
                // consecutive hits deal the bonus.
                if (sequence > 0)
                {
                    int dmgToDo = attacker.GetGloryDamageBonus();
                    // At least 1 per step even with a small bonus. Example: a bonus of 35 gives 3;
                    // on the third hit sequence is 2, so 6 damage is shown as "x3".
                    dmgToDo = Math.Max(dmgToDo / 10, 1);
                    dmgToDo *= sequence;

                    dmAttackRecord specialAttackRecord = new dmAttackRecord();
                    specialAttackRecord.attackerActor = attacker;
                    specialAttackRecord.defenderActor = defender;
                    specialAttackRecord.damageToDefender.Add(new DamageData(dmgToDo, DamageTypes.DMG_MELEE | DamageTypes.DMG_BLEED));

                    specialAttackRecord.AddDisplayString("Consecutive ^1Strike of Deadly ^3x" + (sequence + 1).ToString() + "^7! Go For Bleed ^1" + dmgToDo.ToString() + "^7 And Stab Again!");
                    specialAttackRecord.DeliverPayload(theGame);
                    theGame.SpawnEmitterFromArchetype("blood_impact_emitter").Location = defender.Location;
                }
            }

            // The count grows and the victim's id is stored after every counted hit; switching
            // victims reads sequence 0 and stores 1.
            sequence++;
            attacker.SetScriptVar_Old("kod_victim", defender.m_id.ToString());
            attacker.SetScriptVar_Old("kod_sequence", sequence.ToString());

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// On-hit proc for champion or boss monsters only: it reads the element the defender last
        /// received from the chemistress, fires the matching fire, ice or poison script centred on
        /// the defender, then clears the mark.
        /// </summary>
        public bool dmproc_brigand_chemistress_on_hit(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null || defender.bInanimateObject)
            {
                return true;
            }
            if (payload == null || payload.hitResult != PayloadHitResult.hit)
            {
                return true;
            }
            dmMonster mAttacker = attacker as dmMonster;
            if (mAttacker == null)
            {
                return true;
            }
            if (mAttacker.iChampionTier == 0 && !mAttacker.bIsBossMonster)
            {
                return true;
            }
            string lastAttackStr = defender.GetScriptVar("last_chemistress_attack");
            // A null variable ends the proc early; an empty string or any unknown value goes to
            // the default branch, triggers nothing, and is still cleared below.
            if (lastAttackStr == null)
            {
                return true;
            }

            switch (lastAttackStr)
            {
                case "fire": dmscript_explode_punk_molotov(mAttacker, defender.Location, defender.Location); break;
                case "ice":
                    {
                        // Needs ice block enemy since ice block would be replaced by instakill against monsters
                        strModifiedConjureActor = "obstacle_ice_block_enemy";
                        dmscript_icy_prison(mAttacker, defender.Location, defender.Location);
                        break;
                        
                    }
                case "poison": dmscript_necromanser_gas(mAttacker, defender.Location, defender.Location); break;
                default: break;
            }
            // Clearing the mark means the next hit needs a fresh element before anything triggers
            // again.
            defender.SetScriptVar_Old("last_chemistress_attack", "");

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// On-hit proc that adds a bleed scaled by the defender's max health, but only on a real
        /// hit whose damage list has at least one melee entry.
        /// </summary>
        public bool dmproc_sealed_mining_boss_on_hit(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            if (defender == null || defender.bInanimateObject)
            {
                return true;
            }
            if (payload == null || payload.hitResult != PayloadHitResult.hit)
            {
                return true;
            }
            if (payload.damageToDefender == null)
            {
                return true;
            }
            // All() is true when every entry is null or lacks the melee bit, and also when the
            // list is empty, so such hits return early.
            if (payload.damageToDefender.All(p => p == null || (p.typeOfDamage & DamageTypes.DMG_MELEE) == 0))
            {
                return true;
            }

            dmGame theGame = dmUtilities.theGame;

            dmEmitter blood = theGame.SpawnEmitterFromArchetype("blood_impact_emitter");
            if (blood != null)
            {
                blood.Location = defender.Location;
            }

            dmStatusEffect statusBleed = defender.AddNewStatusEffect("press_the_attack_bleed", attacker);
            statusBleed?.RecurringDamage.Clear();
            // Bleed per tick is 1d2 plus a thirtieth of the defender's max health, by integer
            // division; 300 max health gives "bleed,1d2+10,0". The null-conditional calls skip
            // this when no status was created.
            statusBleed?.RecurringDamage.Add(new dmDamageModifier("bleed,1d2+" + (defender.maxHealth / 30).ToString() + ",0"));

            bScriptSucceeded = true;
            return true;
        }
        
        // DARKNESS LAND - End special power scripts
    }
}
