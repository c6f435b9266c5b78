/*
 * Unarmed weapon that is kept out of inventory. Its damage dice follow the player's "psychomanser"
 * mastery rank. GetDamageString remembers the last rank it saw and rebuilds damageString only when
 * that rank changes. SetSkinToneAndHand picks the sprite row from the hero's skin tone, puts the
 * player's name in place of a placeholder and takes the hero's punch particle.
 */
using System;
using System.Linq;

namespace DungeonMans
{
    public class dmFist : dmWeapon
    {
        public int iSkinTone;
        /// <summary>
        /// Rank used to build the current damageString; it starts at 0.
        /// </summary>
        int iOldPsychoRank;

        public override void InitFromArchetype(dmObject _arc)
        {
            dmFist eFistArc = (dmFist)_arc;
            bDefaultItemNoInventory = true;
            base.InitFromArchetype(_arc);
        }

        public override string GetAttackImpactSound()
        {
            if (sfxAttack != null)
                return sfxAttack;

            return "punch";
        }

        public override string GetDamageString()
        {
            int iRank;
            // TryGetValue leaves iRank at 0 when the mastery is missing, so a missing mastery
            // counts as rank 0.
            dmUtilities.theGame.dungeonMans.ranksPerMastery.TryGetValue("psychomanser", out iRank);

            // Because the cached rank starts at 0, a rank-0 player gets whatever damageString
            // already holds, not "1d2", until the rank first changes.
            if (iRank == iOldPsychoRank)
                return damageString;

            iOldPsychoRank = iRank;


            // Ranks outside 0–9 leave damageString as it was, while the cached rank is still
            // updated.
            switch(iOldPsychoRank)
            {
                case 0:
                    damageString = "1d2";
                    break;
                case 1:
                    damageString = "1d4+2";
                    break;
                case 2:
                    damageString = "2d4+3";
                    break;
                case 3:
                    damageString = "3d4+5";
                    break;
                case 4:
                    damageString = "4d6+7";
                    break;
                case 5:
                    damageString = "5d6+10";
                    break;
                case 6:
                    damageString = "6d10+16";
                    break;
                case 7:
                    damageString = "7d10+24";
                    break;
                case 8:
                    damageString = "8d10+30";
                    break;
                case 9:
                    damageString = "9d12+36";
                    break;

            }

            return damageString;
        }

        public void SetSkinToneAndHand(dmHero hero)
        {
            iSkinTone = hero.heroData.iSkinToneID;
            // Sprite rows are 64 pixels tall and start at y 704; for example, skin tone 2 gives
            // 704 + 128 = 832.
            this.sprite.yLoc = 704 + (iSkinTone * 64);
            dmGame theGame = dmUtilities.theGame;

            // The placeholder is replaced only when a player exists, and it is replaced once,
            // because the name is overwritten.
            if(this.Name.Contains("[heroname]") && theGame.dungeonMans != null)
            {
                this.Name = Name.Replace("[heroname]", theGame.dungeonMans.Name);
            }

            strAttackParticle = hero.GetPunchParticle();
        }

    }
}
