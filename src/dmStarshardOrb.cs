/*
 * Holds Radiant Starshards for the Stellar Anvil. The count is either kept on the orb
 * (iContainedShards, saved with it) or, when bOrbContentTiedToAcademy is set, taken from the
 * academy's STAR_SHARD unlock count. GetContainedShards, CommitNewShardValue and ConsumeShards all
 * branch on that flag, so callers can read and change shards without knowing where they live. A
 * hero stepping on the orb sees an intro dialog while starshards are undiscovered and it is empty.
 * Otherwise the hero enters shard-moving mode.
 */
using System;
using System.Xml;

namespace DungeonMans
{
    public class dmStarshardOrb : dmUsableActor
    {
        int iContainedShards;
        int iMaxShards;

        public bool bOrbContentTiedToAcademy;

        public override void InitFromArchetype(dmObject _arc)
        {
            // The maximum and the academy flag are copied from the archetype, but the shard count
            // is not, so a new orb starts with none.
            dmStarshardOrb arc = (dmStarshardOrb)_arc;
            iMaxShards = arc.iMaxShards;
            bOrbContentTiedToAcademy = arc.bOrbContentTiedToAcademy;

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string theKey = null;
            string theValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref theKey, ref theValue))
            {
                // Keys are lower-cased before matching, so their case doesn't matter. Unknown keys
                // are skipped.
                theKey = theKey.ToLowerInvariant();
                switch (theKey)
                {
                    case "maxshards":
                        iMaxShards = dmUtilities.GetIntValue(theValue);
                        break;
                    case "academyorb":
                        bOrbContentTiedToAcademy = dmUtilities.ParseBoolean(theValue);
                        break;
                    default:

                        break;
                }
                def.Advance();
            }


            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmStarshardOrb");
            // The local count is saved even for academy-tied orbs, where it is not the value that
            // gets used.
            writer.WriteElementString("contained", iContainedShards.ToString());
            writer.WriteElementString("max", iMaxShards.ToString());
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmStarshardOrb")
            {
                reader.Read();
                iContainedShards = reader.ReadElementContentAsInt();
                iMaxShards = reader.ReadElementContentAsInt();
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame(reader, theGame);
        }


        public int GetContainedShards()
        {
            if (bOrbContentTiedToAcademy)
            {
                return dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD);
            }
            else
            {
                return iContainedShards;
            }
        }

        public int GetMaxShards()
        {
            return iMaxShards;
        }

        public void CommitNewShardValue(int iNewValue)
        {
            if (bOrbContentTiedToAcademy)
            {
                dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD, iNewValue);
            }
            else
            {
                iContainedShards = iNewValue;
            }
        }

        /// <summary>
        /// Fails without changing anything if too few shards are present. Example: with 5 shards,
        /// consuming 2 leaves 3 and returns true, while consuming 6 returns false.
        /// </summary>
        public bool ConsumeShards(int iConsumeCount)
        {
            if (bOrbContentTiedToAcademy)
            {
                int iCurrentShards = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD);
                if (iCurrentShards < iConsumeCount)
                {
                    return false;
                }
                else
                {
                    iCurrentShards -= iConsumeCount;
                    dmGazetteer.academyProgress.SetUnlockCountDuringGazetteerLoad(AcademyProgressData.AcademyUnlocksEnum.STAR_SHARD, iCurrentShards);
                }
            }
            else
            {
                if (iContainedShards < iConsumeCount)
                {
                    return false;
                }
                else
                {
                    iContainedShards -= iConsumeCount;
                }
            }
            return true;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            if (encroacher is dmHero)
            {
                // This check comes first and returns, so an undiscovered, empty orb never opens
                // shard-moving mode.
                if (dmGazetteer.bStarshardDiscovered == false && GetContainedShards() <= 0)
                {

                    dmDialogBox starshardIntroDialog = new dmDialogBox();
                    starshardIntroDialog.strDialogText = "What a curious orb. It floats gently above the pedestal, and swirls with shimmering clouds and tiny sparkles of light. You feel the slightest pull toward the orb, as if it yearns for something.";
                    starshardIntroDialog.iNumResponses = 1;
                    starshardIntroDialog.dialogResponses[0] = "Just sit tight, orb. I'm sure I'll figure you out eventually!";
                    starshardIntroDialog.dialogInstigator = this;
                    theGame.SpawnDialog(starshardIntroDialog);
                    return base.EncroachedBy(encroacher, theGame);
                }
                theGame.EnterMoveShardsMode(this);
            }

            return base.EncroachedBy(encroacher, theGame);
        }

    }
}
