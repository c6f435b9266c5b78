using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace DungeonMans.Tests
{
    public class InventoryTests
    {
        const int slot = 8;
        readonly ITestOutputHelper output;
        public InventoryTests(ITestOutputHelper output) { this.output = output; }
        static void W(string s) { System.IO.File.AppendAllText("/tmp/inventory/probe.txt", s + "\n"); }

        static void Key(TestGame game, ActionButton a)
        {
            game.theInput.ExecutedActions.Clear();
            game.theInput.ExecutedActions.Add(a);
            game.HandleCymeroInventoryInput(null);
            game.theInput.ExecutedActions.Clear();
        }

        [Fact]
        public void Probe()
        {
            using (TestGame game = TestGame.Start())
            {
                try
                {
                    W("start");
                    NewGame.FoundAcademyAndMakeHero(game, slot, "Probemans");
                    W("made");
                    game.Frames(3);
                    dmHero hero = game.dungeonMans;
                    W("level " + game.theCurrentLevel + " class " + hero.GetType());
                    foreach (dmItem it in hero.GetInventoryList())
                        W("inv " + it.ArchetypeName + " " + it.GetType().Name + " eq=" + (it is dmEquippable e && e.bEquipped) + " id=" + it.bIsIdentified);
                    for (int i = 0; i < (int)ESlot.ES_MAX; i++)
                        W("slot " + (ESlot)i + " " + hero.equippedItems[i]?.ArchetypeName);
                    CachedBattleData d = hero.GetBattleData();
                    W("armor " + d.iArmor + " hit " + d.iMeleeHit + " dmg " + d.iMainHandAverageDamage + " da " + d.iDefeatArmor);
                    foreach (dmSpecialPower p in hero.specialPowers)
                        W("power " + p?.ArchetypeName);
                    game.OpenInventoryPanel();
                    W("tab " + game.iCymeroInvCurrentTab + " list " + string.Join(",", game.displayInventoryList.Select(h => h.myItem?.ArchetypeName)));
                    game.iCymeroInvItemIdx = game.displayInventoryList.FindIndex(h => h.myItem?.ArchetypeName == "weapon_longsword");
                    Key(game, ActionButton.Enter);
                    for (int i = 5; i >= 0; i--) W("log " + game.logMessages[i]?.strMessage);
                    dmEquippable sw = (dmEquippable)hero.GetInventoryList().First(x => x.ArchetypeName == "weapon_longsword");
                    W("prof " + hero.proficientEquippableTypes + " flags " + sw.itemInfoFlags + " minlvl " + sw.minEquipLevel + " heroLvl " + hero.iLevel + " eq " + sw.bEquipped);
                    W("dialog " + game.bDialogBoxMode + " " + game.currentDialogBox?.strDialogText);
                    d = hero.GetBattleData();
                    W("after equip: main " + hero.equippedItems[(int)ESlot.ES_Mainhand]?.ArchetypeName + " armor " + d.iArmor + " hit " + d.iMeleeHit + " dmg " + d.iMainHandAverageDamage + " da " + d.iDefeatArmor);
                    game.SetFocusToPaperDoll();
                    game.theRenderer.currentDollPosition = game.theRenderer.dollPositions[(int)ESlot.ES_Mainhand];
                    Key(game, ActionButton.Enter);
                    d = hero.GetBattleData();
                    W("after unequip: main " + hero.equippedItems[(int)ESlot.ES_Mainhand]?.ArchetypeName + " armor " + d.iArmor + " hit " + d.iMeleeHit + " dmg " + d.iMainHandAverageDamage + " da " + d.iDefeatArmor);
                    System.Reflection.MethodInfo router = typeof(dmGame).GetMethod("CheckControllerInputForGame", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    Action<ActionButton> Route = a => { game.theInput.ExecutedActions.Clear(); game.theInput.ExecutedActions.Add(a); router.Invoke(game, new object[] { Microsoft.Xna.Framework.PlayerIndex.One, new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(100), TimeSpan.FromMilliseconds(16)) }); game.theInput.ExecutedActions.Clear(); };
                    try
                    {
                        W("pre dlg=" + game.bDialogBoxMode + " " + game.currentDialogBox?.strDialogText + " wait=" + game.bWaitingForPlayerToPressEnterOrSpace + " phase " + game.gamePhase + " menu=" + game.bGameMenuIsOpen);
                        game.TurnOffAllDialogModes();
                        for (int f = 0; f < 1000 && game.gamePhase != GameTurnPhase.WaitForHeroAction; f++) game.Frames(1);
                        W("pre2 dlg=" + game.bDialogBoxMode + " " + game.currentDialogBox?.strDialogText + " wait=" + game.bWaitingForPlayerToPressEnterOrSpace + " phase " + game.gamePhase + " menu=" + game.bGameMenuIsOpen);
                        game.TurnOffAllDialogModes();
                        for (int i = 0; i < 10; i++) W("hotbar " + i + " " + game.theUIFrames.GetHotbarableFromHotbar(i)?.GetHotbarableName());
                        W("ap " + hero.iCurrentAP + " phase " + game.gamePhase + " usable " + string.Join(",", hero.GetUsablePowers().Select(x => x.ArchetypeName)));
                        Route(ActionButton.ShowUsablePowers);
                        W("powmode " + game.bSelectPowerMode);
                        game.Frames(2);
                        Route(ActionButton.Down);
                        Route(ActionButton.Hotbar3);
                        W("hotbar 2 now " + game.theUIFrames.GetHotbarableFromHotbar(2)?.GetHotbarableName());
                        Route(ActionButton.Close);
                        W("powmode " + game.bSelectPowerMode);
                        Route(ActionButton.Hotbar3);
                        W("after hotbar3 targeting=" + game.bTargetingMode + " chambered=" + hero.chamberedSpecialPower?.ArchetypeName);
                        for (int i = 4; i >= 0; i--) W("log " + game.logMessages[i]?.strMessage);
                        game.Frames(3);
                    }
                    catch (Exception ex) { W("hotbar EX " + ex); }
                    try
                    {
                        game.TurnOffAllDialogModes();
                        dmItem mystery = game.SpawnItemFromArchetype("weapon_dagger");
                        mystery.AddEnchantment("mm_sharp");
                        mystery.bIsIdentified = false;
                        hero.AddItemToInventoryList(mystery);
                        dmItem scroll = game.SpawnItemFromArchetype("scroll_identify");
                        hero.AddItemToInventoryList(scroll);
                        W("mystery name " + mystery.GetName() + " unid " + mystery.unidName + " scroll id " + scroll.bIsIdentified + " qty " + hero.GetItemQuantity("scroll_identify"));
                        game.OpenInventoryPanel();
                        game.Frames(2);
                        game.iCymeroInvItemIdx = game.displayInventoryList.FindIndex(h => h.myItem == mystery);
                        game.Frames(2);
                        W("selected " + game.cymeroCurrentSelectedInventoryItem?.GetName() + " idx " + game.iCymeroInvItemIdx);
                        game.SetCurrentSelectedInventoryItem(mystery, 400, 400);
                        Key(game, ActionButton.ContextMenu_ViaGamepad);
                        W("ctx open " + game.bContextMenuOpen);
                        game.Frames(2);
                        Route(ActionButton.Enter);
                        game.Frames(2);
                        W("after: id " + mystery.bIsIdentified + " name " + mystery.GetName() + " scrolls " + hero.GetItemQuantity("scroll_identify") + " ctx " + game.bContextMenuOpen);
                        for (int i = 3; i >= 0; i--) W("log " + game.logMessages[i]?.strMessage);
                    }
                    catch (Exception ex) { W("ident EX " + ex); }
                    System.Reflection.MethodInfo menuInput = typeof(dmGame).GetMethod("HandleMainGameMenuInput", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    for (int row = 0; row < 9; row++)
                    {
                        try
                        {
                            game.TurnOffAllDialogModes();
                            game.bDrawMainInGameMenu = true; game.bGameMenuIsOpen = true;
                            game.Frames(2);
                            game.theRenderer.ui_iCharacterSheetColumnIndex = 2;
                            game.theRenderer.ui_iCharacterSheetRowIndex = row;
                            game.theInput.ExecutedActions.Clear();
                            game.theInput.ExecutedActions.Add(ActionButton.Enter);
                            menuInput.Invoke(game, null);
                            game.theInput.ExecutedActions.Clear();
                            game.Frames(3);
                            W("row " + row + " ok inv=" + game.bInventoryMode + " map=" + game.bAreaMapMode + " mast=" + game.bShowMasteriesMode + " pow=" + game.bSelectPowerMode + " opt=" + game.bOptionsMode + " fb=" + game.bSendFeedbackMode + " lb=" + game.bLeaderboardsMode + " log=" + game.bDrawFullCombatLog + " dlg=" + game.bDialogBoxMode);
                        }
                        catch (Exception ex) { W("row " + row + " EX " + ex); }
                    }
                }
                finally
                {
                    NewGame.DeleteSlot(slot);
                }
            }
        }
    }
}
