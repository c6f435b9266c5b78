/*
 * Holds an encounter template read from a definition. Keys starting with tag become lowercase
 * tags, difficulty sets an integer, and class is ignored. Every other key is taken as a monster
 * name, with its value kept as an unparsed quantity string. InitFromArchetype appends the
 * archetype's tags and elements. GetSpriteNameForRandomCreatureInEncounter picks one element at
 * random and returns its actor archetype's sprite name.
 */
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmEncounterData : dmGeneratorData
    {
        public List<dmEncounterElement> encounterElements;

        public int iDifficulty;

        public List<string> strTags;

        public dmEncounterData()
        {
            iDifficulty = 0;
            encounterElements = new List<dmEncounterElement>();
            strTags = new List<string>();
        }

        public override void BuildFromEntityDef( dvDefInfo def )
        {
            string key=null;
            string value=null;

            def.ResetCounter();

            while ( def.GetKeyAndValue( ref key, ref value ) )
            {
                key = key.ToLowerInvariant();

                // Any key beginning with these letters adds a tag, such as tag1 and tag2, so
                // several tags can be listed.
                if ( key.Substring( 0, 3 ) == "tag" )
                {
                    string tag = value.ToLowerInvariant();
                    strTags.Add( tag );
                }
                else if ( key == "difficulty" )
                {
                    iDifficulty = dmUtilities.GetIntValue( value );
                }
                else if ( key == "class" )
                {
                    // Leftover from the char_doc days
                }
                else
                {
                    // Monster name etc.
                    dmEncounterElement elementToAdd = new dmEncounterElement();
                    // Keys are lowercased, so monster names are stored in lowercase. A pair Goblin
                    // / 2-3 gives monster goblin and quantity "2-3".
                    elementToAdd.monster = key;
                    elementToAdd.quantity = value;
                    encounterElements.Add( elementToAdd );
                }
                def.Advance();
            }

            base.BuildFromEntityDef( def );
        }

        public override void InitFromArchetype( dmGeneratorData _arc )
        {
            dmEncounterData archetype = (dmEncounterData)_arc;

            iDifficulty = archetype.iDifficulty;

            foreach ( string strTag in archetype.strTags )
            {
                strTags.Add( strTag );
            }

            foreach ( dmEncounterElement element in archetype.encounterElements )
            {
                encounterElements.Add( element );
            }

            base.InitFromArchetype( _arc );
        }

        public string GetSpriteNameForRandomCreatureInEncounter()
        {
            // Needs at least one element: with an empty list, the modulo divides by zero.
            return dmUtilities.theGame.GetActorArchetype( encounterElements[ dmUtilities.RandomInt() % encounterElements.Count ].monster ).spriteName;
        }

    }
}
