using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DungeonMans.Tests
{
    public class PetTests
    {
        const int slot = 7;
        static void W(string s) { System.IO.File.AppendAllText("/tmp/inventory/pet.txt", s + "\n"); }

        static void Route(TestGame game, ActionButton? a, params Keys[] keys)
        {
            game.theInput.ExecutedActions.Clear();
            if (a != null) game.theInput.ExecutedActions.Add(a.Value);
            game.theInput.KeyPressedList.Clear();
            game.theInput.KeyPressedList.AddRange(keys);
            typeof(dmGame).GetMethod("CheckControllerInputForGame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(game, new object[] { PlayerIndex.One, new GameTime(TimeSpan.FromSeconds(100), TimeSpan.FromMilliseconds(16)) });
            game.theInput.ExecutedActions.Clear();
            game.theInput.KeyPressedList.Clear();
        }

        [Fact]
        public void Probe()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Birdmans");
                    for (int f = 0; f < 1000 && game.gamePhase != GameTurnPhase.WaitForHeroAction; f++) game.Frames(1);
                    game.TurnOffAllDialogModes();
                    dmHero hero = game.dungeonMans;
                    dmBirdEgg egg = (dmBirdEgg)game.SpawnItemFromArchetype("default_bird_egg");
                    hero.AddItemToInventoryList(egg);
                    hero.AddItemToInventoryList(game.SpawnItemFromArchetype("bird_battle_pipes"));
                    W("equip " + game.EquipHeroItem(egg) + " pocket " + hero.GetItemForSlot(ESlot.ES_BirdEggPocket)?.GetName());
                    Route(game, ActionButton.OpenPetMenu);
                    dmPetBird pet = hero.GetActivePet();
                    W("pet " + pet + " textbox " + game.dialogTextBox.IsActive() + " ap " + hero.iCurrentAP);
                    Route(game, null, Keys.P);
                    Route(game, null, Keys.I);
                    Route(game, null, Keys.P);
                    Route(game, ActionButton.Enter);
                    pet = hero.GetActivePet();
                    W("named pet " + pet?.Name + " egg " + egg.GetName() + " textbox " + game.dialogTextBox.IsActive());
                    game.Frames(3);
                    Route(game, ActionButton.OpenPetMenu);
                    W("petmenu " + game.bShowPetMenuMode);
                    game.Frames(3);
                    Route(game, ActionButton.Close);
                    W("petmenu " + game.bShowPetMenuMode + " hp " + pet?.maxHealth + " stats " + string.Join(",", pet.GetStatInfo().birdStats));

                    dmMonster archer = (dmMonster)game.SpawnActorFromArchetype("brigand_archer");
                    dmEnemyBirdSteak steak = (dmEnemyBirdSteak)game.SpawnItemFromArchetype("enemy_bird_steak");
                    steak.BuildFromMonster(archer);
                    hero.AddItemToInventoryList(steak);
                    W("steak " + steak.GetName());
                    for (int f = 0; f < 300 && game.gamePhase != GameTurnPhase.WaitForHeroAction; f++) game.Frames(1);
                    W("phase " + game.gamePhase + " ap " + hero.iCurrentAP);
                    game.OpenInventoryPanel();
                    game.iCymeroInvCurrentTab = 0;
                    game.FillAndSortCurrentInventoryTab();
                    W("poultry tab " + string.Join(",", game.displayInventoryList.Select(h => h.myItem?.GetName())));
                    game.iCymeroInvItemIdx = game.displayInventoryList.FindIndex(h => h.myItem == steak);
                    game.theInput.ExecutedActions.Add(ActionButton.Enter);
                    game.HandleCymeroInventoryInput(null);
                    game.theInput.ExecutedActions.Clear();
                    W("effectmode " + game.bSelectInventoryItemForEffectMode + " list " + string.Join(",", game.displayInventoryList.Select(h => h.myItem?.GetName())) + " chambered " + hero.chamberedSpecialPower?.ArchetypeName + " cons " + hero.chamberedConsumable?.GetName());
                    for (int f = 0; f < 300 && !game.bSelectInventoryItemForEffectMode; f++) { game.Frames(1); if (f % 60 == 0) W("f" + f + " phase " + game.gamePhase + " delay " + game.bDelayingUpdate + " tgt " + game.bTargetingMode + " wait " + game.bWaitingForPlayerToPressEnterOrSpace + " cons " + hero.chamberedConsumable?.GetName() + " ap " + hero.iCurrentAP + " upd " + game.bUpdateWorldThisTick + " menu " + game.bGameMenuIsOpen + " dlg " + game.bDialogBoxMode); }
                    W("effectmode " + game.bSelectInventoryItemForEffectMode + " inv " + game.bInventoryMode + " list " + string.Join(",", game.displayInventoryList.Select(h => h.myItem?.GetName())));
                    game.iCymeroInvItemIdx = game.displayInventoryList.FindIndex(h => h.myItem == egg);
                    game.theInput.ExecutedActions.Add(ActionButton.Enter);
                    game.HandleCymeroInventoryInput(null);
                    game.theInput.ExecutedActions.Clear();
                    game.Frames(3);
                    pet = hero.GetActivePet();
                    W("after feed hp " + pet?.maxHealth + " stats " + string.Join(",", pet.GetStatInfo().birdStats) + " egg stats " + string.Join(",", egg.GetStatInfo().birdStats) + " steak left " + hero.GetInventoryList().Contains(steak) + " effect " + game.bSelectInventoryItemForEffectMode);
                    for (int i = 6; i >= 0; i--) W("log " + game.logMessages[i]?.strMessage);
                }
                catch (Exception ex) { W("EX " + ex); throw; }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
