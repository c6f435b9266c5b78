using System;

namespace DungeonMans
{
    /// <summary>
    /// The mayor who stands by a town's fountain; he knows which town he serves, and he gives the
    /// town's quest: crush some of the monsters that trouble it, and come back for a reward.
    /// </summary>
    public class NPCTownMayor : dmTownsmans
    {
        public GazetteerTownEntry myTown;
        public string strTownName;

        public override void UpdateQuestGiverStatus(dmGame theGame)
        {
            // The town's name and entry are not saved with the mayor; a loaded mayor takes them
            // from the town he stands in.
            if (strTownName == null)
            {
                strTownName = theGame.theCurrentLevel.levelName;
                int iTownID = 0;
                myTown = dmGazetteer.GetGTEForTown(strTownName, ref iTownID);
            }

            if (questToGive == null && bCanGiveQuest)
            {
                dmQuest quest = dmGazetteer.GetUnassignedQuestForTown(strTownName);
                if (quest == null && !dmGazetteer.questList.Exists(q => q.questGiverAreaName == strTownName))
                {
                    quest = CreateQuestForTown(theGame);
                    dmGazetteer.questList.Add(quest);
                }
                if (quest != null)
                {
                    quest.questGiver = Name;
                    questToGive = quest.questName;
                }
            }

            base.UpdateQuestGiverStatus(theGame);
        }

        /// <summary>
        /// A kill quest against the scrobolds, its goal and rewards growing with the town's threat.
        /// </summary>
        dmQuest CreateQuestForTown(dmGame theGame)
        {
            int iThreat = myTown != null ? Math.Max(1, myTown.iThreatLevel) : 1;

            dmQuest quest = new dmQuest();
            quest.qtType = QuestType.QT_KILL_MONSTER;
            quest.targetMonster = "scrobold";
            quest.iGoalQuantity = 4 + iThreat;
            quest.iXPAward = 50 * iThreat;
            quest.iCoinAward = 500 * iThreat;
            quest.questNameFormula = "quest_name_kill";
            quest.questPetitionFormula = "quest_petition_kill";
            quest.questCompletionFormula = "quest_completion_kill";

            string[] seedStrings = new string[] { quest.targetMonster, strTownName, quest.iGoalQuantity.ToString() };
            quest.questName = quest.GenerateQuestName(theGame, seedStrings);
            quest.questPetition = quest.GenerateQuestPetition(theGame, seedStrings);
            quest.questCompletion = quest.GenerateQuestCompletion(theGame, seedStrings);
            quest.questGiverAreaName = strTownName;
            quest.areaName = strTownName;
            quest.questGiverSprite = sprite;
            quest.giverState = QuestGiverState.QGS_ReadyToGiveQuest;
            return quest;
        }
    }
}
