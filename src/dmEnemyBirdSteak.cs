/*
 * Implements a steak item made from a slain monster that can be fed to a pet bird, plus a feather
 * variant that carries only a power. BuildFromMonster records the monster's archetype, level and
 * champion tier. SetMeatNameAndText then looks up that archetype's steak data to set the name, the
 * two stat shifts, the description and, once, a random power gene. The fields are saved and
 * reloaded, and PostLoadCleanup reruns SetMeatNameAndText to rebuild the text while keeping the
 * saved gene.
 */
using System;
using System.Linq;
using System.Xml;
using DungeonMans;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmEnemyBirdSteak : dmConsumable, IBirdFood
    {
        string archetypeThatIAmAChunkOf;
        int level, champTier;
        // A steak made without a monster (a restored, unused one) shifts no stats.
        protected int[] statAdjustments = new int[2];
        protected string powerGene;


        public int GetAdjustmentForBirdStat(EBirdStatAxis axis)
        {
            // Returns the shift for one axis, read from statAdjustments at the axis's numeric
            // value.
            return statAdjustments[(int)axis];
        }

        public string GetPowerGene()
        {
            return powerGene;
        }

        public int GetChampionPoints()
        {
            return champTier;
        }

        public override bool CanBeSortedInItemBucket()
        {
            return false;
        }

        public void BuildFromMonster(dmMonster sourceMeats)
        {
            archetypeThatIAmAChunkOf = sourceMeats.ArchetypeName;
            level = sourceMeats.iLevel;
            champTier = sourceMeats.iChampionTier;


            SetMeatNameAndText();
        }


        protected virtual void SetMeatNameAndText()
        {
            // Without an archetype, such as a steak never built from a monster, nothing is named
            // or described.
            if (string.IsNullOrEmpty(archetypeThatIAmAChunkOf)) return;

            dmActor monsterTemplate = dmUtilities.theGame.GetActorArchetype(archetypeThatIAmAChunkOf);
            SteakDataStruct steakData = dmPoultryGuide.BirdSteakMenu[archetypeThatIAmAChunkOf];

            this.Name = monsterTemplate.Name + " Steak";

            // Champion tier decorates the name: 1 gives Rare, 2 gives Aged Rare, and 3 or more
            // gives Hella Aged Rare, while 0 leaves the plain name.
            if (champTier == 1)
                this.Name = "^oRare " + this.Name + "^7";
            else if (champTier == 2)
                this.Name = "^lAged Rare " + this.Name + "^7";
            else if (champTier >= 3)
                this.Name = "^lHella Aged Rare " + this.Name + "^7";

            this.flavorText = this.flavorText.Replace("[monster]", monsterTemplate.Name);
            this.bHasUniqueName = true;
            this.bHasUniqueFlavorText = true;

            //get the flavor and sub description exactly how we want it.
            statAdjustments = new int[] { steakData.toughOrSwift, steakData.meleeOrRanged };

           
            // Each axis is one signed number. A toughOrSwift below zero raises Toughness by its
            // magnitude and above zero raises Swiftness, while a meleeOrRanged above zero raises
            // Melee and below zero raises Ranged. For example, toughOrSwift -2 adds a line raising
            // Toughness by 2, and zero adds no line.
            if (steakData.toughOrSwift < 0)
            {
                this.strSubDescription += "Increases ^3Toughness^7 by " + (steakData.toughOrSwift * -1).ToString() + "^n";
            }
            else if (steakData.toughOrSwift > 0)
            {
                this.strSubDescription += "Increases ^3Swiftness^7 by " + steakData.toughOrSwift.ToString() + "^n";
            }

            if (steakData.meleeOrRanged > 0)
            {
                this.strSubDescription += "Increases ^3Melee^7 by " + steakData.meleeOrRanged.ToString() + "^n";
            }
            else if (steakData.meleeOrRanged < 0)
            {
                this.strSubDescription += "Increases ^3Ranged^7 by " + (steakData.meleeOrRanged * -1).ToString() + "^n";
            }

            // The gene is rolled only when none is set, so a gene restored from a save is not
            // rerolled. With three candidates the roll is 1d3, and subtracting 1 gives an index
            // from 0 to 2.
            if (powerGene == null)
                powerGene = steakData.powerGene[dmUtilities.RollDice("1d" + steakData.powerGene.Count) - 1];

            // The description line is added only when the gene names a special power that can be
            // read.
            if (!String.IsNullOrEmpty(powerGene) && powerGene != null)
            {
                dmSpecialPower genePower = dmUtilities.theGame.ReadUniqueGenerationDataArchetype<dmSpecialPower>(powerGene);
                if (genePower != null)
                {
                    this.strSubDescription += "This steak may teach your pet ^n^3" + genePower.strPowerName + "^7.";
                }

            }
        }
        protected override bool DoesNamePreventStacking() { return false; }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmEnemyBirdSteak");
            writer.WriteElementString("meatarchetype", archetypeThatIAmAChunkOf);
            writer.WriteElementString("tvs", GetAdjustmentForBirdStat(EBirdStatAxis.tough_vs_swift).ToString());
            writer.WriteElementString("mvr", GetAdjustmentForBirdStat(EBirdStatAxis.ranged_vs_melee).ToString());
            // An empty or missing gene is written as none.
            writer.WriteElementString("gene", !string.IsNullOrEmpty(powerGene) ? powerGene : "none");
            writer.WriteElementString("foodlevel", level.ToString());
            writer.WriteElementString("foodtier", champTier.ToString());
            writer.WriteEndElement();

            base.WriteItemToSaveGame(writer);
        }

        public override void ReadItemFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Adjustments start at zero, so an axis absent from the save stays zero.
            statAdjustments = new int[2];
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmEnemyBirdSteak")
            {
                reader.Read();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case "meatarchetype":
                            archetypeThatIAmAChunkOf = reader.ReadElementContentAsString();
                            break;

                        case "tvs":
                            statAdjustments[(int)EBirdStatAxis.tough_vs_swift] = reader.ReadElementContentAsInt();
                            break;

                        case "mvr":
                            statAdjustments[(int)EBirdStatAxis.ranged_vs_melee] = reader.ReadElementContentAsInt();
                            break;

                        case "gene":
                            powerGene = reader.ReadElementContentAsString();
                            break;

                        case "foodlevel":
                            level = reader.ReadElementContentAsInt();
                            break;

                        case "foodtier":
                            champTier = reader.ReadElementContentAsInt();
                            break;
                    }
                }

                reader.ReadEndElement();
            }

            base.ReadItemFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            SetMeatNameAndText();
        }

    }


    public class dmPlumageOfPower : dmEnemyBirdSteak
    {

        public void SetPowerGene(string newPower)
        {
            // Setting the gene rebuilds the name and description at once.
            powerGene = newPower;
            SetMeatNameAndText();

        }

        protected override void SetMeatNameAndText()
        {
            // Replaces the steak text entirely and ignores the archetype. If the gene does not
            // resolve to a special power, the name and description are left as they were while the
            // shifts are still zeroed.
            statAdjustments = new int[2];
            dmSpecialPower genePower = dmUtilities.theGame.ReadUniqueGenerationDataArchetype<dmSpecialPower>(powerGene);
            if (genePower == null) return;
            Name = "Plumage of Power: " + genePower.strPowerName;
            flavorText = "Feather feather";
            bHasUniqueName = true;
            bHasUniqueFlavorText = true;
            strSubDescription += "This feather may teach your pet ^n^3" + genePower.strPowerName + "^7.";

        }

        public override void WriteItemToSaveGame(EvlatroWriter_XML writer)
        {
            // Zeroes the shifts before the base writes them, so a saved feather stores 0 for both
            // axes.
            statAdjustments = new int[2];
            base.WriteItemToSaveGame(writer);
        }


    }
}
