/*
 * Stores monster knowledge progress and shows it as a statue. dmMonsterKnowledge writes its
 * points, ranks, friendly name and sort rank to an XML save and reads them back in the same order.
 * dmMonsterStatue picks a sprite variant by knowledge rank, builds a display name from the
 * monster's enum name, and opens a one-line dialog when the hero walks into it.
 */
using System;
using Microsoft.Xna.Framework;
using DungeonMans;

namespace DungeonMans
{
    public class dmMonsterKnowledge
    {
        public int iKnowledgePoints;
        public int iCurrentKnowledgeRank;
        /// <summary>
        /// Not saved; ReadFromSaveGame leaves it untouched.
        /// </summary>
        public int[] iRequiredKnowledgeForRank;

        //hero data
        public int iHero_KnowledgePoints;
        public int iHero_KnowledgeRank;

        public string strFriendlyName; //not to be confused with friendlyName
        public MonsterKnowledgeEnum myEnum;

        public int iSortingRank;

        

        /// <summary>
        /// The element order here must match the positional reads in ReadFromSaveGame.
        /// </summary>
        public void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmMonsterKnowledge");

            writer.WriteElementString("kp", iKnowledgePoints.ToString());
            writer.WriteElementString("ckr", iCurrentKnowledgeRank.ToString());

            writer.WriteElementString("h_kp", iHero_KnowledgePoints.ToString());
            writer.WriteElementString("h_kr", iHero_KnowledgeRank.ToString());
            writer.WriteElementString("fn", strFriendlyName);
            writer.WriteElementString("sort", iSortingRank.ToString());

            writer.WriteEndElement();
        }
        public void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            // Does nothing unless the reader is on a dmMonsterKnowledge element. Read steps into
            // the first child, and each ReadElementContentAs call consumes one child, so element
            // names are not checked, only their order.
            if (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                if (reader.Name == "dmMonsterKnowledge")
                {
                    reader.Read();
                    this.iKnowledgePoints = reader.ReadElementContentAsInt();
                    this.iCurrentKnowledgeRank = reader.ReadElementContentAsInt();

                    this.iHero_KnowledgePoints = reader.ReadElementContentAsInt();
                    this.iHero_KnowledgeRank = reader.ReadElementContentAsInt();
                    // Saves older than Version_0_968_Final lack fn and sort, so those fields keep
                    // their current values.
                    if (theGame.Global_GazetteerVersionInSaveFile >= DungeonmansGazetteerVersions.Version_0_968_Final)
                    {
                        this.strFriendlyName = reader.ReadElementContentAsString();
                        iSortingRank = reader.ReadElementContentAsInt();
                    }

                    //don't read the knowledgearrays since they're the same on create
                    reader.ReadEndElement();
                }
            }
        }
    }

    public class dmMonsterStatue : dmMemorialStone
    {
        dmMonsterKnowledge knowledge;
        string strMonsterFriendlyName;

        /// <summary>
        /// Must be called before UpdateSpriteBasedOnKnowledge runs, since that method reads
        /// knowledge.
        /// </summary>
        public void SetKnowledge(dmMonsterKnowledge _knowledge)
        {
            knowledge = _knowledge;
            UpdateSpriteBasedOnKnowledge();
        }
        public void UpdateSpriteBasedOnKnowledge()
        {
            // The sprite is found by monster_statue_ plus the enum name. Rank 0 hides the statue,
            // rank 1 shifts the frame 160 pixels and rank 2 shifts it 80; higher ranks use the
            // unshifted frame.
            string theName = knowledge.myEnum.ToString();
            heroSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("monster_statue_" + theName);
            plaqueSprite = dmUtilities.theGame.theRenderer.GetSpriteByName("memorial_plaque_sprite");
            bDontDrawStatue = false;
            strMonsterFriendlyName = "";
            switch (knowledge.iCurrentKnowledgeRank)
            {
                case 0:
                    {
                        bDontDrawStatue = true;
                        break;
                    }
                case 1:
                    {
                        heroSprite.xLoc += 32 * 5;
                        break;
                    }
                case 2:
                    {
                        //shadowy
                        heroSprite.xLoc += 80;
                        break;
                    } 
                default:
                    {
                        //else, no offset, which is undiscovered/full color
                        break;
                    }
            }
            // Builds the display name by capitalising each underscore-separated part and joining
            // the parts with spaces, so giant_rat becomes Giant Rat.
            string[] splitName = theName.Split('_');
            for (int i = 0; i< splitName.Length;++i)
            {
                splitName[i] = (char.ToUpperInvariant(splitName[i][0])).ToString() + splitName[i].Substring(1);
                strMonsterFriendlyName += splitName[i];
                if (i != splitName.Length - 1)
                {
                    strMonsterFriendlyName += ' ';
                }
            }
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            // Only the hero triggers the dialog, and only when the statue blocks the tile; the
            // method returns false in every case.
            if (encroacher is dmHero && bBlockTileEntry == true)
            {
                dmDialogBox dialog = new dmDialogBox();
                dialog.strDialogText = "Monster Knowledge Data for " + strMonsterFriendlyName;
                dialog.iNumResponses = 1;
                dialog.dialogResponses[0] = "...";
                dialog.bUseSmallBox = true;
                dialog.dialogInstigator = this;
                // The hero's dialog reason is set before SpawnDialog is called.
                theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
                theGame.SpawnDialog(dialog);
            }
            return false;
        }
    }
}
