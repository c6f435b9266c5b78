/*
 * Holds one selectable hero appearance read from definition data: sprite name, gender, hero-select
 * name, skin tone, idle and flinch animation names, and an optional unlock key. Animations are
 * looked up from the renderer on first request and cached. Locked reports whether the unlock key
 * is missing from the game's unlocked collection.
 */
using System;
using System.Linq;

namespace DungeonMans
{
    public class dmHeroData : dmGeneratorData
    {
        public string strSpriteName;
        public CreatureGender gender;
        dmAnimation idleAnim;
        dmAnimation flinchAnim;
        public string strIdleAnimName;
        public string strFlinchAnimName;
        public string strHeroSelectName;
        /// <summary>
        /// When this is set, the hero stays locked until the game's strUnlockedHeroSpriteCollection
        /// contains this value.
        /// </summary>
        public string strLockedUnlessThisStringIsInOptions;

        public int iSkinToneID;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;

            def.ResetCounter();
            // The sprite name defaults to the definition's entity name, and a sprite key overrides
            // it.
            strSpriteName = def.entityName;
            while (def.GetKeyAndValue(ref key, ref val) == true)
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "sprite":
                        {
                            strSpriteName = val.ToLowerInvariant();
                            break;
                        }
                    case "gender":
                        {
                            // Several spellings map to each gender; an unrecognised value leaves
                            // gender as it was.
                            string genderString = val.ToLowerInvariant();
                            if (genderString == "male" || genderString == "mans")
                            {
                                gender = CreatureGender.male;
                            } 
                            else if (genderString == "female" || genderString == "ladymans" || genderString == "lady")
                            {
                                gender = CreatureGender.female;
                            } 
                            else if (genderString == "creature" || genderString == "monster" || genderString == "beast")
                            {
                                gender = CreatureGender.creature;
                            }
                            else if (genderString == "none")
                            {
                                gender = CreatureGender.other;
                            }
                            break;
                        }
                    case "idle":
                        {
                            strIdleAnimName = val.ToLowerInvariant();
                            break;
                        }
                    case "flinch":
                        {
                            strFlinchAnimName = val.ToLowerInvariant();
                            break;
                        }
                    case "name":
                        {
                            // Kept in its original case, unlike the other string values here,
                            // which are lowercased.
                            strHeroSelectName = val;
                            break;
                        }
                    case "skintone":
                        {
                            iSkinToneID = dmUtilities.GetIntValue(val);
                            break;
                        }
                    case "locked":
                        {
                            strLockedUnlessThisStringIsInOptions = val;
                            break;
                        }

                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            // The cast throws if the archetype is not a dmHeroData. The cached animations are not
            // copied, so this instance looks them up on first use.
            dmHeroData arc = (dmHeroData)_arc;

            strSpriteName = arc.strSpriteName;
            gender = arc.gender;
            strIdleAnimName = arc.strIdleAnimName;
            strFlinchAnimName = arc.strFlinchAnimName;
            strHeroSelectName = arc.strHeroSelectName;
            strLockedUnlessThisStringIsInOptions = arc.strLockedUnlessThisStringIsInOptions;
        }

        public dmAnimation GetIdleAnim()
        {
            // Looks the animation up by name only once and returns null when no name was given. A
            // lookup that returns null is not cached, so the next call tries again.
            if (idleAnim != null)
            {
                return idleAnim;
            }
            if (string.IsNullOrEmpty(strIdleAnimName))
            {
                return null;
            }
            idleAnim = dmUtilities.theGame.theRenderer.GetAnimByName(strIdleAnimName);
            return idleAnim;
        }
        public dmAnimation GetFlinchAnim()
        {
            if (flinchAnim != null)
            {
                return flinchAnim;
            }
            if (string.IsNullOrEmpty(strFlinchAnimName))
            {
                return null;
            }
            flinchAnim = dmUtilities.theGame.theRenderer.GetAnimByName(strFlinchAnimName);
            return flinchAnim;
        }
        public bool Locked()
        {
            // An empty unlock key means the hero is never locked. Otherwise the hero is locked
            // unless the unlocked collection exists and contains the key.
            if (string.IsNullOrEmpty(strLockedUnlessThisStringIsInOptions))
            {
                return false;
            }
            if (dmUtilities.theGame.strUnlockedHeroSpriteCollection != null)
            {
                if (dmUtilities.theGame.strUnlockedHeroSpriteCollection.Contains(strLockedUnlessThisStringIsInOptions))
                {
                    return false;
                }
            }
            return true;

        }

    }
}
