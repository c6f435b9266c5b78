/*
 * Models a memorial left where a past hero died, built from that hero's record.
 * BuildFromHeroRecord sets the XP award, the stat bonus rank, the academy item archetypes and, for
 * heroes of level 5 or more, a named magic item, and it posts a dungeon-sense message. When a hero
 * steps onto the memorial, EncroachedBy shows a dialog, grants all of these, updates the dead
 * hero's record and the dungeon's gazetteer entry, and removes the memorial. The ghost form
 * changes only the dialog and the record update, asking the visitor to avenge the dead hero; it
 * also bobs in Update and takes the dead hero's sprite in PostLoadCleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace DungeonMans
{
    public class dmDeadDungeonmansMemorial : dmUsableActor
    {
        /// <summary>
        /// BuildFromHeroRecord sets this to a quarter of the XP listed for the dead hero's level,
        /// with the level index capped at 9.
        /// </summary>
        public int iXPToAward;
        /// <summary>
        /// Key used to look up the dead hero's record in the gazetteer, both on collection and when
        /// a ghost is reloaded.
        /// </summary>
        public string strNameOfHero;
        public dmItem itemToBestow;
        /// <summary>
        /// Archetype names only; each item is spawned fresh when the memorial is collected.
        /// </summary>
        public List<string> academyItems;
        public bool bIAmAGhost;
        /// <summary>
        /// Amount added to each of the first four base stats on collection; BuildFromHeroRecord
        /// sets it to the final level divided by 6, plus 1.
        /// </summary>
        public int iMemorialRank;

        /// <summary>
        /// The list is created before the base call so it exists before save data or a hero record
        /// fills it.
        /// </summary>
        public override void InitFromArchetype( dmObject _arc )
        {
            academyItems = new List<string>();
            base.InitFromArchetype( _arc );
        }

        public override void BuildFromEntityDef( dvDefInfo def )
        {
            base.BuildFromEntityDef( def );
        }

        /// <summary>
        /// The save layout is positional: ReadFromSaveGame reads these elements in exactly this
        /// order and ignores their names, so any change here must be matched there. With an item,
        /// its archetype name is followed by the item's own save block; without one, the element
        /// holds "none".
        /// </summary>
        public override void WriteToSaveGame( EvlatroWriter_XML writer )
        {
            writer.WriteStartElement( "dmDeadDungeonmansMemorial" );
            writer.WriteElementString( "xptoaward", iXPToAward.ToString() );
            writer.WriteElementString( "strNameOfHero", strNameOfHero );
            // Lowercased because ReadElementContentAsBoolean accepts the XML forms "true" and
            // "false", not "True".
            writer.WriteElementString( "ghost", bIAmAGhost.ToString().ToLowerInvariant() );
            if ( itemToBestow != null )
            {
                writer.WriteElementString( "itemArchetype", itemToBestow.ArchetypeName );
                itemToBestow.WriteToSaveGame( writer );
            }
            else
            {
                writer.WriteElementString( "itemtobestow", "none" );
            }
            writer.WriteElementString( "num_academy_items", academyItems.Count.ToString() );
            foreach ( string acadItem in academyItems )
            {
                writer.WriteElementString( "itam", acadItem );
            }
            writer.WriteElementString( "rank", iMemorialRank.ToString() );

            writer.WriteEndElement();
            base.WriteToSaveGame( writer );
        }

        /// <summary>
        /// Reads the fields one after another in the order WriteToSaveGame wrote them, and only
        /// when the reader is on this class's element; the base block is read afterwards in either
        /// case.
        /// </summary>
        public override void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmDeadDungeonmansMemorial" )
            {
                reader.Read();
                iXPToAward = reader.ReadElementContentAsInt();
                strNameOfHero = reader.ReadElementContentAsString();
                bIAmAGhost = reader.ReadElementContentAsBoolean();
                // Any name other than "none" is spawned as an item, which then reads its own block
                // from the current position.
                string strItemArch = reader.ReadElementContentAsString();
                if ( strItemArch != null && strItemArch != "none" )
                {
                    itemToBestow = theGame.SpawnItemFromArchetype( strItemArch, -1 );
                    itemToBestow.ReadFromSaveGame( reader, theGame );
                }
                // The count has to come first because the item names that follow have no closing
                // marker of their own.
                int iNumItems = reader.ReadElementContentAsInt();
                if ( iNumItems > 0 )
                {
                    for ( int i = 0; i < iNumItems; i++ )
                    {
                        academyItems.Add( reader.ReadElementContentAsString() );
                    }
                }
                // Older saves have no rank element, so iMemorialRank stays 0 and gives no stat
                // bonus.
                if ( (int)dmUtilities.theGame.Global_ActorVersionInSaveFile >= 3 )
                {
                    iMemorialRank = reader.ReadElementContentAsInt();
                }

                // Consumes the closing tag so the base class reads its own block next.
                reader.ReadEndElement();
            }
            base.ReadFromSaveGame( reader, theGame );
        }

        /// <summary>
        /// Only heroes collect the memorial. The single response is a random thank-you line, which
        /// the ghost branch replaces.
        /// </summary>
        public override bool EncroachedBy( dmActor encroacher, dmGame theGame )
        {
            if ( encroacher is dmHero )
            {
                dmHero hero = ( dmHero )encroacher;
                dmDialogBox theDialog = new dmDialogBox();
                theDialog.dialogInstigator = this;
                theDialog.iNumResponses = 1;
                theDialog.dialogResponses[0] = GetDialogResponseString();
                // The record found by name supplies the rival's name and the final level used for
                // blueprints, and it receives the avenger or collected flags.
                RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter( strNameOfHero, false );
                string strDiag = null;
                if ( bIAmAGhost )
                {
                    strDiag = "Hello ^5" + hero.Name + "^7. Look how strong you've become! The Academy must be very proud of you. ";
                    strDiag += "I've been here so long, unavenged, waiting for someone with the stremf to crush ^1" + rec.strEnemyRival + "^7. Will that be you? Slaughter that monster, and we'll speak again. Or, be slaughtered by him, and then we can hang out and talk about dungeon stuff.";
                    theDialog.dialogResponses[0] = "I'll avenge you!";
                    // The ghost branch records the visitor as the avenger but does not mark the
                    // record collected, unlike the other two branches.
                    rec.strDungeonmansWhoIsTryingToAvengeMe = hero.Name;
                }
                else
                {
                    if ( itemToBestow == null )
                    {
                        strDiag = "^5" + strNameOfHero + "^7 was not a very powerful Dungeonmans, but even the most junior graduate from the Academy has a force of will far stronger than the average mans. Some small essence of ^5" + strNameOfHero + "^7 lingers here, and as you approach it swirls around you, bestowing what power it can.";
                        rec.bHasBeenCollectedByFutureGraduate = true;
                    }
                    else
                    {
                        strDiag = "^5" + strNameOfHero + "^7 was a Dungeonmans of some power. The courage and fire of great heroes burns hot, and the power here is so great that there lies here one of ^5" + strNameOfHero + "'s^7 implements of battle!";
                        rec.bHasBeenCollectedByFutureGraduate = true;
                    }
                }
                theDialog.strDialogText = strDiag;
                // Rewards are granted in every branch, the ghost one included: XP, the bestowed
                // item, freshly spawned academy items and the stat bonus.
                hero.AwardXP( iXPToAward, true );
                if ( itemToBestow != null )
                {
                    hero.GiveItemToCharacter( itemToBestow, 1 );
                }
                foreach ( string academyItem in academyItems )
                {
                    dmItem acadItem = theGame.SpawnItemFromArchetype( academyItem, -1 );
                    // Blueprints are built at the dead hero's final level.
                    if ( acadItem is dmBlueprintItem )
                    {
                        ( acadItem as dmBlueprintItem ).CreateBlueprintData( rec.iFinalLevel );
                    }
                    hero.GiveItemToCharacter( acadItem, 1 );
                }

                // Adds iMemorialRank to the stats cast from 0 to 3. A rank of 0 changes nothing
                // and also skips the log line.
                for ( int stat = 0; stat < 4; ++stat )
                {
                    hero.PermanentlyAdjustBaseStat( ( CharacterStat )stat, iMemorialRank );
                }
                if ( iMemorialRank > 0 )
                {
                    theGame.AddStringToLog( "^5All stats increased by " + iMemorialRank.ToString() + "!" );
                }

                theGame.SpawnDialog( theDialog );
                // The memorial is removed right after its dialog is spawned, so it can be
                // collected only once.
                RemoveMeFromGame( theGame );
                // When no uncollected dead heroes remain for this dungeon, an unavenged entry
                // becomes visited; any other status is left as it is.
                dmDungeonLevel dungeon = theGame.theCurrentLevel as dmDungeonLevel;
                if ( dungeon != null )
                {
                    int index = 0;
                    GazetteerDungeonEntry entry = dmGazetteer.GetGDEForDungeon( dungeon.levelName, ref index );
                    List<RecordOfPlayerCharacter> lotsaChars = dmGazetteer.GetUncollectedDungeonmansWhoDiedHere( entry );
                    if ( lotsaChars == null || lotsaChars.Count == 0 )
                    {
                        if ( entry.status == LocationStatus.unavenged )
                        {
                            entry.status = LocationStatus.visited;
                        }
                    }
                }
            }
            return base.EncroachedBy( encroacher, theGame );
        }

        /// <summary>
        /// Picks one of three thank-you lines, using a random value modulo 3.
        /// </summary>
        private string GetDialogResponseString()
        {
            string strRetVal = null;
            switch ( dmUtilities.RandomInt() % 3 )
            {
                case 0:
                    strRetVal = "Thanks " + strNameOfHero + ", I won't let you down!";
                    break;
                case 1:
                    strRetVal = ("Rest easy " + strNameOfHero + ", you did your part.");
                    break;
                case 2:
                    strRetVal = ( "They still talk about you " + strNameOfHero + " in the Academy rec room. The legend will never die.");
                    break;

            }
            return strRetVal;
        }

        /// <summary>
        /// A ghost bobs on a sine wave: its offset is -22 plus 6 times sin(t * 6.28 * 0.25), so it
        /// moves between -28 and -16 with a period of about four seconds. It turns to face right
        /// when the hero stands to its right; this code never turns it back.
        /// </summary>
        public override void Update( dmGame theGame )
        {
            if ( bIAmAGhost )
            {
                iVerticalOffsetFromBottomOfSprite = -22 + ( int )( 6.0f * Math.Sin( theGame.dTotalGameSeconds * 6.28f * 0.25 ) );
                if ( theGame.dungeonMans != null && theGame.dungeonMans.Location.X > this.Location.X )
                {
                    bFacingRight = true;
                }
            }
            base.Update( theGame );
        }

        /// <summary>
        /// A ghost takes the dead hero's sprite from the record before the base cleanup runs.
        /// </summary>
        public override void PostLoadCleanup( dmGame theGame )
        {
            if ( bIAmAGhost )
            {
                RecordOfPlayerCharacter rec = dmGazetteer.GetRecordOfPlayerCharacter( strNameOfHero, false );
                sprite = theGame.theRenderer.GetSpriteByName( rec.strHeroSprite );
                sprite.xLoc = 256;
            }
            base.PostLoadCleanup( theGame );
        }

        /// <summary>
        /// Fills the memorial from a dead hero's record. XP is a quarter of
        /// RequiredExperienceToLevel[min(9, level)]. The rank for level 12 is 12/6 + 1 = 3, and for
        /// level 4 it is 1. The threat level starts at 0.
        /// </summary>
        public void BuildFromHeroRecord( RecordOfPlayerCharacter rec )
        {
            dmGame theGame = dmUtilities.theGame;
            strNameOfHero = rec.strName;
            iXPToAward = dmGazetteer.RequiredExperienceToLevel[Math.Min( 9, rec.iFinalLevel )];
            // 25% XP.
            iXPToAward = ( int )( iXPToAward * 0.25f );
            int iThreatLevel = 0;
            foreach ( string itemArc in rec.strAcademyItemArcs )
            {
                academyItems.Add( itemArc );
            }

            iMemorialRank = ( rec.iFinalLevel / 6 ) + 1;
            // Level 5 or higher raises the threat level to 1 and makes a bestowed item from the
            // weapon the hero died with, or failing that the armor. Enchantments come from tier 01
            // below level 8 and tier 02 from level 8 on, with separate families for staffs, ranged
            // weapons, other weapons and armor.
            if ( rec.iFinalLevel >= 5 )
            {
                iThreatLevel = 1;
                // 1 magic item.
                if ( rec.strWeaponArchOnDeath != null && rec.strWeaponArchOnDeath != "" )
                {
                    itemToBestow = theGame.SpawnItemFromArchetype( rec.strWeaponArchOnDeath, -1 );
                    if ( itemToBestow is dmWizardStaff )
                    {
                        itemToBestow.AddEnchantment( rec.iFinalLevel < 8 ? "mm_bestowed_item_magic_01" : "mm_bestowed_item_magic_02" );
                    }
                    else if ( itemToBestow is dmRangedWeapon )
                    {
                        itemToBestow.AddEnchantment( rec.iFinalLevel < 8 ? "mm_bestowed_item_ranged_01" : "mm_bestowed_item_ranged_02" );
                    }
                    else
                    {
                        itemToBestow.AddEnchantment( rec.iFinalLevel < 8 ? "mm_bestowed_item_melee_01" : "mm_bestowed_item_melee_02" );
                    }
                }
                else if ( !string.IsNullOrEmpty( rec.strArmorArcOnDeath ) )
                {
                    itemToBestow = theGame.SpawnItemFromArchetype( rec.strArmorArcOnDeath, -1 );
                    itemToBestow.AddEnchantment( rec.iFinalLevel < 8 ? "mm_bestowed_item_armor_01" : "mm_bestowed_item_armor_02" );
                }

                // Create and make sure the player knows it's here.
                if ( itemToBestow != null )
                {
                    // The magic plus is half the final level rounded down, so level 7 gives +3.
                    // The item is already identified and sensed, and it is renamed as the dead
                    // hero's own: the hero's name, "'s", then the item name.
                    itemToBestow.iMagicPlusToItem = ( rec.iFinalLevel / 2 );
                    itemToBestow.bHasBeenSpiderSensed = true;
                    itemToBestow.bIsIdentified = true;
                    itemToBestow.bIsMagic = true;
                    itemToBestow.Name = rec.strName + "'s " + itemToBestow.Name;
                    itemToBestow.bHasUniqueName = true;
                }
            }


            // Dungeon sense message
            wgWorldData level = theGame.theCurrentLevel;
            // With no current level the dungeon-sense message is skipped, though the item has
            // already been made.
            if ( level == null )
                return;

            // The message wording follows iThreatLevel, and the message is added with a 5d6 roll
            // as its second argument.
            switch ( iThreatLevel )
            {
                case 0:
                    level.AddDungeonSenseMessage( "You feel a faint breeze, and smell the tang of courage and the battlefield. A Dungeonmens has fallen here...", dmUtilities.RollDice( "5d6" ) );
                    break;
                case 1:
                    level.AddDungeonSenseMessage( "Your muscles suddenly tense, responding to the call of steel and vengeance. A powerful Dungeonmans has fallen here!", dmUtilities.RollDice( "5d6" ) );
                    break;
                case 2:
                    level.AddDungeonSenseMessage( "An electrifying feeling courses through you! This is the resting place of a truly mighty Dungeonmans whose spirit certainly lives on!", dmUtilities.RollDice( "5d6" ) );
                    break;
            }
        }
    }
}
