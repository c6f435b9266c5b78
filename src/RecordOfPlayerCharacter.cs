/*
 * Records a past hero for the save file. WriteToSaveGame emits a fixed sequence of child elements
 * inside a RecordOfPlayerCharacter element. ReadFromSaveGame reads them back strictly by position
 * and ignores element names, so both methods must list the fields in the same order. The academy
 * items are stored as a count followed by that many entries. The last two fields are read only
 * when the save file's gazetteer version is new enough.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DungeonMans
{
    public class RecordOfPlayerCharacter
    {
        public string strName;
        public bool bWasAcceptedByAcademy;
        public bool bIsAlive;
        public int iFinalLevel;
        public string strClassName;
        public string strDeathLocation;
        public bool bIsUsedInWorld;
        public string strHeroSprite;
        public bool bHasBeenCollectedByFutureGraduate;
        public string strEnemyRival;
        public int iDeathLocation_GDE_ID;
        public int iDeathLocation_Floor;
        public string strWeaponArchOnDeath;
        public string strArmorArcOnDeath;
        public bool bIsTeacher;
        public bool bRetired;
        public HeroCareerStatus careerStatus;

        public List<string> strAcademyItemArcs;
        public string strBestMasteryArc;
        public string strDungeonmansWhoIsTryingToAvengeMe;

        public RecordOfPlayerCharacter()
        {
            // Starts empty so that the ToString call on it in WriteToSaveGame has a value when no
            // sprite was ever assigned.
            strHeroSprite = "";
            strAcademyItemArcs = new List<string>();
        }

        public void WriteToSaveGame( EvlatroWriter_XML writer, dmGame theGame )
        {
            writer.WriteStartElement( "RecordOfPlayerCharacter" );

            writer.WriteElementString( "name", strName );
            writer.WriteElementString( "hero", bWasAcceptedByAcademy.ToString() );
            writer.WriteElementString( "alive", bIsAlive.ToString() );
            writer.WriteElementString( "level", iFinalLevel.ToString() );
            writer.WriteElementString( "class", strClassName );
            writer.WriteElementString( "deathloc", strDeathLocation );
            writer.WriteElementString( "used", bIsUsedInWorld.ToString() );
            writer.WriteElementString( "herosprite", strHeroSprite.ToString() );
            writer.WriteElementString( "deathloc_gde", iDeathLocation_GDE_ID.ToString() );
            writer.WriteElementString( "deathloc_floor", iDeathLocation_Floor.ToString() );

            writer.WriteElementString( "deathweaponarc", strWeaponArchOnDeath );
            writer.WriteElementString( "deatharmorarc", strArmorArcOnDeath );

            writer.WriteElementString( "bestmasteryarc", strBestMasteryArc );

            // Written in lowercase because ReadFromSaveGame reads it with
            // ReadElementContentAsBoolean, which accepts only the XML Schema forms such as "true"
            // and "false", not "True". The same holds for isteacher and retired.
            writer.WriteElementString( "bcollected", bHasBeenCollectedByFutureGraduate.ToString().ToLowerInvariant() );
            writer.WriteElementString( "rival", strEnemyRival );

            writer.WriteElementString( "isteacher", bIsTeacher.ToString().ToLowerInvariant() );

            // Example: two academy items produce numacademyitems = 2, then academyitem_0 and
            // academyitem_1. The reader relies only on the count and never checks the index suffix
            // in the names.
            int numAcadItems = strAcademyItemArcs.Count;
            writer.WriteElementString( "numacademyitems", numAcadItems.ToString() );

            for ( int i = 0; i < numAcadItems; i++ )
            {
                writer.WriteElementString( "academyitem_" + i.ToString(), strAcademyItemArcs[ i ] );
            }

            writer.WriteElementString( "retired", bRetired.ToString().ToLowerInvariant() );

            // Stored as the enum's integer value and cast back on load, so renumbering
            // HeroCareerStatus members changes what existing saves load as.
            writer.WriteElementString( "careerstatus", ( (int)careerStatus ).ToString() );

            writer.WriteEndElement();
        }

        public void ReadFromSaveGame( XmlReader reader, dmGame theGame )
        {
            // Each read consumes the next element whatever its name is, so any change to the order
            // of writes in WriteToSaveGame must be mirrored here.
            reader.ReadStartElement();

            strName = reader.ReadElementContentAsString();
            bWasAcceptedByAcademy = dmUtilities.ParseBoolean( reader.ReadElementContentAsString() );
            bIsAlive = dmUtilities.ParseBoolean( reader.ReadElementContentAsString() );
            iFinalLevel = dmUtilities.GetIntValue( reader.ReadElementContentAsString() );
            strClassName = reader.ReadElementContentAsString();
            strDeathLocation = reader.ReadElementContentAsString();
            bIsUsedInWorld = dmUtilities.ParseBoolean( reader.ReadElementContentAsString() );
            strHeroSprite = reader.ReadElementContentAsString();
            iDeathLocation_GDE_ID = reader.ReadElementContentAsInt();
            iDeathLocation_Floor = reader.ReadElementContentAsInt();

            strWeaponArchOnDeath = reader.ReadElementContentAsString();
            strArmorArcOnDeath = reader.ReadElementContentAsString();

            strBestMasteryArc = reader.ReadElementContentAsString();
            bHasBeenCollectedByFutureGraduate = reader.ReadElementContentAsBoolean();
            strEnemyRival = reader.ReadElementContentAsString();

            bIsTeacher = reader.ReadElementContentAsBoolean();

            int numAcademyItems = reader.ReadElementContentAsInt();
            
            // Replaced rather than appended to, so loading into an existing record does not keep
            // its old items.
            strAcademyItemArcs = new List<string>();

            for ( int i = 0; i < numAcademyItems; i++ )
            {
                strAcademyItemArcs.Add( reader.ReadElementContentAsString() );
            }

            // Saves older than these versions still hold retired or careerstatus elements, but
            // they are not read; the fields keep whatever values they already had.
            if ( theGame.Global_GazetteerVersionInSaveFile >= DungeonmansGazetteerVersions.v10_Rival )
            {
                bRetired = reader.ReadElementContentAsBoolean();
            }

            if ( theGame.Global_GazetteerVersionInSaveFile >= DungeonmansGazetteerVersions.v15_Retirement )
            {
                careerStatus = (HeroCareerStatus)reader.ReadElementContentAsInt();
            }

            reader.ReadEndElement();
        }
    }
}
