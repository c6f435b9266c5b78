/*
 * A shopkeeper whose conversations are rhymes. When the hero bumps it, a rhymed welcome dialog
 * offers three replies. ProcessDialogResponse acts on each reply according to
 * strCurrentConversation, which each dialog sets just before it is shown. One reply opens a shop
 * whose stock is rolled once from a custom loot table, plus fixed books and a lost renown weapon,
 * all with a large cost modifier. Another reply leads to a second rhyme whose answer makes the
 * Doomtalker vanish and release thirty jumping bees. Between conversations DoChatter sings a rant
 * table one line per round, sometimes dropping copper coins, then rests for a random number of
 * rounds.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class NPCDoomtalker : dmShopkeeper
    {
        /// <summary>
        /// Names the dialog now waiting for a reply, so ProcessDialogResponse knows what the reply
        /// means: greet after the welcome, bees after the angry farewell.
        /// </summary>
        private String strCurrentConversation;

        /// <summary>
        /// Rant progress for DoChatter: the table being sung, the 1-based entry to sing next, and
        /// whether a rant is under way. None of it is written to saves, since the constructor sets
        /// bDontSave.
        /// </summary>
        private String strCurrentRantTable;
        private int iCurrentRantIdx;
        private bool bCurrentlyRanting;

        public NPCDoomtalker() : base()
        {
            bDontSwapWithHero = true;
            bDontSave = true;
            bCurrentlyRanting = false;

            strChatterTable = "doomtalker";
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero gets the welcome dialog and a false return. Every other actor falls
            // back to the base encroachment rules.
            if (encroacher != theGame.dungeonMans)
            {
                return base.EncroachedBy(encroacher, theGame);
            }

            WelcomeDialog();

            return false;
        }

        private void WelcomeDialog()
        {
            dmGame theGame = dmUtilities.theGame;

            // The rhyme table supplies the body text. ProcessDialogResponse reads the three
            // replies as 0 = open the shop, 1 = leave quietly and 2 = the angry exit that leads to
            // the bees.
            dmDialogBox dialog = CreateDialogFromRhymeTable("doomtalker_dialog_intro");
            dialog.iNumResponses = 3;

            dialog.dialogResponses[0] = "Oh I bet you've got all sorts of ancient power stuffed under those dirty rags, don't you?";
            dialog.dialogResponses[1] = "Thank you, sage Doomtalker. But I have to be an... away walker? I have to stalk-er some monsters, uh, you know whatever bye.";
            dialog.dialogResponses[2] = "Crazy old mans, I got monsters to crush and dungeons to delve!";

            strCurrentConversation = "greet";

            theGame.SpawnDialog(dialog);
        }

        public override void OpenShop(dmGame theGame, dmCreature customer)
        {
            // Stock is rolled only when the shop has never been filled and holds nothing. Once
            // PrepareShopInventory sets bHasFilledWithShopInventory, reopening only lists what is
            // left.
            if (!bHasFilledWithShopInventory && IsInventoryEmpty())
                PrepareShopInventory(theGame);

            // The remaining assignments switch the game into buy-from-merchant mode with this NPC
            // as the current shopkeeper, focus on the left side of the shop window and select the
            // first item.
            theGame.FillInventoryListWithShopkeeperInventory(this);

            theGame.bShopMode = true;
            theGame.currentTransactionType = TransactionType.PlayerBuyFromMerchant;
            theGame.currentShopkeeper = this;
            theGame.bOnLeftSideOfShopWindow = true;
            theGame.iSelectedInventoryItemIndex = 0;

        }

        public override void PrepareShopInventory(dmGame theGame)
        {
            InitInventory();

            // custom table
            String strTableName = "table_doomtalker_loot";
            // 1d3+5 gives 6 to 8 rolled items. The global enchantment bonus stays at 100 for every
            // spawn until it is set back to 0 after the tales.
            int NUM_ITEMS = dmUtilities.RollDice("1d3+5");
            dmUtilities.iGlobalEnchantmentBonusPercent = 100;

            for (int i = 0; i < NUM_ITEMS; i++)
            {
                String itemToSpawn = dmUtilities.RollOnTable(strTableName);
                dmItem newItem = null;

                // Entries starting with tt skip the archetype attempt. An archetype spawn that
                // throws is swallowed. Either way a null item falls through to the table generator
                // below.
                if (!itemToSpawn.StartsWith("tt"))
                {
                    try
                    {
                        newItem = theGame.SpawnItemFromArchetype(itemToSpawn);
                    }
                    catch { }
                }

                // if archetype didn't successfully spawn the item, maybe it's a treasure table and we can roll on it
                if (newItem == null)
                {
                    newItem = dmUtilities.GenerateItemFromSpecificTable(itemToSpawn, 15, null);
                }
                
                // An entry that neither path can turn into an item is skipped, so the shop can end
                // up with fewer than NUM_ITEMS rolled goods.
                if (newItem != null)
                {
                    dmGazetteer.IdentifyMe(newItem);
                    newItem.bIsIdentified = true;
                    // 30d10000+5000000 ranges from 5,000,030 to 5,300,000. For example, thirty
                    // dice totalling 150,000 give 5,150,000.
                    newItem.iCostModifier = dmUtilities.RollDice("30d10000+5000000");
                    AddItemToInventoryList(newItem);
                }
            }

            // tales
            dmItem newTale = theGame.SpawnItemFromArchetype("item_tale_of_halloween");
            // The three fixed books are added on every fill, after the random goods and while the
            // enchantment bonus is still 100.
            AddItemToInventoryList(newTale);

            newTale = theGame.SpawnItemFromArchetype("item_tale_of_animuu");
            AddItemToInventoryList(newTale);

            newTale = theGame.SpawnItemFromArchetype("book_any_01");
            AddItemToInventoryList(newTale);

            // reset bonus
            dmUtilities.iGlobalEnchantmentBonusPercent = 0;

            // random lost renown weapon
            dmItem knifeRHandr = dmGazetteer.GetRandomLostRenownWeaponAndOptionallyAssignItToCreature(null);
            // The lost renown weapon is fetched after the bonus is back at 0. If one comes back,
            // it gets the same price roll as the other goods; otherwise nothing is added.
            if (knifeRHandr != null)
            {
                knifeRHandr.iCostModifier = dmUtilities.RollDice("30d10000+5000000");
                AddItemToInventoryList(knifeRHandr);
            }
            
            // This flag keeps OpenShop from rolling new stock, even after everything has been
            // bought.
            bHasFilledWithShopInventory = true;
        }

        public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
        {
            // Unknown conversation names and the explain state do nothing with the reply.
            switch (strCurrentConversation)
            {
                default:
                    break;
                case "greet":
                    switch (iResponseNum)
                    {
                        default:
                            break;
                        // Reply 0 opens the shop and reply 1 does nothing further. Reply 2 shows a
                        // parting rhyme with a single answer; that answer is handled under bees.
                        case 0:
                            OpenShop(theGame, theGame.dungeonMans);
                            break;
                        case 2:
                            {
                                dmDialogBox dialog = CreateDialogFromRhymeTable("doomtalker_leave_angry");
                                dialog.iNumResponses = 1;
                                dialog.dialogResponses[0] = "I knew you were crazy! Knew it. Totally called it.";

                                strCurrentConversation = "bees";
                                theGame.SpawnDialog(dialog);
                            }
                            break;
                        case 1:
                            break;
                    }
                    break;
                case "bees":
                    {
                        // The Doomtalker is removed first. A poof, a sound and a bee fountain
                        // offset 0.5 along X from its location then mark where it stood.
                        RemoveMeFromGame(theGame);

                        theGame.SpawnEmitterFromArchetype("summoning_poof");
                        dmAudio.PlayFX("poof_disappear");
                        theGame.SpawnEmitterFromArchetype("bee_fountain_emitter").SetExactLocation(new Vector2(Location.X + 0.5f, Location.Y));

                        int numBees = 30;
                        WorldTile fromTile = theGame.theCurrentLevel.GetTile(Location);
                        float time = 0.02f;
                        // Thirty bees spawn on the Doomtalker's old tile, and each jumps to a tile
                        // from FindJumpOrTossDestination, worked out from that tile, the hero's
                        // location and a range string. Indices 0 to 15 are bee_halberdiers with
                        // 1d9-4; 16 to 29 are bloodstrike_buzzers with 1d11-6. Delays start at
                        // 0.02 and grow by 0.1 per bee, so bee 29 leaves at 2.92.
                        for (int i = 0; i < numBees; ++i)
                        {
                            String beeRange = "1d9-4";
                            String beeType = "bee_halberdier";
                            if (i > 15)
                            {
                                beeRange = "1d11-6";
                                beeType = "bloodstrike_buzzer";
                            }
                            WorldTile dest = dmUtilities.FindJumpOrTossDestination(theGame.theCurrentLevel, fromTile, theGame.dungeonMans.Location, 1, beeRange);
                            dmCreature bee = (dmCreature)theGame.SpawnActorFromArchetype(beeType);
                            theGame.theCurrentLevel.AddObjectToTile(bee, fromTile);
                            theGame.PrepareDelayedMoveActorEvent(time, bee, SpecialMovementType.Jump, 12, dest.Location);

                            time += 0.1f;
                        }
                    }
                    break;

                case "explain":
                    break;
            }
        }

        private dmDialogBox CreateDialogFromRhymeTable(String strTable)
        {
            // Table entries are read 1-based, from 1 to NumberOfEntries, and each is followed by a
            // newline and a space; a two-entry table gives "A\n B\n ". The caller fills in the
            // replies and the conversation state.
            dmTable theTable = dmUtilities.GetTableIfExists(strTable);

            int iNumEntries = theTable.NumberOfEntries();
            String sDialog = "";
            for (int i = 0; i < iNumEntries; ++i)
            {
                sDialog += theTable.GetEntry(i + 1) + "\n ";
            }

            dmDialogBox dialog = new dmDialogBox();
            dialog.dialogInstigator = this;
            dialog.strDialogText = sDialog;

            return dialog;
        }

        public override void DoChatter()
        {
            dmGame theGame = dmUtilities.theGame;

            // A new rant always starts doomtalker_rant_01 at entry 1. bCurrentlyRanting stays true
            // until the last entry has been sung.
            if (!bCurrentlyRanting)
            {
                bCurrentlyRanting = true;
                iCurrentRantIdx = 1;
                strCurrentRantTable = "doomtalker_rant_01";
            }
        
            dmTable theTable = dmUtilities.GetTableIfExists(strCurrentRantTable);
            
            String strChatter = dmUtilities.GetTableEntry(strCurrentRantTable, iCurrentRantIdx);
            dmUtilities.AddStringToLog("^6" + Name + "^7 sings: ^3" + strChatter + "^7");

            // a bit of resources to bonk the presumably equipped player with
            if (dmUtilities.RandomInt() % 10 < 5)
            {
                // Remainders 0 to 4 of RandomInt() % 10 pass. The Doomtalker then hops, kicks up
                // dust and drops 1d2 copper coins on its own tile.
                JuggleMe(6);
                theGame.SpawnEmitterFromArchetype("jumping_dust_emitter").Location = Location;
                dmAudio.PlayFX("pickup_coin");

                dmCoins reward = theGame.CreateCoins("copper", "1d2");
                theGame.theCurrentLevel.AddObjectToTile(reward, Location.X, Location.Y);
            }

            // have we finished this rant
            ++iCurrentRantIdx;
            if (iCurrentRantIdx > theTable.NumberOfEntries())
            {
                // we'll give another rant somewhere down the road, a few rounds hence
                bCurrentlyRanting = false;
                iRoundsTillChatter = dmUtilities.RollDice("1d20+20");
            }
            else
            {
                iRoundsTillChatter = 1;
            }
        }
    }
}
