using System;
using System.Collections.Generic;

namespace DungeonMans
{
    /// <summary>
    /// Item scripts, looked up by name with reflection (script_onItemCreate,
    /// script_onEquippableEquip/UnEquip, script_onRemoveFromGame, an item's sort script), and the
    /// answers to the dialogs that item scripts open.
    /// </summary>
    public static class dmItemScripts
    {
        // One enchant scroll per weapon class, in the order of the dialog's answers: one handed,
        // two handed, bows, polearms, wizard staves.
        static readonly string[] strLegendaryWardenScrolls =
        {
            "scroll_legendary_warden_1h",
            "scroll_legendary_warden_2h",
            "scroll_legendary_warden_bow",
            "scroll_legendary_warden_polearm",
            "scroll_legendary_warden_staff"
        };

        /// <summary>
        /// The hero receives the enchant scroll for the chosen weapon class. The choice can't be
        /// put off: closing the box asks again.
        /// </summary>
        public static void Dialog_SelectLegendaryWardenEnchant(int iResponseNum, dmDialogBox box)
        {
            dmGame game = dmUtilities.theGame;
            if (iResponseNum < 0)
            {
                dmDialogBox again = new dmDialogBox(box.dialogInstigator, box.strDialogText, box.dialogResponses);
                again.onReceiveInput = Dialog_SelectLegendaryWardenEnchant;
                game.SpawnDialog(again);
                return;
            }
            if (iResponseNum >= strLegendaryWardenScrolls.Length)
            {
                return;
            }

            dmItem scroll = game.SpawnItemFromArchetype(strLegendaryWardenScrolls[iResponseNum]);
            game.dungeonMans.GiveItemToCharacter(scroll, 1);
            dmAudio.PlayUIFX("ui_confirm");
        }

        /// <summary>
        /// Strips the chosen enchantment (its archetype is the answer's extra data) from the item
        /// whose id the hero keeps in "sealant_target", and seals its name away on the item so it
        /// can never be applied again. Changing one's mind hands the scroll back.
        /// </summary>
        public static void Dialog_SelectEnchantToSeal(int iResponseNum, dmDialogBox box)
        {
            dmGame game = dmUtilities.theGame;
            dmHero hero = game.dungeonMans;
            dmItem targetItem = dmUtilities.GetItemByID(hero.GetScriptVar_Int("sealant_target"));

            if (iResponseNum <= 0 || targetItem == null || iResponseNum >= box.iNumResponses)
            {
                hero.AddItemToInventoryList(game.SpawnItemFromArchetype("scroll_salfords_sealant"));
                return;
            }

            string strEnchantArc = box.strAdditionalResponseData[iResponseNum];
            dmMagicModifier sealMe = targetItem.magicModifiers.Find(mm => mm.ArchetypeName == strEnchantArc);
            if (sealMe == null)
            {
                return;
            }

            string strName = "";
            string strIgnored = "";
            sealMe.GetNameAndDescription(ref strName, ref strIgnored, true);

            targetItem.RemoveEnchantment(strEnchantArc);
            targetItem.sealedMagicMods.Add(strName);
            if (targetItem.magicModifiers.Count == 0)
            {
                targetItem.bIsMagic = false;
            }
            targetItem.AdjustEnchantmentBonusBasedOnModifiers();
            hero.RecalculateStats();

            dmAudio.PlayUIFX("ui_confirm");
            game.AddStringToLog("^3" + strName + "^7 is sealed away from " + targetItem.GetName() + "^7 forever!");
        }
    }
}
