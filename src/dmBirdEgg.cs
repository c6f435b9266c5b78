/*
 * An equippable egg item that carries a pet bird's stats in a BirdStatInfo and keeps them in step
 * with the dmPetBird it hatches. Definitions or an archetype supply the starting stats.
 * OnPlaceBirdInWorld fills the live bird from those stats and links it by reference and by id.
 * OnPetRemovedFromWorld copies the bird's current stats back and unlinks it. Saving writes the
 * stats, name and link id, and PostLoadCleanup restores the link from that id. Item card text and
 * sprite switch from egg to bird once it has ever hatched.
 */
using System.Xml;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace DungeonMans {

	public class dmBirdEgg : dmEquippable, IBirdFood {

		/// <summary>
		/// Per-egg stat block; every stat, gene, chroma and wound query on this class reads it, and
		/// it is the source for filling the live bird.
		/// </summary>
		BirdStatInfo						myStatInfo;
        protected int                       birdLevel;
        protected bool                      bBirdHasBeenNamed;              
        protected bool                      bBirdHasEverHatched;

        protected string                    birdName;
        private int                         spriteVariantIdx;               // which of the 8 bird egg tiles are we using?

        /// <summary>
        /// Live bird while it exists in the world; the id beside it is what survives a save and is
        /// used to find the bird again after loading, with 0 meaning no bird is linked.
        /// </summary>
        private dmPetBird                   birdPlacedInWorld;
        private int                         idBirdInWorld; // use id to track down birbs.
        
        public int GetAdjustmentForBirdStat(EBirdStatAxis axis)
        {
            return myStatInfo.birdStats[(int)axis];
        }

        public string GetPowerGene()
        {
            return "";
        }

        public int GetChampionPoints()
        {
            return myStatInfo.championPointsEarned;
        }

        public int GetGeneration()
        {
            return myStatInfo.generation;
        }

        public Dictionary<string,int> GetAllGenes()
        {
            return myStatInfo.powerGenesCollected;
        }

        public int BirdLevel
        {
            get { return birdLevel; }
        }

        public bool BirdHasEverHatched
        {
            get { return bBirdHasEverHatched; }
        }

        public string BirdName
        {
            get { return birdName;  }
        }

        public void SetNewEggText(string newName, string newFlavor)
        {
            // Sets both unique flags so the custom name and flavor text are used for this item.
            this.Name = newName;
            this.flavorText = newFlavor;
            this.bHasUniqueName = true;
            this.bHasUniqueFlavorText = true;
        }

        public void SetNewBirdName(string newName)
        {
            birdName = newName;
            // The item is named after the bird, e.g. "Pip" gives "Pip's Egg".
            this.Name = birdName + "'s Egg";
            this.bHasUniqueName = true;
            this.bHasUniqueFlavorText = true;
        }

        /// <summary>
        /// Order matters: stats are built first, then scaled to the egg's level, then the name and
        /// the sprite chosen from the stats are applied on top.
        /// </summary>
        public void FillBirdStatsFromInfo(dmPetBird fillThisBird)
        {
            fillThisBird.BuildFromInfo(myStatInfo);
            fillThisBird.ScaleMonsterToThreatLevel(this.birdLevel, true);

            fillThisBird.Name = birdName;

            fillThisBird.sprite = dmPetBird.DetermineSpriteForBirdStats(myStatInfo);
        }

        public override void BuildFromEntityDef( dvDefInfo def )
		{
            // A fresh stat block is made before parsing so the two stat-axis keys have somewhere
            // to go.
            myStatInfo = new BirdStatInfo();
			string kName = null;
			string kValue = null;
			def.ResetCounter();
			while (def.GetKeyAndValue( ref kName, ref kValue ))
			{
				// Keys are matched case-insensitively; keys not listed here are ignored at this
				// level and left for the base class, which is given the same definition
				// afterwards.
				kName = kName.ToLowerInvariant();
				switch( kName )
				{
                    case "birdlevel":
                        this.birdLevel = dmUtilities.GetIntValue(kValue);
                        break;

				
                    case "tough_speedy":
                        this.myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy] = dmUtilities.GetIntValue(kValue);
                        break;

                    case "ranged_melee":
                        this.myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee] = dmUtilities.GetIntValue(kValue);
                        break;
				}

				def.Advance();
			}

			base.BuildFromEntityDef( def );
		}


		public override void InitFromArchetype( dmObject _arc )
		{
            base.InitFromArchetype( _arc );

            dmBirdEgg dbeCast = _arc as dmBirdEgg;
            this.birdLevel = dbeCast.birdLevel;
            // A new stat block is filled with CopyFrom instead of keeping the archetype's
            // reference, so later changes to this egg's stats do not touch the archetype object.
            myStatInfo = new BirdStatInfo();
            myStatInfo.CopyFrom(dbeCast.myStatInfo);
		}


        public void SealPower(string powerName)
        {
            this.myStatInfo.SealPower(powerName);
            
            // If the bird is out, it is rebuilt at once so the sealed power takes effect on the
            // live bird.
            if ( this.birdPlacedInWorld != null )
            {
                FillBirdStatsFromInfo(birdPlacedInWorld);
            }
        }

        public void RecordBirdStatus(dmPetBird birdo)
        {
            myStatInfo.CopyFrom(birdo.GetStatInfo());
        }

        private void RandomizeChroma()
        {
            myStatInfo.bEnableChromification = true;
            myStatInfo.chromaTopCoat = dmUtilities.RollDice("1d32");
            myStatInfo.chromaBottomCoat = dmUtilities.RollDice("1d32");
        }

        public void OnPlaceBirdInWorld(dmPetBird petBird)
        {
            // Naming happens only on the first hatching; later placements keep the existing name.
            if (this.bBirdHasEverHatched == false)
            {
                this.bBirdHasEverHatched = true;
                petBird.NameBirdOnFirstHatching();
            }
            // The bird's level follows the hero's current level each time it is placed, and the
            // stats are rebuilt at that level.
            this.birdLevel = dmUtilities.theGame.dungeonMans.iLevel;
            FillBirdStatsFromInfo(petBird);

            this.birdPlacedInWorld = petBird;
            idBirdInWorld = petBird.m_id;

            //  A BIRD WAS PUT IN EXISTENCE! 
            dmGazetteer.SetMapScriptVar_String("pets_unlocked", "true", "overworld", dmScriptVar.EVarFlags_Action.action_none);

            // Disguise priority: the egg's own disguise wins; otherwise any status effect on the
            // bird that causes a disguise is applied, the last such effect in the list ending up
            // in effect; with neither, the disguise is cleared with empty strings.
            if (bCausesDisguise)
            {
                petBird.SetDisguiseSprite(strDisguiseSprite, strDisguiseSpriteIdleAnim);
            }
            else
            {
                bool bDisguisedByStatus = false;
                foreach (dmStatusEffect effect in petBird.statusEffects)
                {
                    if (effect.bCausesDisguise)
                    {
                        petBird.SetDisguiseSprite(effect.strDisguiseSprite, effect.strDisguiseSpriteIdleAnim);
                        bDisguisedByStatus = true;
                    }
                }

                if (!bDisguisedByStatus)
                {
                    petBird.SetDisguiseSprite("", "");
                }
            }
        }

        /// <summary>
        /// Opens the text dialog pre-filled with the current bird name and wires the submit and
        /// cancel callbacks below.
        /// </summary>
        public void RenameBird()
        {
            dmGame theGame = dmUtilities.theGame;
            theGame.TurnOffAllDialogModes();

            string strDialog = "What is this bird's new name?";

            theGame.dialogTextBox.Activate(strDialog, this.BirdName);
            theGame.dialogTextBox.funcOnSubmit = func_SubmitNameForPet;
            // Cancelling keeps the name the bird has.
            theGame.dialogTextBox.funcOnCancel = func_CancelNameForPet;

        }

        bool func_CancelNameForPet(string newName)
        {
            return true;
        }

        bool func_SubmitNameForPet(string newName)
        {
            
            // SetNewBirdName then replaces this with newName plus "'s Egg", so that is the item
            // name that results.
            this.Name = newName;

            this.SetNewBirdName(newName);

            // we have to update its name in the dmPetBird instance, if we have one
            if (this.birdPlacedInWorld != null)
            {
                this.birdPlacedInWorld.Name = newName;
            }
            return true;
        }

		public override void WriteItemToSaveGame( EvlatroWriter_XML writer )
		{
			// Writes this class's element first and closes it before the base class writes its own
			// data; ReadItemFromSaveGame reads in that same order.
			writer.WriteStartElement( "dmBirdEgg" );

            writer.WriteElementString("birdname", this.birdName);
            writer.WriteElementString("bHasHatched", this.bBirdHasEverHatched.ToString());
            writer.WriteElementString("birdstats", this.myStatInfo.GetSaveDataString());

            writer.WriteElementString("spritevariant", spriteVariantIdx.ToString());
            // The link id is written only while a bird is out, so a loaded egg keeps id 0 and
            // PostLoadCleanup skips the lookup when none was.
            if (birdPlacedInWorld != null)
            {
                writer.WriteElementString("idBirdInWorld", idBirdInWorld.ToString());
            }

			writer.WriteEndElement();

			// let the parents write any data they need to write now?
			base.WriteItemToSaveGame( writer );
		}


		public override void ReadItemFromSaveGame( XmlReader reader, dmGame theGame )
		{
			// Only consumes data when positioned on this class's element; child elements are read
			// until the closing tag, which is then consumed before the base class reads its part.
			if( reader.NodeType == XmlNodeType.Element && reader.Name == "dmBirdEgg" )
			{
				reader.Read();

				while (reader.NodeType != XmlNodeType.EndElement)
				{
					switch( reader.Name )
					{
                        case "birdname":
                            birdName = reader.ReadElementContentAsString();
                            break;
                        case "bHasHatched":
                            bBirdHasEverHatched = dmUtilities.ParseBoolean( reader.ReadElementContentAsString() );
                            break;
                        case "birdstats":
                            // The stat block may not exist yet on a loaded item, so it is created
                            // before parsing the saved string into it.
                            if (myStatInfo == null)
                            {
                                myStatInfo = new BirdStatInfo();
                            }
                            myStatInfo.LoadFromSaveDataString(reader.ReadElementContentAsString());
                            break;
                        case "spritevariant":
                            spriteVariantIdx = reader.ReadElementContentAsInt();
                            break;
                        case "idBirdInWorld":
                            idBirdInWorld = reader.ReadElementContentAsInt();
                            break;
					}
				}
				reader.ReadEndElement();
			}

            // let the parents read any data they need to read now
            base.ReadItemFromSaveGame( reader, theGame );
		}

        public dmSprite GetBirdSprite()
        {
            // A disguised egg shows its disguise sprite by name; otherwise the sprite is derived
            // from the bird's stats.
            if (this.bCausesDisguise)
            {
                return dmUtilities.theGame.theRenderer.GetSpriteByName(this.strDisguiseSprite);
            }

            return dmPetBird.DetermineSpriteForBirdStats(this.myStatInfo);
        }

        public Point GetStatAxis()
        {
            // X is the tough/speedy axis value and Y the ranged/melee axis value.
            return new Point(myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy], myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee]);
        }

        public List<string> GetPowersUnlockedArchetypes()
        {
            return myStatInfo.powersUnlockedArchetypes;
        }

        public void SetStatInfo(BirdStatInfo newBirdStats)
        {
            myStatInfo.CopyFrom(newBirdStats);
        }

        public BirdStatInfo GetStatInfo()
        {
            return myStatInfo;
        }

        protected override int GetItemDataPrimaryStrings(ref string strType, ref string strBigNumber, ref string strData, dmItem comparisonItem)
        {
            strType = GetItemDataString();
            strBigNumber = "";

            // The big-number slot is left empty and the data line shows only wounded or healthy.
            strData = (this.myStatInfo.bWounded) ? "^1Wounded!^7" : "Healthy";

            return 0;
        }

        /// <summary>
        /// Writes lines into strData starting at index and returns the next free index: two stat
        /// lines and an optional wound line once hatched, a hatching hint before that, and a
        /// disguise line when the item disguises and has a non-empty disguise_name script variable.
        /// </summary>
        public override int GetItemDataSecondaryStrings_Internal(ref string[] strData, int index)
        {
            if (this.bBirdHasEverHatched == true)
            {
                
                strData[index++] = dmPetBird.GetFriendlyStatDisplay(myStatInfo.birdStats[(int)EBirdStatAxis.toughspeedy], "Tough", "Swift");
                strData[index++] = dmPetBird.GetFriendlyStatDisplay(myStatInfo.birdStats[(int)EBirdStatAxis.rangedmelee], "Ranged", "Melee");

                if ( myStatInfo.bWounded )
                {
                    strData[index++] = birdName + " is hurt, bring them back to Professor Hatch at the Academy to heal their wounds.";
                }
            }
            else
            {
                strData[index++] = "Equip this egg and use your ^3Battlebird Whistle^7 to hatch it.";
            }

            if ( bCausesDisguise == true )
            {
                string strDisguiseName = GetScriptVar("disguise_name");
                if ( string.IsNullOrEmpty(strDisguiseName) == false )
                {
                    strData[index++] = "Disguise: " + strDisguiseName;
                }
            }

            return index;
        }

        public override bool CanStackWith(dmItem otherItem)
        {
            // Each egg carries its own bird, so it never stacks with any other item.
            return false;
        }

        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();

            // With standard dice notation "1d8-1" gives 0 to 7, one per egg tile, and the tile's
            // column is chosen in 64-pixel steps, e.g. variant 3 gives xLoc 192.
            spriteVariantIdx = dmUtilities.RollDice("1d8-1");
            sprite.xLoc = 64 * spriteVariantIdx;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            // The saved variant is reapplied since the sprite position is not itself saved here.
            sprite.xLoc = 64 * spriteVariantIdx;
            if ( idBirdInWorld != 0 )
            {
                birdPlacedInWorld = dmUtilities.GetGameActorByID(idBirdInWorld) as dmPetBird;
            }
        }

        public void OnPetRemovedFromWorld(dmPetBird removeThisPet)
        {
            // Stats are copied back from the live bird before unlinking, so progress made while
            // out is kept on the egg.
            RecordBirdStatus(removeThisPet);
            birdPlacedInWorld = null;
            this.idBirdInWorld = 0;
        }

        public bool IsChromaEnabled()
        {
            return this.myStatInfo.bEnableChromification;
        }
        public int GetChromaTopCoat()
        {
            return myStatInfo.chromaTopCoat;
        }
        public int GetChromaBottomCoat()
        {
            return myStatInfo.chromaBottomCoat;
        }
        public void SetChromaTopCoat(int c)
        {
            myStatInfo.chromaTopCoat = c;
        }
        public void SetChromaBottomCoat(int c)
        {
            myStatInfo.chromaBottomCoat = c;
        }

        public void ToggleBottomSheen()
        {
            myStatInfo.bottomCoatSheen = !myStatInfo.bottomCoatSheen;
        }

        public void ToggleTopSheen()
        {
            myStatInfo.topCoatSheen = !myStatInfo.topCoatSheen;
        }

        public bool GetTopSheen()
        {
            return myStatInfo.topCoatSheen;
        }

        public bool GetBottomSheen()
        {
            return myStatInfo.bottomCoatSheen;
        }

        public void SetChromaEnabled( bool b )
        {
            myStatInfo.bEnableChromification = b;
        }


        /// <summary>
        /// Copies only the chroma switch, both coat values and both sheen flags into the
        /// destination; other stats there are untouched.
        /// </summary>
        public void CopyChromaValues(BirdStatInfo bsiDestination)
        {
            bsiDestination.bEnableChromification = this.myStatInfo.bEnableChromification;
            bsiDestination.chromaTopCoat = this.myStatInfo.chromaTopCoat;
            bsiDestination.chromaBottomCoat = this.myStatInfo.chromaBottomCoat;
            bsiDestination.topCoatSheen = this.myStatInfo.topCoatSheen;
            bsiDestination.bottomCoatSheen = this.myStatInfo.bottomCoatSheen;
        }

        public override dmSprite GetSpriteForItemCard()
        {
            // Before the first hatching the card shows the egg sprite; after it, the bird's (or
            // disguise) sprite.
            if (bBirdHasEverHatched)
            {
                return GetBirdSprite();
            }

            return this.sprite;
        }
    }
}
