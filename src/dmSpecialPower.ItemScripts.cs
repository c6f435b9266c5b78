/*
 * Item and power scripts for a partial dmSpecialPower class. Each dmscript_ method receives a
 * target item or start and end locations plus the invoking actor, and applies its effect through
 * the shared dmGame from dmUtilities.theGame. Most of them report the outcome both in the
 * bScriptSucceeded field and in their return value. The Stellar Anvil script sends a chosen item
 * into a bird, portal, legendary-knife or cosmic-enchant branch. The curse, potion, sealant,
 * ham-oil and map scripts change items, inventory or status effects, and several open dialogs
 * whose later choices are handled by callbacks. GatherTargetListInBurst collects actors in a
 * square that have line of sight to a center tile, and the blood-drain and cold-damage code builds
 * on it to bleed, heal or chill the actors it gathers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        #region SCRIPT - Cosmic!
        /// <summary>
        /// Resolves one use of the Stellar Anvil on a chosen item. The checks run in a fixed order:
        /// no selection, bird egg, the weapon_vedar_gal archetype, then weapon_1h_sword_t0. Only
        /// when none of these match does the item fall through to the generic cosmic enchant.
        /// invokingActor is cast directly to dmStellarAnvil, so any other actor type throws an
        /// InvalidCastException here.
        /// </summary>
        public Object dmscript_stellaranvil(dmItem targetItem, dmActor invoker, dmActor invokingActor)
        {
            dmGame game = dmUtilities.theGame;
            dmHero dungeonMans = game.dungeonMans;
            dmStellarAnvil sa = (dmStellarAnvil)invokingActor;

            // Nothing found or no valid target selected
            if (targetItem == null)
            {
                // Cancelling with no target spends no shards. This branch shows a one-response
                // dialog, calls CancelUse and still sets bScriptSucceeded to true, so the use
                // counts as handled.
                dmDialogBox dialogBox = new dmDialogBox();
                dialogBox.dialogInstigator = invokingActor;
                dialogBox.strDialogText = "Can't make up your mind? Perhaps the time is not yet right. No power has been wasted here, the Stellar Anvil waits patiently.";
                dialogBox.iNumResponses = 1;
                dialogBox.dialogResponses[0] = "Maybe later!";
                game.SpawnDialog(dialogBox);
                sa.CancelUse();
                bScriptSucceeded = true;
                return null;
            }

            // Handle individual results here!
            dmBirdEgg bird = targetItem as dmBirdEgg;
            if (bird != null)
            {
                // A pet bird gets +2 championPointsEarned, which the dialog text calls Pluck. This
                // branch consumes exactly one shard from the anvil's orb and then cancels the use,
                // so no enchant is applied.
                bird.GetStatInfo().championPointsEarned += 2;
                dmDialogBox dialogBox = new dmDialogBox();
                dialogBox.dialogInstigator = invokingActor;
                dialogBox.strDialogText = "Cosmic power is not truly for creatures of flesh or feather and blood. However, your noble pet may still draw power from the shard, increasing its ^3Pluck^7 by 2.";
                dialogBox.iNumResponses = 1;
                dialogBox.dialogResponses[0] = "Great!";
                game.SpawnDialog(dialogBox);
                sa.myOrb.ConsumeShards(1);
                sa.CancelUse();
                dmAudio.PlayFX("cosmic_upgrade");
                dmAudio.PlayFX("poultry_excite");
                bScriptSucceeded = true;
                return null;
            }

            // Targeting this archetype removes it from the hero's inventory by archetype name
            // rather than by item reference. It then plays a burst of effects and opens a gateway
            // next to the hero. No shard is consumed in this branch.
            if (targetItem.ArchetypeName == "weapon_vedar_gal")
            {
                dungeonMans.RemoveItemFromInventory("weapon_vedar_gal");
                dmEmitter emit = game.SpawnEmitterFromArchetype("powerdrive_impact_emitter");
                emit.Location = dungeonMans.Location;
                dmAudio.PlayFX("vedar_gal_sound");
                // Adds 2000 to the camera shake time rather than setting it, so the new shake
                // stacks with any shake already running.
                game.camShakeTime += 2000.0f;
                // Sixteen extra impact emitters are scattered around the hero. Each axis gets an
                // offset of -4 plus RandomDouble times 8, and each emitter gets a start delay of
                // RandomDouble times 1.8 plus 0.2. A RandomDouble of 0.5 gives an offset of 0 and
                // a delay of 1.1 seconds.
                for (int i = 0; i < 16; i++)
                {
                    dmEmitter nextEmit = game.SpawnEmitterFromArchetype("powerdrive_impact_emitter");
                    nextEmit.SetExactLocation(new Vector2(dungeonMans.Location.X - 4f + (float)(dmUtilities.RandomDouble() * 8), 
                        dungeonMans.Location.Y - 4f + (float)(dmUtilities.RandomDouble() * 8)));
                    nextEmit.SetStartDelay(((float)dmUtilities.RandomDouble() * 1.8f) + 0.2f);
                }
                // The gateway goes on a clear tile adjacent to the hero.
                // dmGazetteer.bFiniteDungeonPortalCreated records in static state that the portal
                // has been made.
                LocValue newLoc = game.theCurrentLevel.FindClearSpaceAdjacentTo(dungeonMans.Location, false, true);
                dmGateway gate = (dmGateway)game.SpawnActorFromArchetype("gateway_to_finite_dungeon");
                game.theCurrentLevel.AddObjectToTile(gate, newLoc.X, newLoc.Y);
                dmGazetteer.bFiniteDungeonPortalCreated = true;

                dmDialogBox dialogBox = new dmDialogBox();
                dialogBox.dialogInstigator = invokingActor;
                dialogBox.bUseInstigatorSpriteList = true;
                dialogBox.instigatorSprites.Add(game.theRenderer.GetSpriteByName("vedar_gal_sprite"));
                dialogBox.strDialogText = "There is a furious explosion of energy as you-- against all better judgement-- attempt to add ^SC^+o^+s^-m^-i^-c^7 power to an ^9Anticosmic^7 weapon! A hole is torn in reality, ";
                dialogBox.strDialogText += "and the terrible ^9Bringer of the End^7 is pulled screaming into a whirling indigo abyss! ^9'YoU HAvE ONlY DAMNEd YOUrSeLF, DUNgEOnMANS! ThIS CHAnGES nOTHING! ";
                dialogBox.strDialogText += "I WiLL GRoW AEONS BEyOND yOUR COmPREhENSION OF STReMF AnD I wILL FoLD THE CoSMOS INtO RUiN!^7";
                dialogBox.iNumResponses = 1;
                dialogBox.dialogResponses[0] = "I should have expected that. I just really thought that axe would be sick with a Cosmic enchant. Hmm.";
                // The dialog is queued with a 2.5 second delay instead of being spawned at once,
                // so it appears after the explosion effects above have been started.
                game.PrepareDelayedDialogBox(dialogBox,2.5f);
                sa.CancelUse();
                bScriptSucceeded = true;
                return null;
            }

            // Legendary weapons (only knife is handled here!)
            if (targetItem.ArchetypeName == "weapon_1h_sword_t0")
            {
                // For the knife, the upgrade needs at least two shards in the orb. This script
                // checks the count but does not consume any shards itself in either outcome.
                dmDialogBox dialogBox = new dmDialogBox();
                dialogBox.dialogInstigator = invokingActor;

                // Require two to continue...
                if (sa.myOrb.GetContainedShards() >= 2)
                {
                    // If the knife is equipped, it is first taken out of whichever hand slot holds
                    // it, with the right hand checked before the left. It is then removed from the
                    // inventory by reference.
                    if (targetItem.bEquipped && dungeonMans.GetItemForSlot(ESlot.ES_RightHand) == targetItem)
                    {
                        dungeonMans.RemoveItemFromSlot(ESlot.ES_RightHand, game, true, false, false);
                    }
                    else if (targetItem.bEquipped && dungeonMans.GetItemForSlot(ESlot.ES_LeftHand) == targetItem)
                    {
                        dungeonMans.RemoveItemFromSlot(ESlot.ES_LeftHand, game, true, false, false);
                    }
                    dungeonMans.RemoveItemFromInventory(targetItem);
                    dialogBox.strDialogText = "You are surrounded by a sudden whirl of blinding energy! Yesterday's Knife, humble implement of scrobold doom, has ascended now into its true purpose. ";
                    dialogBox.strDialogText += "You feel as if many eyes are upon you, not judging, but proud. Great champions of ages past are pleased by this. Voices echo in myriad tongues, but the message is clear: ";
                    dialogBox.strDialogText += "\n \n ^3'You who brings the blade of history into the conflict of now, how would you command this power?'^7 ";
                    dialogBox.strDialogText += "\n \n Decide now, or the power will be lost!"; 
                    // The four responses are listed in index order 0 to 3: one-handed weapon,
                    // two-handed weapon, bow, staff.
                    dialogBox.iNumResponses = 4;
                    dialogBox.dialogResponses[0] = "Let my foes feel the sting of my ^3one-handed weapon!^7";
                    dialogBox.dialogResponses[1] = "I'll rule the battlefield with a ^3two-handed weapon!^7";
                    dialogBox.dialogResponses[2] = "I'll rain destruction upon any villain with ^3a mighty bow!^7";
                    dialogBox.dialogResponses[3] = "Give me ^3a wizard staff,^7 and woe betide any who dare to cross me.";
                    game.SpawnDialog(dialogBox);
                    // Unlike the other anvil branches, this one does not cancel the use. It tells
                    // the anvil to prepare the legendary weapon instead.
                    sa.PrepareToBestowLegendaryWeapon();
                    bScriptSucceeded = true;
                    return null;
                }
                else
                {
                    // With fewer than two shards the anvil reports that it needs more power,
                    // cancels the use and consumes nothing.
                    dialogBox.strDialogText = "The Anvil begins to shed a brilliant light, as all the stars therein grow brighter and brighter. But, after a moment, this energy begins to fade. ";
                    dialogBox.strDialogText = "\n You've discovered something fantastic, but it appears you'll need more power. Fortunately, none of the shards were consumed by this.";
                    dialogBox.iNumResponses = 1;
                    dialogBox.dialogResponses[0] = "More power, alright.";
                    game.SpawnDialog(dialogBox);
                    sa.CancelUse();
                    bScriptSucceeded = true;
                    return null;
                }
            }

            // An item that already carries a modifier whose archetype name contains cosmic or
            // legendary is fortified instead of enchanted. Each such modifier raises
            // iMagicPlusToItem by 1, logs a message and consumes one shard. An item with two
            // matching modifiers therefore gains +2 and costs two shards.
            bool magicAdded = false;
            foreach (dmMagicModifier modifier in targetItem.magicModifiers)
            {
                if (modifier.ArchetypeName.Contains("cosmic") || modifier.ArchetypeName.Contains("legendary"))
                {                    
                    targetItem.iMagicPlusToItem++;
                    game.AddStringToLog("That item already courses with Cosmic power! The Starshard glows, fortifying what power already exists, and the item grows into a ^5" + 
                        targetItem.GetName() + "^7!",null);
                    dmAudio.PlayFX("buff_weapon");
                    magicAdded = true;
                    sa.myOrb.ConsumeShards(1);
                }
            }
            // Otherwise the cosmic enchant archetype is picked by item type. The tests run in
            // order ring, armor, wizard staff, ranged weapon, and the first match wins. Anything
            // else gets the melee weapon enchant.
            if (!magicAdded)
            { 
                string stToUse = "";
                if (targetItem is dmRing)
                {
                    stToUse = "mm_cosmic_ring";
                }
                else if (targetItem is dmArmor)
                {
                    stToUse = "mm_cosmic_armor";
                }
                else if(targetItem is dmWizardStaff)
                {
                    stToUse = "mm_cosmic_staff";
                }
                else if (targetItem is dmRangedWeapon)
                {
                    stToUse = "mm_cosmic_bow";
                }
                else
                {
                    stToUse = "mm_cosmic_weapon";
                }

                // One shard is consumed before the enchant archetype is fetched from game system
                // data and added to the item. The item is then marked identified.
                sa.myOrb.ConsumeShards(1);
                dmMagicModifier enchant = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(stToUse);
                targetItem.AddEnchantment(enchant);
                targetItem.bIsIdentified = true;
                // Raises the item's plus to at least 7 without lowering a higher value: a +3 item
                // becomes +7, while a +9 item stays +9.
                targetItem.iMagicPlusToItem = 7 > targetItem.iMagicPlusToItem ? 7 : targetItem.iMagicPlusToItem;
                game.AddStringToLog("The Kings of antiquity bestow the blessing of the stars upon your ^5" + targetItem.GetName() + "^7!", null);
                game.AddStringToLog("It is not the mighty blade of history, but it will do for now.", null);
                dmAudio.PlayFX("cosmic_upgrade");
            }
            // Both the fortify path and the enchant path end by dirtying the hero's battle cache
            // and requesting a recalculation, so the changed item's stats are recomputed.
            dungeonMans.DirtyBattleCache();
            dungeonMans.RequestBattleCacheRecalcIfNecessary();
            return null;
        }
        #endregion

        #region SCRIPT - Bruh
        /// <summary>
        /// Curses one piece of equipment with a random bad prefix. It fills the game's shared
        /// displayInventoryList with dmEquippable items and picks from that list, so the list's
        /// contents at this moment decide the candidates.
        /// </summary>
        public object dmscript_curse_gear(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;

            game.FillInventoryListWithItems(typeof(dmEquippable), false);
            // With no equippable items, the reader is punished instead. If the invoker is the
            // hero, health is set to 1 and a red power-down effect plays at the hero's location.
            if (game.displayInventoryList.Count <= 0)
            {
                // Lose because you have no equipment
                game.AddStringToLog(invoker.Name + " read a ^1Scroll of Curse Gear^7 with nothing in [his] inventory. This kills the " + invoker.Name, game.dungeonMans);
                if (invoker == game.dungeonMans)
                {
                    game.dungeonMans.health = 1;
                }
                dmEmitter emit = game.SpawnEmitterFromArchetype("power_down_emitter");
                emit.Location = game.dungeonMans.Location;
                emit.ModifyVFXColors(Color.Red, Color.Red);
                dmAudio.PlayFX("debuff_generic");
                bScriptSucceeded = true;
                return null;
            }

            // Picks a random entry as RandomInt modulo the list count, then rerolls while the pick
            // is unequipped, for at most 100 rerolls. After that the last pick is cursed even if
            // it is not equipped. For example, with 4 items and a RandomInt of 10, index 10 % 4 =
            // 2 is chosen.
            int loops = 0;
            int possibility = dmUtilities.RandomInt() % game.displayInventoryList.Count;
            dmItem chosenItem = game.displayInventoryList[possibility].myItem;

            while (loops < 100 && !chosenItem.bEquipped)
            {
                loops++;
                possibility = dmUtilities.RandomInt() % game.displayInventoryList.Count;
                chosenItem = game.displayInventoryList[possibility].myItem;
            }

            game.AddStringToLog(invoker.Name + "'s " + chosenItem.Name + " ^1glows with dark energy,^7... whoops!", null);
            // Armor rolls on the armor bad-prefix table, and every other equippable uses the
            // weapon table.
            string tableToUse = "tt_generic_bad_prefixes_weapons_01";
            if (chosenItem is dmArmor)
            {
                tableToUse = "tt_generic_bad_prefixes_armor_01";
            }

            // The value rolled from the table is used as the archetype name of a dmMagicModifier.
            // That modifier is added as an enchantment and the item is marked identified.
            dmTreasureTable table = (dmTreasureTable)dmUtilities.GetTableIfExists(tableToUse);
            string toUse = table.RollOnTable(0);
            dmMagicModifier enchant = (dmMagicModifier)dmUtilities.theGame.GetGameSystemDataArchetype(toUse);
            chosenItem.AddEnchantment(enchant);
            chosenItem.bIsIdentified = true;

            dmEmitter emit2 = game.SpawnEmitterFromArchetype("power_down_emitter");
            emit2.Location = game.dungeonMans.Location;
            emit2.ModifyVFXColors(Color.Red, Color.Red);
            dmAudio.PlayFX("debuff_generic");
            bScriptSucceeded = true;
            return null;
        }

        /// <summary>
        /// Removes every status effect on the target that has a recurring-damage modifier whose
        /// damage type flag shares a bit with flag. Matches are gathered first and removed in a
        /// second loop, because removing from target.statusEffects during the foreach would change
        /// the collection being enumerated.
        /// </summary>
        public void RemoveRecurringDamageStatusEffectsBasedOnFlag(dmCreature target, DamageTypes flag)
        {
            List<dmStatusEffect> fxToBeCured = new List<dmStatusEffect>();
            foreach (dmStatusEffect statfx in target.statusEffects)
            {
                // cure all recurring damage of the given type
                if (statfx.RecurringDamage != null && statfx.RecurringDamage.Count > 0)
                {
                    foreach (dmDamageModifier dmg in statfx.RecurringDamage)
                    {
                        // The bitwise AND test treats the damage types as flags, so a modifier
                        // whose flag combines several types matches a request for any one of those
                        // types.
                        if ((dmg.damageTypeFlag & flag) > 0)
                        {
                            fxToBeCured.Add(statfx);
                        }
                    }
                }
            }

            foreach (dmStatusEffect cFX in fxToBeCured)
            {
                target.RemoveStatusEffect(cFX);
            }
        }

        /// <summary>
        /// The four potion scripts share one pattern. bScriptSucceeded starts false, a non-creature
        /// invoker returns false, and on success both the field and the return value are true. This
        /// potion removes bleed effects first and then adds the potion_prevent_bleed status.
        /// </summary>
        public object dmscript_potion_prevent_bleeding(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmCreature target = invoker as dmCreature;
            if (target == null)
            {
                return false;
            }

            // cure all bleeds
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_BLEED);

            // add new bleed-prevention
            target.AddNewStatusEffect("potion_prevent_bleed", target);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Follows the same flow as the bleed-prevention potion, but uses the poison flag and the
        /// potion_prevent_poison status.
        /// </summary>
        public object dmscript_potion_prevent_poison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmCreature target = invoker as dmCreature;
            if (target == null)
            {
                return false;
            }

            // cure all poisons
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_POISON);

            // add new poison-prevention
            target.AddNewStatusEffect("potion_prevent_poison", target);
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Cures bleeds, then heals by 4 times GetScienceEffectIncrease, truncated to an int. A
        /// multiplier of 1.5 heals 6 health, and a multiplier of 0.2 heals 0.
        /// </summary>
        public object dmscript_potion_stop_bleeding(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmCreature target = invoker as dmCreature;
            if (target == null)
            {
                return false;
            }

            // cure all bleeds
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_BLEED);
            target.GiveHealth((int)(target.GetScienceEffectIncrease() * 4.0f), false);
            dmUtilities.theGame.AddStringToLog("^3" + target.Name + "^7 closes up any open wounds.", target);

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Poison counterpart of the stop-bleeding potion, with the same order of curing first and
        /// then healing by 4 times the science increase.
        /// </summary>
        public object dmscript_potion_stop_poison(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmCreature target = invoker as dmCreature;
            if (target == null)
            {
                return false;
            }

            // cure all poisons
            RemoveRecurringDamageStatusEffectsBasedOnFlag(target, DamageTypes.DMG_POISON);
            target.GiveHealth((int)(target.GetScienceEffectIncrease() * 4.0f),false);
            dmUtilities.theGame.AddStringToLog("^3" + target.Name + "^7 flushes all the poison out of [his] system.", target);

            bScriptSucceeded = true;
            return true;
        }
        #endregion

        #region SCRIPT - Adventure Map Disenchanting
        /// <summary>
        /// Breaks an adventure map down into cartography fragments. A missing target or a non-map
        /// target plays a failure sound and returns true without changing bScriptSucceeded.
        /// </summary>
        public object dmscript_disenchant_map(dmItem targetItem, dmActor invoker, dmActor unusedActor)
        {
            dmHero hero = dmUtilities.theGame.dungeonMans;
            if (targetItem == null || !(targetItem is dmAdventureMap))
            {
                dmAudio.PlayUIFX("ui_failure");
                return true;
            }
            dmAdventureMap targetMap = targetItem as dmAdventureMap;

            // The fragment count is rolled by item tier using dice strings. Tier 2 gives 2 to 3,
            // tier 3 gives 4 to 6, tier 4 gives 6 to 8 and tier 5 gives 9 to 12. Any other tier
            // rolls the fixed string 1.
            string toRoll = "1";
            switch (targetMap.GetItemTier())
            {
                case 2: { toRoll = "1d2+1"; } break;
                case 3: { toRoll = "1d3+3"; } break;
                case 4: { toRoll = "1d3+5"; } break;
                case 5: { toRoll = "1d4+8"; } break;
                default: break;
            }
            int iResult = dmUtilities.RollDice(toRoll);
            // The reward string is set before the fragments are added and the map is removed. A
            // roll of 5 shows +5 followed by the word Fragment as pluralized by Pluralize.
            dmCartographyDesk.SetDisassemblyRewardString("+" + iResult.ToString() + " " + dmUtilities.Pluralize("Fragment",iResult));
            dmCartographyDesk.AddFragments(iResult);
            hero.RemoveItemFromInventory(targetMap);
            dmAudio.PlayUIFX("pickup_papers");
            bScriptSucceeded = true;
            return true;
        }
        #endregion

        #region SCRIPT - Making an Enchant for the Starshard Collector
        /// <summary>
        /// Opens a five-choice dialog for the weapon class of the enchant. The choice is handled
        /// later by dmItemScripts.Dialog_SelectLegendaryWardenEnchant, and this script itself gives
        /// no item.
        /// </summary>
        public object dmscript_create_legendary_warden_enchant(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            string dmTEXT = "Through dilligent and expensive research, you have pieced together a formula that awakens ancient rituals of battle. ";
            dmTEXT += " The weave and wend of Cyriro is ever shifting, and the equations here will no longer balance correctly once the result is derived. ^3You have but one variable to apply: what type of weapon will you enchant?^7";
            dmTEXT += " \n \n ";
            dmTEXT += "Each class of enchantment is unique and suited to a given weapon's fighting style, and thus may only be applied to that type of weapon. Choose one from below and you will receive a scroll to use on your desired weapon.";

            dmDialogBox dBox = new dmDialogBox(invoker, dmTEXT);
            dBox.iNumResponses = 5;
            // dialogResponses is replaced with a new five-element array, so indexes 0 to 4 exist
            // for the five options.
            dBox.dialogResponses = new string[5];
            dBox.dialogResponses[0] = "One handed swords, axes, and hammers.";
            dBox.dialogResponses[1] = "Two handed swords, axes, and hammers.";
            dBox.dialogResponses[2] = "Bows.";
            dBox.dialogResponses[3] = "Polearms.";
            dBox.dialogResponses[4] = "Wizard Staves.";
            dBox.onReceiveInput = dmItemScripts.Dialog_SelectLegendaryWardenEnchant;
            game.SpawnDialog(dBox);
            
            // Adds 100 to the hero's current AP after the dialog has been spawned.
            game.dungeonMans.iCurrentAP += 100;
            bScriptSucceeded = true;
            return true;
        }
        #endregion

        #region SCRIPT - Enchant Removal
        /// <summary>
        /// Lets the player pick one enchantment on the target item to strip and seal. It builds a
        /// list of distinct displayable enchant names together with their archetypes and lists the
        /// enchants already sealed. The choice goes to dmItemScripts.Dialog_SelectEnchantToSeal,
        /// and the item is passed on through its id.
        /// </summary>
        public object dmscript_salfords_sealant(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame game = dmUtilities.theGame;
            dmHero dungeonMans = game.dungeonMans;
            bScriptSucceeded = false;
            if (targetItem == null)
            {
                return false;
            }

            // Sealed list
            List<string> sealedResponses = new List<string>();

            // enchant response lists
            List<string> enchResponses = new List<string>();
            List<String> enchArchetypes = new List<string>();

            // Names come from GetNameAndDescription. Empty names, repeated names and the literal
            // names null, dmMagicModifier and Baller are skipped. enchResponses and enchArchetypes
            // are appended together, so index i in one matches index i in the other.
            for(int i = 0; i < targetItem.magicModifiers.Count; i++)
            {
                string testName = "";
                string ignoredString = "";
                targetItem.magicModifiers[i].GetNameAndDescription(ref testName,ref ignoredString,true);
                if (!String.IsNullOrEmpty(testName) && !enchResponses.Contains(testName) && testName != "null" && testName != "dmMagicModifier" && testName != "Baller")
                {
                    enchResponses.Add(testName);
                    enchArchetypes.Add(targetItem.magicModifiers[i].ArchetypeName);
                }
            }
            // With nothing eligible, the use is refunded. The script plays a failure sound,
            // flashes the targeting icon's error for 0.5 seconds if one exists, shows an
            // explanatory dialog, and adds a fresh scroll_salfords_sealant to the hero's inventory
            // before returning false.
            if (enchResponses.Count < 1 )
            {
                dmAudio.PlayUIFX("ui_failure");
                if (game.targetingIcon != null)
                {
                    game.targetingIcon.fErrorTime = 0.5f;
                }
                dmDialogBox dialog = new dmDialogBox(invoker, "That item has no enchantments eligible for sealing.");
                dialog.iNumResponses = 1;
                dialog.dialogResponses[0] = "Wow, really?";
                game.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                dialog.bUseSmallBox = true;
                dialog.bUseInstigatorSpriteList = true;
                dialog.instigatorSprites.Add(targetItem.sprite);
                game.SpawnDialog(dialog);
                dmItem newScroll = game.SpawnItemFromArchetype("scroll_salfords_sealant");
                dungeonMans.AddItemToInventoryList(newScroll);
                
                bScriptSucceeded = false;
                return false;
            }

            // Copies the item's sealed modifier strings, which the prompt lists comma-separated
            // when there are any. The delimiter starts empty, so two entries A and B read Sealed:
            // A, B.
            for (int i = 0; i < targetItem.sealedMagicMods.Count; i++)
            {
                sealedResponses.Add(targetItem.sealedMagicMods[i]);
            }

            string dmagTXT = "The power of ^3Salford's Sealant^7 will strip " + targetItem.GetName() + "^7 of one enchantment, then ^3Seal^7 it away, preventing it from ever being applied to the item again.";
            if (sealedResponses.Count > 0)
            {
                dmagTXT += " \n \n ";
                dmagTXT += "^1Sealed: ^7";
                string delim = "";
                foreach (string sval in sealedResponses)
                {
                    dmagTXT += (delim + sval);
                    delim = ", ";
                }
            }
            dmagTXT += " \n \n Select an enchant to seal away forever!";
            
            dmDialogBox dBox = new dmDialogBox(invoker, dmagTXT);
            dBox.bUseInstigatorSpriteList = true;
            dBox.instigatorSprites.Add(targetItem.sprite);
            // Response 0 is the cancel option, so enchant i-1 sits at response i.
            // strAdditionalResponseData holds the archetype name at the same index and leaves
            // index 0 unset. With 3 eligible enchants the dialog has 4 responses.
            dBox.iNumResponses = enchResponses.Count + 1;
            dBox.dialogResponses = new string[dBox.iNumResponses];
            dBox.strAdditionalResponseData = new String[dBox.iNumResponses];
            dBox.dialogResponses[0] = "Do nothing, I've changed my mind.";
            for (int i = 1; i < dBox.iNumResponses; i++)
            {
                dBox.dialogResponses[i] = "^7" + enchResponses[i - 1];
                dBox.strAdditionalResponseData[i] = enchArchetypes[i - 1];
            }
            // Stores the target item's m_id on the hero under sealant_target before the dialog is
            // spawned. The dialog itself carries only display text and archetype names, not the
            // item.
            dmUtilities.theGame.dungeonMans.SetScriptVar_Int("sealant_target",targetItem.m_id,dmScriptVar.EVarFlags_Action.action_none);
            dBox.onReceiveInput = dmItemScripts.Dialog_SelectEnchantToSeal;
            dmUtilities.theGame.SpawnDialog(dBox);

            bScriptSucceeded = true;
            return true;
        }
        #endregion

        #region Ham Oil
        /// <summary>
        /// Sets bHamOilApplied on any non-null target. If the target is a bird egg and the hero has
        /// an active pet, the pet gains a temporary dinosaur status and a dialog opens whose input
        /// runs AfterBirdEatsHamOil. Any other item only gets a pig-shield emitter at the hero. A
        /// bird egg with no active pet gets the flag and nothing else.
        /// </summary>
        public Object dmscript_apply_ham_oil(dmItem targetItem, dmActor invoker, dmItem invokingItem)
        {
            dmGame game = dmUtilities.theGame;
            dmHero dungeonMans = game.dungeonMans;
            bScriptSucceeded = false;
            if (targetItem == null)
            {
                return false;
            }

            targetItem.bHamOilApplied = true;
            dmBirdEgg bird = targetItem as dmBirdEgg;
            if (bird != null)
            {
                dmPetBird petBird = dungeonMans.GetActivePet();
                if (petBird != null)
                {
                    // ROAH, GRR.
                    System.Text.StringBuilder strDal = new System.Text.StringBuilder();
                    strDal.Append("You take a jar of ^3Ham Oil^7, designed to protect weapons and armor from the rigors of ");
                    strDal.Append("cutting edge Blacksmithing, and feed it to your bird, ^3");
                    strDal.Append(bird.BirdName);
                    strDal.Append("^7. What's the worst that could happen? ^n^n");
                    strDal.Append("The delicious taste of raw, unprocessed, probably virulent Ham Oil is what birds crave, it seems. ^3");
                    strDal.Append(bird.BirdName);
                    strDal.Append("^7 devours the entire jar, even the glass, and roars with feathery bloodlust, possessed by the fury ");
                    strDal.Append("of its ancient Dinosaur ancestors, thousands of generations prior. ");
                    strDal.Append("This transformation is temporary yet fierce.");
                    // The status effect is added while the dialog text is still being built, so
                    // the transformation starts before the dialog is spawned.
                    petBird.AddNewStatusEffect("bird_dino_transformation", dungeonMans);

                    dmDialogBox db = new dmDialogBox();
                    db.strDialogText = strDal.ToString();
                    db.strName = "The Little Dinosaur In All Of Them";
                    db.dialogInstigator = dungeonMans;
                    db.bUseInstigatorSpriteList = true;
                    db.instigatorSprites.Add(game.theRenderer.GetSpriteByName("bird_dinosaur_sprite"));
                    // Writes dialogResponses[0] without allocating a new array, relying on the
                    // default dmDialogBox array in the same way as the other one-response dialogs
                    // in this class.
                    db.dialogResponses[0] = "Just... just what I expected, yes.";
                    db.iNumResponses = 1;
                    db.onReceiveInput = AfterBirdEatsHamOil;
                    game.SpawnDialog(db);
                }
            }
            else
            { 
                dmEmitter emit = game.SpawnEmitterFromArchetype("emitter_pig_shield");
                emit.Location = dungeonMans.Location;
            }

            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Dialog callback for the ham-oil dialog. It looks up the active pet again instead of
        /// keeping a reference, then plays a shout, a roar, 16 feather gibs and a juggle at the
        /// pet's location. Both arguments are ignored.
        /// </summary>
        private void AfterBirdEatsHamOil(int arg1, dmDialogBox arg2)
        {
            dmPetBird petBird = dmUtilities.theGame.dungeonMans.GetActivePet();
            if (petBird != null)
            {
                dmUtilities.PlayShoutEffect((Vector2)petBird.Location);
                dmAudio.PlayFX("lion_roar");
                dmUtilities.SpawnGibs("feather_gibs", (Vector2)petBird.Location, Vector2.Zero, 16);
                petBird.JuggleMe(6.0f, true);
            }
        }
        #endregion SCRIPT - Ham Oil

        #region Global_Burst_Target_Gatherer
        /// <summary>
        /// Convenience overload that centers the burst on the burster's own location.
        /// </summary>
        public static List<dmActor> GatherTargetListInBurst(dmCreature burster, int iBurstRadius, bool bTargetFriendlies, bool bTargetSelf)
        {
            return GatherTargetListInBurst(burster, burster.Location, iBurstRadius, bTargetFriendlies, bTargetSelf);
        }

        // For Cast
        public static List<dmActor> GatherTargetListInBurst(dmCreature burster, LocValue burstLocation, int iBurstRadius, 
            bool bTargetFriendlies, bool bTargetSelf)
        {
            // Scans every tile in the square from the center minus the radius to the center plus
            // the radius on both axes. A radius of 2 checks a 5 by 5 block of 25 tiles, corners
            // included. A tile counts only if it exists and has line of sight from the center
            // tile.
            dmGame game = dmUtilities.theGame;
            int iCenterX = burstLocation.X;
            int iCenterY = burstLocation.Y;
            WorldTile testTile = null;
            wgWorldData pCurrentLevel = game.theCurrentLevel;

            List<dmActor> burstTargets = new List<dmActor>();
            WorldTile centerTile = pCurrentLevel.GetTile(burstLocation);

            for (int x = iCenterX - iBurstRadius; x <= iCenterX + iBurstRadius; x++)
            {
                for (int y = iCenterY - iBurstRadius; y <= iCenterY + iBurstRadius; y++)
                {
                    testTile = pCurrentLevel.GetTile(x, y);
                    //   If tile exists
                    //      If line of sight between the targets
                    if (testTile != null && pCurrentLevel.LineOfSightBetween(centerTile,testTile))
                    {
                        //   For each object in tile
                        //      Found a creature?  Scrobold warrior, for instance?
                        //          Add creature to list of burst targets
                        foreach (dmObject obj in testTile.ContainedObjects())
                        {
                            // The burster is skipped unless bTargetSelf is set. A creature is kept
                            // unless it is a friend of the burster's allegiance while
                            // bTargetFriendlies is false. Any other actor is kept only if
                            // CanBeTargetedAndDamagedByHero returns true, whatever the friendly
                            // flag. Objects that are not actors are ignored.
                            if (bTargetSelf || obj != burster)
                            { 
                                if (obj is dmCreature)
                                {
                                    dmCreature dmc = (dmCreature)obj;
                                    if (bTargetFriendlies || !dmc.IsFriendOf(burster.strMyAllegiance))
                                    {
                                        burstTargets.Add(dmc);
                                    }
                                }
                                else if (obj is dmActor)
                                {
                                    dmActor actr = (dmActor)obj;
                                    if (actr.CanBeTargetedAndDamagedByHero())
                                    {
                                        burstTargets.Add(actr);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return burstTargets;
        }
        #endregion

        #region Redistribution of Health, Blood Futures, and Volatile Liquidity

        /// <summary>
        /// Drains blood from creatures within a radius equal to the caster's current Deadpulses,
        /// then spends all of them. Living victims take a bleed attack, and their HP loss is summed
        /// into the stolen total. Each undead victim instead gains healthDrained, which is
        /// subtracted from that total. A positive total heals the caster; otherwise the caster
        /// takes the negated total as typeless damage. The next phase is then delayed by the
        /// accumulated effect time.
        /// </summary>
        public Object dmscript_redistribution_of_health(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature self = (dmCreature)invoker;
            int burstRadius = self.GetDeadpulses();
            List<dmActor> burstTargets = GatherTargetListInBurst(self, burstRadius, true, false);

            // Non-creature actors are dropped from the burst. If no creatures remain, the script
            // fails with a shake and a log message before any Deadpulses are spent.
            burstTargets.RemoveAll((dmActor t) => { return !(t is dmCreature); }); //don't include non-creatures

            if (burstTargets.Count == 0)
            {
                dmAudio.PlayUIFX("ui_failure");
                self.fActorShake += 0.5f;
                game.AddStringToLog("^1There are no targets available to drain bloods from!", null);
                bScriptSucceeded = false;
                return false;
            }

            dmDamageModifier drainMod = new dmDamageModifier(DamageTypes.DMG_BLEED);
            // The drain amount is the glory damage bonus plus that bonus times the science
            // increase, then divided by 5 with truncation. A bonus of 20 and an increase of 0.5
            // give 20 + 10 = 30, then 6, which is applied as +6 added bleed damage.
            int healthDrained = self.GetGloryDamageBonus();
            healthDrained += (int)(healthDrained * self.GetScienceEffectIncrease());
            healthDrained /= 5;
            drainMod.strAddedDamage += "+" + healthDrained.ToString();

            // sort based on distance to be applied
            burstTargets.Sort(dmUtilities.SortByFlatDistanceFromPlayer);

            // gather undead targets up front
            List<dmCreature> undeadTargets = new List<dmCreature>();
            // Undead victims are collected in sorted order before any attack is made, so they can
            // be handled in a separate pass after the living victims.
            for (int i = 0; i < burstTargets.Count; i++)
            {

                dmCreature test = burstTargets[i] as dmCreature;
                if (test.tags.Contains("undead"))
                {
                    undeadTargets.Add(test);
                }
            }

            // timeStep staggers the effects by 0.04 seconds per target. The third living victim's
            // drain emitter starts at 0.08 and its juggle at 0.12.
            float timeStep = 0.0f;
            int totalStolenHealth = 0;
            // successful bleeds
            for (int i = 0; i < burstTargets.Count; i++)
            {
                dmCreature victim = (dmCreature)burstTargets[i];
                dmCreature attacker = self;

                if (!victim.tags.Contains("undead"))
                {
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = attacker;
                    record.defenderActor = victim;

                    dmEmitter bloodDrain = game.SpawnEmitterFromArchetype("blood_drain_emitter");
                    bloodDrain.Location = victim.Location;
                    bloodDrain.endLocation = (Vector2)attacker.Location;
                    bloodDrain.SetStartDelay(timeStep);
                    bloodDrain.endEmitters.Add("blood_drink_emitter");
                    timeStep += 0.04f;


                    // The attack is a spell that carries drainMod. After DeliverPayload, the
                    // record's iFinalHPLossToDefender is added to the stolen total, and the victim
                    // also receives the science_and_weapon_based_bleed status.
                    dmUtilities.CreatureVsCreatureAttack(attacker, victim, record,
                        true, null, this, DamageTypes.DMG_SPELL, drainMod);

                    game.PrepareDelayedJuggle(victim, 3.0f, "blood_impact_emitter", timeStep);

                    record.DeliverPayload(game);
                    int bloodLossOnFailure = record.iFinalHPLossToDefender;
                    totalStolenHealth += bloodLossOnFailure;

                    victim.AddNewStatusEffect("science_and_weapon_based_bleed", self);
                }
            }

            // A half-second gap separates the living drains from the undead ones.
            timeStep += 0.5f;

            // unsuccessful bleeds (undead)
            for (int i = 0; i < undeadTargets.Count; i++)
            {
                dmCreature attacker = self;
                dmCreature victim = undeadTargets[i];

                // For undead victims the drain emitter runs from the caster to the victim, the
                // reverse of the living case.
                dmEmitter bloodDrain = game.SpawnEmitterFromArchetype("blood_drain_emitter");
                bloodDrain.Location = attacker.Location;
                bloodDrain.endLocation = (Vector2)victim.Location;
                bloodDrain.SetStartDelay(timeStep);
                bloodDrain.endEmitters.Add("blood_drink_emitter");
                timeStep += 0.04f;


                // Each undead victim heals by healthDrained, and the same amount is subtracted
                // from the total. If living victims lose 5 and 4 and one undead victim gets 6, the
                // total is 3 and the caster heals 3. With two undead victims the total is -3 and
                // the caster takes 3 damage.
                victim.GiveHealth(healthDrained);
                totalStolenHealth -= healthDrained;
                game.AddStringToLog("^3" + attacker.Name + "^7 kindly surrenders ^1" + healthDrained.ToString() + "^7 health to the undead ^3" + victim.Name + "^7.", null);
            }

            if (totalStolenHealth > 0)
            {
                self.GiveHealth(totalStolenHealth);
            }
            else
            {
                self.TakeDamage(new DamageData((totalStolenHealth * -1), DamageTypes.DMG_TYPELESS), self);
                self.JuggleMe(4.0f, true);
                for (int i = 0; i < 5; i++)
                {
                    dmEmitter splatEmit2 = game.SpawnEmitterFromArchetype("blood_impact_emitter");
                    splatEmit2.SetAnchorActor(self);
                    splatEmit2.SetStartDelay(i * 0.2f);
                }
            }

            // All Deadpulses are consumed once the drain has been resolved, whichever way the
            // total came out.
            self.ConsumeAllDeadpulses();

            // handle delay
            game.DelayNextPhaseForSeconds(timeStep);
            
            bScriptSucceeded = true;
            return true;
        }

        /// <summary>
        /// Pays 30 percent of max health, truncated, as typeless self-damage, so 57 max health
        /// costs 17. If that kills the creature, the script logs the death and returns without the
        /// regeneration status. Otherwise status_effect_blood_futures_regen is added.
        /// </summary>
        public object dmscript_blood_futures(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature self = (dmCreature)invoker;
            dmGame game = dmUtilities.theGame;
            int damageToTake = (int)(self.maxHealth * 0.3f);

            self.TakeDamage(new DamageData(damageToTake, DamageTypes.DMG_TYPELESS), self);
            game.AddStringToLog("^7" + self.Name + " invests " + damageToTake.ToString() + " health into ^1Blood Futures^1", null);

            if (self.bKilledAndNeedToHandleDeadEvent)
            {
                game.AppendStringToLog("... looks like the market has crashed!");
                game.AddStringToLog("^1" + self.Name + " dies foolishly, another victim of the Terrible Secrets of Necromansy.", null);
                return true;
            }

            self.AddNewStatusEffect("status_effect_blood_futures_regen", self);

            return true;
        }

        /// <summary>
        /// Each call spends one Deadpulse to heal 10 percent of max health, truncated, so 57 max
        /// health gives 5. With no Deadpulses it only logs a message, and it returns true in both
        /// cases.
        /// </summary>
        public object dmscript_blood_futures_returns(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmCreature self = (dmCreature)invoker;
            dmGame game = dmUtilities.theGame;

            if (self.GetDeadpulses() > 0)
            {
                self.ChangeDeadpulses(-1);
                int healthToGive = (int)(self.maxHealth * 0.1f);
                game.AddStringToLog("^7" + self.Name + " reaps ^2" + healthToGive.ToString() + " health^7 from investing in Blood Futures.", null);
                self.GiveHealth(healthToGive);
            }
            else
            {
                game.AddStringToLog("^7" + self.Name + " has no Deadpulses to power returns on Blood Futures!", null);
            }

            return true;
        }

        /// <summary>
        /// Applies status_volatile_liquidity to a creature on the end tile, with the caster as its
        /// source. If several creatures share the tile, the last one found is chosen. A missing
        /// tile or a tile with no creature returns false without changing bScriptSucceeded.
        /// </summary>
        public object dmscript_volatile_liquidity(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame game = dmUtilities.theGame;
            dmCreature self = (dmCreature)invoker;
            dmCreature target = null;
            WorldTile tile = null;

            tile = game.theCurrentLevel.GetTile(endLoc.X, endLoc.Y);
            if (tile == null)
            {
                return false;
            }

            foreach (dmObject obj in tile.ContainedObjects())
            {
                if ((obj as dmCreature) != null)
                {
                    target = obj as dmCreature;
                }
            }

            if (target == null)
            {
                return false;
            }

            dmStatusEffect volatileStatus = game.SpawnStatusEffectFromArchetype("status_volatile_liquidity");
            target.AddNewStatusEffect(volatileStatus, self);

            // The splat emitter starts and ends at the target's location, so it plays in place.
            dmEmitter emit = game.SpawnEmitterFromArchetype("emitter_poison_splat");
            emit.Location = target.Location;
            emit.endLocation = (Vector2)target.Location;

            bScriptSucceeded = true;
            return true;
        }


        #endregion

        #region Global Math Tools

        // basically what an ethricist does.
        public void AttackAreaWithColdDeadCyriro(dmCreature attacker, LocValue center, int iRadius)
        {
            // Hits every burst target, excluding the attacker and friendly creatures, with ice
            // damage. The dice string is the attacker's level plus its stat-based status bonus, so
            // level 5 with a bonus of 3 gives 5+3. Creatures go through the spell attack with that
            // modifier.
            List<dmActor> burstTargets = GatherTargetListInBurst(attacker, center, iRadius, false, false);

            dmDamageModifier edgeToDaMod = new dmDamageModifier(DamageTypes.DMG_ICE);
            edgeToDaMod.strAddedDamage = attacker.iLevel.ToString();
            if (attacker != null)
            {
                edgeToDaMod.strAddedDamage += "+" + attacker.GetBonusStatusEffectDamageFromStats();
            }

            for (int i = 0; i < burstTargets.Count; i++)
            {
                if (burstTargets[i] is dmCreature)
                {
                    dmCreature victim = (dmCreature)burstTargets[i];
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = attacker;
                    record.defenderActor = victim;
                    dmUtilities.CreatureVsCreatureAttack(attacker, victim, record,
                        false, null, null, DamageTypes.DMG_SPELL, edgeToDaMod);
                }
                else
                {
                    // Non-creature targets skip the attack: the dice string is rolled separately
                    // for each of them, and the result is dealt as direct ice damage from the
                    // attacker.
                    int rolledPower = dmUtilities.RollDice(edgeToDaMod.strAddedDamage);
                    burstTargets[i].TakeDamage(new DamageData(rolledPower, DamageTypes.DMG_ICE), attacker);
                }
            }
        }

        #endregion
    }
}
