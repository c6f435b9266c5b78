/*
 * Describes one renowned-item boon as generator data: its type, a description and a list of boon
 * data strings. BuildFromEntityDef reads these from a def's key/value pairs, and InitFromArchetype
 * copies them from an archetype into a new instance.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using Microsoft.Xna.Framework;


namespace DungeonMans
{
    public class dmRenownedItemBoon : dmGeneratorData
    {
        public enum EBoonType
        {
            monster_damage,
            element_damage,
            base_health,
            magic_find,
            healing_bonus,
            power_modifier, // Power mod changes total hardpoints
            MAX
        }
        public EBoonType boonType;
        public List<string> specificBoonData;
        public string boonDescription;


        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
            specificBoonData = new List<string>();

            string key = null;
            string value = null;

            // Iterate through the def, grabbing key/value pairs 
            // Depending on Key, we do things...
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                // Every key containing "boondata" is collected in the order met; the check runs
                // before the switch, where such keys match no case.
                if (key.Contains("boondata"))
                {
                    specificBoonData.Add(value);
                }
                switch (key)
                {
                    case "name":
                        {
                            strName = value;
                            break;
                        }
                    case "boontype":
                        {
                            string boonTypeString = value.ToLowerInvariant();
                            // The value is lowercased before Enum.Parse, which is case-sensitive
                            // here, so it matches the lowercase member names; an unknown name
                            // throws.
                            boonType= (EBoonType)Enum.Parse(typeof(EBoonType), boonTypeString);

                            break;
                        }
                   case "boondescription":
                        {
                            boonDescription = value;
                            break;
                        }
                }

                // Steps the def to the next pair before GetKeyAndValue is called again.
                def.Advance();
            }
        }

       

        public override void InitFromArchetype(dmGeneratorData _arc) 
        {
            // If the archetype is not a dmRenownedItemBoon, arc is null and the next line throws.
            dmRenownedItemBoon arc = _arc as dmRenownedItemBoon;
            boonDescription = arc.boonDescription;
            // A new list is made so the instance does not share the archetype's list object.
            specificBoonData = new List<string>();
            dmUtilities.AddAllItemsFrom<string>(specificBoonData, arc.specificBoonData);
            boonType = arc.boonType;

        }
    }
}
