/*
 * Defines items that are turned in or consumed on pickup, all under the shared dmTurnIn type. An
 * academy item reads its upgrade type, rank, monster knowledge type, per-rank metal strings and
 * essence type from its entity definition. It copies those values from its archetype when
 * instanced. On pickup it can raise the academy's knowledge rank for a monster type. The Dread
 * Spire map never enters the inventory: picking it up reveals the spire, plays music, shows a
 * dialog, grants an achievement and removes the map.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Adds no members; it gives academy items and the spire map a common base type.
    /// </summary>
    public class dmTurnIn : dmItem
    {

    }

    public class dmAcademyItem : dmTurnIn
    {
        public string strTurnInText;
        public AcademyProgressData.AcademyUnlocksEnum academyUnlockType;
        public int iItemRank;
        public MonsterKnowledgeEnum knowledgeType;
        /// <summary>
        /// Five slots indexed by rank, filled by "metal" definition entries; they start as empty
        /// strings.
        /// </summary>
        public string[] metalValue;
        public DamageTypes essenceType;

        public dmAcademyItem() :base()
        {
            // MAX marks "no monster knowledge", which OnPickedUp checks before touching the
            // knowledge table.
            knowledgeType = MonsterKnowledgeEnum.MAX;
            metalValue = new string[5];
            for (int i = 0; i < 5; ++i)
                metalValue[i] = "";
        }

        public override string GetFlavorText()
        {
            return flavorText;
        }

        public override string GetName()
        {
            return "^o" + Name + "^7";
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = "^oAcademy Item^7";
            strData = "Return this to The Academy Headmaster, he'll know what to do with it.";
            return 0;
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmAcademyItem arc = (dmAcademyItem)_arc;
            strTurnInText = arc.strTurnInText;
            academyUnlockType = arc.academyUnlockType;
            iItemRank = arc.iItemRank;
            knowledgeType = arc.knowledgeType;
            essenceType = arc.essenceType;
            for (int i = 0; i < 5; ++i)
                metalValue[i] = arc.metalValue[i];
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null, strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();

                switch (strKey)
                {
                    // Upgrade names are uppercased and knowledge names lowercased before
                    // Enum.Parse, which throws on a name that matches no member.
                    case "upgrade": academyUnlockType = (AcademyProgressData.AcademyUnlocksEnum)Enum.Parse(typeof(AcademyProgressData.AcademyUnlocksEnum), strValue.ToUpperInvariant());
                        break;
                    case "knowledge": knowledgeType = (MonsterKnowledgeEnum)Enum.Parse(typeof(MonsterKnowledgeEnum), strValue.ToLowerInvariant());
                        break;
                    case "rank": iItemRank = dmUtilities.GetIntValue(strValue);
                        break;
                    case "rewardtext": strTurnInText = strValue;
                        break;
                    // The value has the form "rank,text", for example "2,gold" sets metalValue[2]
                    // to "gold". The rank must be 0 to 4, and a value with no comma makes
                    // metalSplit[1] throw.
                    case "metal": string[] metalSplit = strValue.Split(',');
                                int metalRank = dmUtilities.GetIntValue(metalSplit[0]);
                                metalValue[metalRank] = metalSplit[1];
                        break;
                    case "essence": essenceType = dmUtilities.ParseStringForDamageType(strValue);
                        break;
                }
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override bool OnPickedUp(dmCreature pickerUpper)
        {
            // If the museum is unlocked or the picker already holds an artifact, this copy is
            // deleted and the pickup refused, so a second one can't be gained.
            if (ArchetypeName == "academyitem_priceless_artifact")
            {
                if (dmGazetteer.IsMuseumUnlocked() || pickerUpper.GetItemQuantity("academyitem_priceless_artifact") > 0)
                {
                    RemoveMeFromGame(dmUtilities.theGame);
                    return false;
                }
            }
            if (knowledgeType != MonsterKnowledgeEnum.MAX && pickerUpper is dmHero)
            {
                dmMonsterKnowledge knowTemp = dmGazetteer.academyMonsterKnowledge[(int)knowledgeType];
                // The rank only ever goes up. Its points are set to the threshold at index rank
                // minus 1, so rank 2 takes iRequiredKnowledgeForRank[1]. This requires iItemRank
                // of at least 1 on any item that has a knowledge type.
                if (knowTemp.iHero_KnowledgeRank < iItemRank)
                {
                    knowTemp.iHero_KnowledgeRank = iItemRank;
                    knowTemp.iHero_KnowledgePoints = knowTemp.iRequiredKnowledgeForRank[iItemRank - 1];
                }
            }
            return base.OnPickedUp(pickerUpper);
        }
    }

    public class dmDreadSpireMap : dmTurnIn
    {
        public override bool OnPickedUp(dmCreature pickerUpper)
        {
            dmGame theGame = dmUtilities.theGame;
            dmGazetteer.bDreadSpireRevealed = true;
            

            dmDialogBox newDialog = new dmDialogBox();
            // The hero is the instigator, so the dialog comes from the player rather than from an
            // NPC.
            newDialog.dialogInstigator = theGame.dungeonMans;
            newDialog.strName = "A Map to ^9The Dread Spire!^7";
            newDialog.strDialogText = "More than just a set of directions, this map contains the correct incantations and counterspells to remove the veil of secrecy from the fortress of the enemy and ";
            newDialog.strDialogText += "finally reveal its location. There's no more hiding now. The Purpleonians are doomed!";
            newDialog.iNumResponses = 1;
            newDialog.dialogResponses[0] = "A map? Sure beats traveling around piecing together tiny clues. I'll be sure to thank him later.";
            dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
            theGame.SpawnDialog(newDialog, 0);

            dmChievo.GrantAchievement(AchievementEnum.REVEAL_SPIRE);

            // Returning false means the map is not added to the inventory; picking it up
            // reveals the spire, shows the dialog and removes the map.
            RemoveMeFromGame(theGame);
            return false;
        }
    }
}
