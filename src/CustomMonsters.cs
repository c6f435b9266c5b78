/*
 * Custom monster types that hook into dmMonster's creation, save/load, turn, damage and death
 * callbacks. Temple statues and multi-tile clones each point at another monster: the link is saved
 * as that monster's id and turned back into a reference in PostLoadCleanup, once every actor is
 * loaded. A dying statue advances a tally kept on its boss, and the fourth break, or the last
 * statue of its archetype gone from the update list, moves the boss into its second phase. The
 * piggy bank is a pet that banks picked-up coins into an overworld map variable and jumps back
 * beside the hero when its path stays blocked.
 */
using System;
//XNA Namespaces
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace DungeonMans
{
    /// <summary>
    /// A statue tied to one boss monster; its death drives the boss's dialog and battle phase.
    /// </summary>
    public class dmTempleBossStatueMonster : dmMonster
    {
        /// <summary>
        /// Resolved from id_attachedBoss in PostLoadCleanup; null means the statue has no boss and
        /// only the broken-statue swap happens on death.
        /// </summary>
        public dmMonster attachedBoss;
        public int id_attachedBoss;

        /// <summary>
        /// Writes its own element before the base data, so ReadFromSaveGame must consume this
        /// element before handing the reader to the base class; a missing boss is stored as -1.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmTempleBossStatueMonster");

            writer.WriteElementString("bossid", (attachedBoss != null) ? attachedBoss.m_id.ToString() : "-1");

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // Only reads the element when the reader already sits on it; otherwise the reader is
            // left untouched for the base class.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmTempleBossStatueMonster")
            {
                // Steps inside the element, reads the single bossid child, then Read moves past
                // the closing tag so the base class starts on its own data.
                reader.ReadStartElement();
                id_attachedBoss = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                reader.Read();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            // Ids of 0 or -1 leave attachedBoss null, so only positive ids are looked up.
            if (id_attachedBoss > 0)
                attachedBoss = (dmMonster)dmUtilities.GetGameActorByID(id_attachedBoss);
        }

        public override void Died(dmActor killer)
        {
            base.Died(killer);

            dmGame theGame = dmUtilities.theGame;
            
            bool bSpawnedFinalBattle = false;

            if (attachedBoss != null)
            {
                // trigger dialog if this is the first statue destroyed, otherwise check if temple battle is over
                foreach (dmSpecialPower power in attachedBoss.specialPowers)
                {
                    // The tally and dialog run once for each matching power on the boss.
                    if (power.ArchetypeName == "sp_temple_boss_behavior")
                    {
                        // The value returned is used as the new count of broken statues; breaking
                        // the fourth one starts the final battle directly.
                        int iStatuesBroken = attachedBoss.ModifyScriptVar_Int("statues_broken", 1);
                        bSpawnedFinalBattle = (iStatuesBroken >= 4);

                        dmDialogBox dialog = new dmDialogBox();
                        dialog.dialogInstigator = theGame.dungeonMans;
                        dialog.instigatorSprites.Add(attachedBoss.sprite);
                        dialog.bUseInstigatorSpriteList = true;
                        dialog.strName = attachedBoss.Name;
                        dialog.iNumResponses = 1;

                        string strResponse = "";
                        string strCounter = "";

                        // Counts above 4 match no case, so the dialog still spawns but with empty
                        // text and response.
                        switch(iStatuesBroken)
                        {
                            case 1:
                                strResponse = "Hey! What are you doing? You leave those alone!";
                                strCounter = "I do what I want because a Dungeonmans is free.";
                                break;
                            case 2:
                                strResponse = "Stop that! Those are very special to me. I hid them behind pillars of flame for a reason you know.";
                                strCounter = "They're ugly because you're ugly and I'm doing the world a service.";
                                break;
                            case 3:
                                strResponse = "NOOO! You've destroyed the last of my three protective wards! Now I have no choice but to fight you man to Mans. Come get me!";
                                strCounter = "Hmm...";
                                break;
                            case 4:
                                strResponse = "Gah! You had to go and make it difficult. So be it. A Traplord is more than a match for any Dungeonmans!";
                                strCounter = "Traplord? More like-";
                                // Only the fourth break sets this reason on the hero.
                                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_CraplordBanter;
                                break;
                        }

                        dialog.strDialogText = strResponse;
                        dialog.dialogResponses[0] = strCounter;
                        theGame.SpawnDialog(dialog);
                    }
                }
            }

            // check for other temple battle statues
            if (bSpawnedFinalBattle == false)
            {
                // Fallback check: the final battle is assumed unless some update actor with this
                // statue's archetype name is still present.
                bSpawnedFinalBattle = true;
                foreach (dmUpdateActor UpdateActor in theGame.allUpdateActors)
                {
                    // Matches by archetype name, so any remaining statue of the same kind,
                    // whichever boss it belongs to, keeps the battle from advancing.
                    if (UpdateActor.ArchetypeName == ArchetypeName)
                    {
                        bSpawnedFinalBattle = false;
                        break;
                    }
                }
            }

            // Phase two needs both a finished set of statues and a boss to apply it to.
            if (bSpawnedFinalBattle && attachedBoss != null)
            {
                // remove battle effects
                dmStatusEffect effect = null;
                // The loop keeps the last matching effect, so only that one instance is removed if
                // several are present.
                foreach (dmStatusEffect e in attachedBoss.statusEffects)
                {
                    if (e.ArchetypeName == "temple_boss_battle_effect")
                    {
                        effect = e;
                    }
                }

                // stop being immune to ranged attacks
                if (effect != null)
                    attachedBoss.RemoveStatusEffect(effect);

                // get into phase 2 - this should increase move speed to 1 and put the boss in mimic mode
                attachedBoss.AddNewStatusEffect("temple_boss_battle_effect_phase_2", attachedBoss);
                // Set after the phase 2 effect so the boss can attack at range from now on.
                attachedBoss.bCanRangedAttack = true;
            }

            // replace this with a broken statue - we should do this last, since this will delete this object and this function won't be able to fully execute
            theGame.theCurrentLevel.SpawnActorProp(Location.X, Location.Y, "obstacle_temple_boss_statue_broken");
            // Sound and the poof emitter play at the statue's Location after the broken prop is
            // spawned on the same tile.
            dmAudio.PlayFX("statue_break");
            theGame.SpawnEmitterFromArchetype("summoning_poof").Location = Location;
        }
    }

    public class dmMonster_MultiTileClone : dmMonster
    {
        private dmMonster cloneMaster;
        /// <summary>
        /// Offset from the clone to its master: Update keeps the clone at master.Location -
        /// vOffsetFromMaster.
        /// </summary>
        private Vector2 vOffsetFromMaster;
        public int id_cloneMaster;

        public dmMonster GetCloneMaster() { return cloneMaster; }
        /// <summary>
        /// Must be called for the clone to do anything, since Update returns early while the master
        /// is null.
        /// </summary>
        public void SetMaster(dmMonster master, Vector2 vOffset) 
        {
            cloneMaster = master;
            vOffsetFromMaster = vOffset;
        }

        public override void Update(dmGame theGame)
        {
            if (cloneMaster == null) return;

            // The clone removes itself as soon as its master is dead.
            if (cloneMaster.bDead)
            {
                RemoveMeFromGame(theGame);
                return;
            }  

            // Example: offset (1,0) and master at (5,5) keep the clone at (4,5); once the master
            // moves to (6,5) the check fails and the clone moves to (5,5).
            if (cloneMaster.Location != Location + vOffsetFromMaster)
            {
                wgWorldData world = theGame.theCurrentLevel;
                // With no current level the move is skipped and retried on the next Update.
                if (world != null)
                {
                    // The old tile's contained list is updated before Location changes, so the
                    // clone is removed from the tile it actually occupied.
                    world.GetTile(Location).RemoveObjectFromContainedList(this);
                    world.GetTile(cloneMaster.Location - vOffsetFromMaster).AddObjectToContainedList(this);
                    Location = cloneMaster.Location - vOffsetFromMaster;
                }
            }
        }
        /// <summary>
        /// Draws nothing in normal play; debug mode draws a small white cross from 0.4 to 0.6
        /// across the tile.
        /// </summary>
        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            if (theGame.dungeonMans.bDebugMode)
            {
                theRenderer.DrawDebugLine(new Vector2(Location.X + 0.4f, Location.Y + 0.4f), new Vector2(Location.X + 0.6f, Location.Y + 0.6f), 5, Color.White);
                theRenderer.DrawDebugLine(new Vector2(Location.X + 0.6f, Location.Y + 0.4f), new Vector2(Location.X + 0.4f, Location.Y + 0.6f), 5, Color.White);
            }
        }

        /// <summary>
        /// Uses the same element name, dmTempleBossStatueMonster, that ReadFromSaveGame below looks
        /// for.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmTempleBossStatueMonster");

            if (cloneMaster != null)
            {
                writer.WriteElementString("bossid", cloneMaster.m_id.ToString());
                writer.WriteElementString("offsetx", vOffsetFromMaster.X.ToString());
                writer.WriteElementString("offsety", vOffsetFromMaster.Y.ToString());
            }
            else
            {
                writer.WriteElementString("bossid", "-1");
            }

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmTempleBossStatueMonster")
            {
                reader.Read();

                // Reads child elements by name until the closing tag; the default branch still
                // consumes unknown children so the loop always advances.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name.ToLowerInvariant())
                    {
                        case "bossid":
                            id_cloneMaster = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "offsetx":
                            vOffsetFromMaster.X = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        case "offsety":
                            vOffsetFromMaster.Y = dmUtilities.GetIntValue(reader.ReadElementContentAsString());
                            break;
                        default:
                            reader.ReadElementContentAsString();
                            break;
                    }
                }

                // Consumes the closing tag so the base class starts reading at its own data.
                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            // Same rule as the statue: only positive ids are resolved, so a saved -1 leaves the
            // clone inert.
            if (id_cloneMaster > 0)
                cloneMaster = (dmMonster)dmUtilities.GetGameActorByID(id_cloneMaster);
        }
    }

    //---------------------------
    // Bees
    //--------------------------
    public class dmBeeholder : dmMonster
    {
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            // Added after base creation so the effect attaches to the fully set-up monster.
            AddNewStatusEffect("beeholder_on_death", this);
        }
    }

    public class dmBeeValkyrie : dmMonster
    {
        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            AddNewStatusEffect("bee_valkyrie_combat", this);
        }
    }

    public class dmMostly : dmMonster
    {
        /// <summary>
        /// Counts up for this monster's lifetime and is never reset here.
        /// </summary>
        public int iMonstersKilledWhileImAlive = 0;

        public void IncrementMonsterKills()
        {
            ++iMonstersKilledWhileImAlive;

            // The 30 check comes first, so from 30 on every call grants the achievement, and
            // counts 20 to 29 only show progress; for example 25 shows 25 of 30.
            if (iMonstersKilledWhileImAlive >= 30)
            {
                dmChievo.GrantAchievement(AchievementEnum.MOSTLY_KILL_COUNT);
            }
            else if (iMonstersKilledWhileImAlive >= 20)
            {
                dmChievo.ShowChievoProgress(AchievementEnum.MOSTLY_KILL_COUNT, (uint)(iMonstersKilledWhileImAlive), 30);
            }
        }
    }

    public class dmPunchingBag : dmMonster
    {
        private int numTimesAttacked;
        private int totalDamageTaken;
        private int roundsSinceLastAttacked;
        private bool bWasAttackedLastRound;

        /// <summary>
        /// Neither override calls the base damage path: health is refilled to max and the full
        /// amount is reported as dealt, so the bag cannot die.
        /// </summary>
        public override int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            // can't die - will get healed @ start of next turn
            health = maxHealth;

            // update running average
            TickRollingAverage(incomingDamage.iAmountOfDamage);

            return incomingDamage.iAmountOfDamage;
        }

        protected override int TakeDamage(int incomingDamage, dmActor damageSource)
        {
            // can't die - will get healed @ start of next turn
            health = maxHealth;

            // update running average
            TickRollingAverage(incomingDamage);

            return incomingDamage;
        }

        /// <summary>
        /// Adds to a running total; numTimesAttacked is counted per turn in TakeAction, not per
        /// hit.
        /// </summary>
        protected void TickRollingAverage(int damage)
        {
            roundsSinceLastAttacked = 0;
            totalDamageTaken += damage;
            bWasAttackedLastRound = true;
        }

        public override bool TakeAction(dmGame theGame)
        {
            bOmaeWaMouShindeiru = false;

            // log running average
            if (bWasAttackedLastRound)
            {
                // Several hits in one turn count as one attack, so hits of 7 and 5 in one turn
                // followed by 6 on the next log 18 / 2 = 9; the divisor is incremented first, so
                // it is never zero here.
                roundsSinceLastAttacked = 0;
                ++numTimesAttacked;

                dmUtilities.theGame.AddStringToLog("Rolling Average: " + (totalDamageTaken / numTimesAttacked).ToString());
            }

            bWasAttackedLastRound = false;

            // clear running average
            ++roundsSinceLastAttacked;
            // An attacked turn leaves the counter at 1, so four quiet turns in a row reach 5 and
            // clear the totals; being hit every turn never clears them.
            if (roundsSinceLastAttacked >= 5)
            {
                if (totalDamageTaken > 0)
                    dmUtilities.theGame.AddStringToLog("Rolling Average cleared");

                roundsSinceLastAttacked = 0;
                numTimesAttacked = 0;
                totalDamageTaken = 0;
            }

            // base.TakeAction is not called, so the bag neither moves nor attacks.
            return true;
        }
    }

    public class dmPiggyBankMonster : dmMonster
    {
        private int turnsWithStuckPath;

        public override bool PickupCoins(dmCoins coinGet)
        {
            // Coins go into the shared overworld map variable instead of the monster's inventory,
            // and the pickup always reports success.
            int iPiggyBankCoins = dmGazetteer.GetMapScriptVar_Int("piggy_bank_coins", "overworld");
            iPiggyBankCoins += coinGet.iQuantity;

            dmGazetteer.SetMapScriptVar_Int("piggy_bank_coins", iPiggyBankCoins, "overworld");

            return true;
        }

        public override bool TakeAction(dmGame theGame)
        {
            if (bCantFindPath)
                ++turnsWithStuckPath;
            else
                turnsWithStuckPath = 0;

            // Needs four turns in a row with no path and a distance of at least 5 tiles from the
            // hero before it jumps.
            if (turnsWithStuckPath >= 4 && Location.FlatTileDistanceFrom(dmUtilities.theGame.dungeonMans.Location) >= 5)
            {
                // just to be safe
                WorldTile dungeonMansTile = theGame.theCurrentLevel.GetTile(theGame.dungeonMans.Location);
                // Falls back to the hero's own tile if none of the 8 neighbors is empty.
                WorldTile jumpLocation = dungeonMansTile;

                for (int tileIndex = 0; tileIndex < 8; ++tileIndex)
                {
                    WorldTile neighborTile = theGame.theCurrentLevel.GetTileNeighbor(dungeonMansTile, tileIndex);

                    if (neighborTile.IsEmpty())
                    {
                        jumpLocation = neighborTile;
                        break;
                    }
                }

                // Schedules the jump as a delayed move event rather than moving the piggy bank
                // immediately.
                dmUtilities.theGame.PrepareDelayedMoveActorEvent(0.05f, this, SpecialMovementType.Jump, 16f, jumpLocation.Location);
                turnsWithStuckPath = 0;
            }

            return base.TakeAction(theGame);
        }

        /// <summary>
        /// Never attacks, whatever base TakeAction decides.
        /// </summary>
        public override bool CanAttack()
        {
            return false;
        }

        public override void PostCreateCleanup()
        {
            // Registers as a pet and scales health against the hero only when a hero exists at
            // creation time.
            if (dmUtilities.theGame.dungeonMans != null)
            {
                dmUtilities.theGame.dungeonMans.RegisterNewPet(this);

                CheckMaxHealthVsPlayer(100, dmUtilities.theGame.dungeonMans.maxHealth);
            }

            dmGazetteer.academyProgress.SetUnlockIfNotGreater(AcademyProgressData.AcademyUnlocksEnum.PIGFARM, 1);

            base.PostCreateCleanup();
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            // Repeats the health check on load and expects the hero to be present.
            CheckMaxHealthVsPlayer(100, theGame.dungeonMans.maxHealth);

            base.PostLoadCleanup(theGame);
        }

        public override string GetBespokeTextForMouseoverTooltip()
        {
            string toolTip = "Health: ";

            // ADD CURRENTHEALTH
            toolTip += "^n" + health.ToString() + "/" + maxHealth.ToString();

            toolTip += "^n^n";

            toolTip += "Academy Piggy Savings: ";
            // Reads the same overworld variable PickupCoins writes, so the tooltip shows the full
            // banked total.
            string strPiggyCoinValue =  dmUtilities.ConvertIntToCoinString(dmGazetteer.GetMapScriptVar_Int("piggy_bank_coins", "overworld"));
            toolTip += "^n" + strPiggyCoinValue;

            toolTip += "^n^n";
            toolTip += "Look for the Piggy Bank in the Academy to spend this coin.";
            return toolTip;
        }
    }
}
