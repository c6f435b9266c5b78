/*
 * Holds quest templates and the player's live quests, and saves and restores them as XML.
 * dmQuestData carries the template: text formulas rolled through dmUtilities.RollOnTable, the
 * quest type, targets, goal quantity and awards. dmQuest adds progress, quest-giver details and a
 * list of QuestNamedMonsterTarget entries for specific-monster quests. Saving writes the
 * most-derived element first and then calls the base writer, so a dmQuest produces a dmQuest
 * element, then a dmQuestData element, then what dmObject writes. Loading walks the same chain in
 * the same order, and it reads child elements by position.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace DungeonMans
{
    /// <summary>
    /// One named monster that a specific-monster quest requires, with the dungeon and floor it
    /// spawns on. DetermineQuestCompletion looks only at bCrushed.
    /// </summary>
    public class QuestNamedMonsterTarget
    {
        public string monsterArc;
        public string monsterName;
        public string strDungeonToSpawnIn;
        public int iFloorToSpawnIn;
        public bool bCrushed;


        /// <summary>
        /// Writes five children in a fixed order. ReadFromSaveGame takes them back by position, not
        /// by element name, so the two methods must be changed together. Booleans are lowercased
        /// because ReadElementContentAsBoolean parses xs:boolean, which accepts "true" but not the
        /// "True" that bool.ToString produces.
        /// </summary>
        public void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            //Will not use Serialization
            writer.WriteStartElement("QuestNamedMonsterTarget");
            writer.WriteElementString("monsterArch", monsterArc);
            writer.WriteElementString("monsterName", monsterName);
            writer.WriteElementString("dungeon", strDungeonToSpawnIn);
            writer.WriteElementString("floornum", iFloorToSpawnIn.ToString());
            writer.WriteElementString("crushed", bCrushed.ToString().ToLowerInvariant());

            writer.WriteEndElement();
        }
        /// <summary>
        /// Does anything only when the reader is on a QuestNamedMonsterTarget start element;
        /// otherwise nothing is consumed and the fields keep their defaults. On success the reader
        /// ends past the closing tag, ready for the next target.
        /// </summary>
        public void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "QuestNamedMonsterTarget")
            {
                reader.ReadStartElement();
                monsterArc = reader.ReadElementContentAsString();
                monsterName = reader.ReadElementContentAsString();
                strDungeonToSpawnIn = reader.ReadElementContentAsString();
                iFloorToSpawnIn = reader.ReadElementContentAsInt();
                bCrushed = reader.ReadElementContentAsBoolean();
                reader.ReadEndElement();
            }
        }
    }


    /// <summary>
    /// The data needed to awaken a quest on a dmQuest or dmQuestGiver
    /// </summary>
    public class dmQuestData : dmObject
    {
        
        public string questNameFormula;
        public string questPetitionFormula;
        public string questCompletionFormula;
        public QuestType qtType;
        public string targetMonster;
        public string targetItem;
        public string targetItemArc;
        public string targetNPCName;
        public int iGoalQuantity;
        public int iXPAward;
        public int iCoinAward;

        /// <summary>
        /// Each of the three Generate methods hands its formula string to dmUtilities.RollOnTable
        /// with a boost of 0 and forwards seedStrings so the roll can fill in the given words.
        /// </summary>
        public string GenerateQuestName(dmGame theGame, string[] seedStrings)
        {
            return dmUtilities.RollOnTable(this.questNameFormula, 0, seedStrings);

        }
        public string GenerateQuestPetition(dmGame theGame, string[] seedStrings)
        {
            return dmUtilities.RollOnTable(this.questPetitionFormula, 0, seedStrings);

        }
        public string GenerateQuestCompletion(dmGame theGame, string[] seedStrings)
        {
            return dmUtilities.RollOnTable(this.questCompletionFormula, 0, seedStrings);

        }
        /// <summary>
        /// The archetype must be a dmQuestData, or the cast throws. This copies the type, the three
        /// formulas, the monster, item and NPC targets and the goal quantity, then lets dmObject
        /// copy its own part.
        /// </summary>
        public override void InitFromArchetype(dmObject _arc)
        {
            dmQuestData thearc = (dmQuestData)_arc;
            qtType = thearc.qtType;
            questNameFormula = thearc.questNameFormula;
            questPetitionFormula = thearc.questPetitionFormula;
            questCompletionFormula = thearc.questCompletionFormula;
            targetMonster = thearc.targetMonster;
            targetItem = thearc.targetItem;
            targetNPCName = thearc.targetNPCName;
            iGoalQuantity = thearc.iGoalQuantity;
            base.InitFromArchetype(_arc);
        }
        /// <summary>
        /// qtType is saved as its integer value, so the numbers behind QuestType are part of the
        /// save format, and renumbering them changes loaded quests. The element is closed before
        /// the base writes, so the base data follows as a sibling.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            //Will not use Serialization
            writer.WriteStartElement("dmQuestData");
            writer.WriteElementString("nameformula",questNameFormula);
            writer.WriteElementString("petitionformula",questPetitionFormula);
            writer.WriteElementString("completionformula",questCompletionFormula);
            writer.WriteElementString("questtype",((int)qtType).ToString());
            writer.WriteElementString("targetmonster",targetMonster);
            writer.WriteElementString("targetitem",targetItem);
            writer.WriteElementString("targetitemarc",targetItemArc);
            writer.WriteElementString("targetnpc",targetNPCName);
            writer.WriteElementString("goalquantity",iGoalQuantity.ToString());
            writer.WriteElementString("xpaward",iXPAward.ToString());
            writer.WriteElementString("coinaward",iCoinAward.ToString());
            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        /// <summary>
        /// Reads the eleven fields in the writer's order. The base reader runs only when this
        /// element was found, so a reader positioned elsewhere leaves the whole chain unread.
        /// </summary>
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmQuestData")
            {
                reader.ReadStartElement();
                questNameFormula =         reader.ReadElementContentAsString();
                questPetitionFormula =     reader.ReadElementContentAsString();
                questCompletionFormula =     reader.ReadElementContentAsString();
                qtType =(QuestType)         reader.ReadElementContentAsInt();
                targetMonster =            reader.ReadElementContentAsString();
                targetItem =               reader.ReadElementContentAsString();
                targetItemArc =            reader.ReadElementContentAsString();
                targetNPCName =            reader.ReadElementContentAsString();
                iGoalQuantity =            reader.ReadElementContentAsInt();
                iXPAward =                 reader.ReadElementContentAsInt();
                iCoinAward =               reader.ReadElementContentAsInt();
                reader.ReadEndElement();
                base.ReadFromSaveGame(reader, theGame);
            }
        }
    }

    /// <summary>
    /// Represents a quest assigned to the player.
    /// </summary>
    public class dmQuest : dmQuestData
    {
        
        /// <summary>
        /// This is the progress counter for both kill quests and item quests;
        /// DetermineQuestCompletion compares it with iGoalQuantity for each.
        /// </summary>
        public int iKillsMade;
        public bool bReadyToTurnIn;
        public bool bQuestCompleted;
        public string areaName; //Where the quest is garunteed to complete. Overworld, or dungeon name
        public string questGiverAreaName; //Where the quest giver is. Overworld, or dungeon name
        public string questName;
        public string questPetition;
        public string questCompletion;
        public dmSprite questGiverSprite; //Picture of the quest giver, used in logs and elsewhere
        public string questGiver;
        public QuestGiverState giverState;
        public int iFirstDungeonFloor; //the highest floor this quest is available on
        public int iLastDungeonFloor; //the lowest floor this quest is available on

        /* Kill specific monster requires more complication to the 
         * quest progress check.
         */
        public List<QuestNamedMonsterTarget> namedMonstersToCrush;


        /// <summary>
        /// Starts with an empty target list, so the loader can append targets and the completion
        /// check can iterate without a null check.
        /// </summary>
        public dmQuest()
        {
            namedMonstersToCrush = new List<QuestNamedMonsterTarget>();
        }

        /// <summary>
        /// Kill-monster and item quests are complete once iKillsMade reaches iGoalQuantity; for
        /// example, 4 of 5 is not complete and 5 of 5 is. Specific-monster quests need every target
        /// crushed. Any other quest type is never marked here. On completion it sets bReadyToTurnIn
        /// and moves giverState to QGS_QuestComplete, and it never clears either one.
        /// </summary>
        public bool DetermineQuestCompletion()
        {
            bool bIsComplete = false;
            if (qtType == QuestType.QT_KILL_MONSTER)
            {
                if(iKillsMade >= iGoalQuantity)
                {
                    bIsComplete = true;
                }
            }
            if(qtType == QuestType.QT_ITEM)
            {
                if(iKillsMade >= iGoalQuantity)
                {
                    bIsComplete = true;
                }
            }                   
            if(qtType == QuestType.QT_KILL_SPECIFIC_MONSTER)
            {
                // Starts as complete and is cleared by any target not yet crushed, so an empty
                // target list counts as complete.
                bIsComplete = true;
                foreach(QuestNamedMonsterTarget target in namedMonstersToCrush)
                {
                    if(!target.bCrushed)
                    {
                        bIsComplete = false;
                    }
                }

            }

            if (bIsComplete)
            {
                bReadyToTurnIn = true;
                giverState = QuestGiverState.QGS_QuestComplete;
            }
            return false;
        }

        /// <summary>
        /// The target count is written before the targets so the reader knows how many
        /// QuestNamedMonsterTarget elements follow. The giver sprite is saved only by its Name and
        /// resolved again on load.
        /// </summary>
        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            //Will not use Serialization
            writer.WriteStartElement("dmQuest");
            writer.WriteElementString("KillsMade",iKillsMade.ToString());
            writer.WriteElementString("ReadyToTurnIn",bReadyToTurnIn.ToString().ToLowerInvariant());
            writer.WriteElementString("Completed",bQuestCompleted.ToString().ToLowerInvariant());
            writer.WriteElementString("AreaName",this.areaName);
            writer.WriteElementString("GiverAreaName",questGiverAreaName);
            writer.WriteElementString("QuestName",this.questName);
            writer.WriteElementString("QuestPetition",this.questPetition);
            writer.WriteElementString("QuestCompletion",this.questCompletion);
            writer.WriteElementString("QuestGiverSprite",this.questGiverSprite.Name);
            writer.WriteElementString("QuestGiver",this.questGiver);        
            writer.WriteElementString("QuestGiverState",((int)giverState).ToString()); 
            writer.WriteElementString("FirstFloor",iFirstDungeonFloor.ToString());
            writer.WriteElementString("LastFloor",iLastDungeonFloor.ToString());
            writer.WriteElementString("NumNamedMonsters", namedMonstersToCrush.Count.ToString());
            foreach(QuestNamedMonsterTarget target in namedMonstersToCrush)
            {
                target.WriteToSaveGame(writer);
            }

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmQuest")
            {
                reader.ReadStartElement();
                iKillsMade =            reader.ReadElementContentAsInt();
                bReadyToTurnIn =        reader.ReadElementContentAsBoolean();
                bQuestCompleted =       reader.ReadElementContentAsBoolean();
                areaName =              reader.ReadElementContentAsString();
                questGiverAreaName =    reader.ReadElementContentAsString();
                questName =             reader.ReadElementContentAsString();
                questPetition =         reader.ReadElementContentAsString();
                questCompletion =       reader.ReadElementContentAsString();
                string strSprName =     reader.ReadElementContentAsString();
                // The sprite object is rebuilt from its name through theGame.theRenderer, so the
                // renderer must already hold that sprite when a save is loaded.
                questGiverSprite = theGame.theRenderer.GetSpriteByName(strSprName);
                questGiver =            reader.ReadElementContentAsString();
                giverState = (QuestGiverState)reader.ReadElementContentAsInt();
                iFirstDungeonFloor =    reader.ReadElementContentAsInt();
                iLastDungeonFloor =     reader.ReadElementContentAsInt();
                // The saved count drives the loop. Targets are appended to the existing list, so
                // loading into a quest that already holds targets adds to them.
                int iNumNamedDudesToCrush = reader.ReadElementContentAsInt();
                for(int i = 0; i < iNumNamedDudesToCrush;i++)
                {
                    QuestNamedMonsterTarget newTarget = new QuestNamedMonsterTarget();
                    newTarget.ReadFromSaveGame(reader, theGame);
                    namedMonstersToCrush.Add(newTarget);
                }
                // Closes the dmQuest element; the base reader then expects the dmQuestData sibling
                // the writer put after it.
                reader.ReadEndElement();
                base.ReadFromSaveGame(reader, theGame);
            }
        }
    }
}
