/*
 * Holds three lists of lowercase names treated as friendly, enemy or neutral, filled from entity
 * definition keys matched by prefix and shared with the archetype on instancing.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public class dmAllegiance : dmObject
    {
        public List<string> friendlies;
        public List<string> enemies;
        public List<string> neutral;

        public dmAllegiance() : base()
        {
            friendlies = new List<string>();
            enemies = new List<string>();
            neutral = new List<string>();
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmAllegiance arc = (dmAllegiance)_arc;
            // Assigns the archetype's list references rather than copying them, so every instance
            // and the archetype share the same three lists.
            friendlies = arc.friendlies;
            enemies = arc.enemies;
            neutral = arc.neutral;

            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null, strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                // Matching is by prefix, so "friend1" and "friends" both add to friendlies, and
                // "enemy_2" adds to enemies. Values are lowercased, so later name checks must use
                // lowercase.
                if (strKey.Length >= 6 && strKey.Substring(0, 6) == "friend")
                    friendlies.Add(strValue.ToLowerInvariant());
                if (strKey.Length >= 5 && strKey.Substring(0, 5) == "enemy")
                    enemies.Add(strValue.ToLowerInvariant());
                if (strKey.Length >= 7 && strKey.Substring(0, 7) == "neutral")
                    neutral.Add(strValue.ToLowerInvariant());
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

    }
}
