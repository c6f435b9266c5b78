/*
 * Tracks the targeting cursor's state without drawing anything itself. Each frame, Update pulses
 * the alpha of the selected-tile colour, counts down an error timer and, when ray targeting is on,
 * recomputes the targeting ray from the hero to the icon's location. SetTileValidity sets the
 * colour and the validity that the getters report. IsInSelectionRange checks a tile against the
 * range GetSelectionRange picks from the hero's current targeting reason.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
    public class dmTargetingIcon : dmUpdateActor
    {
        public float
            fWavePeriod,
            fErrorTime;

        public dmRay targetingRay;

        public bool
            bUseRayTarget;

        public int
            rayBlockingInfo,
            iRayBounces,
            iRayLength;

        public bool
            bInLookMode;

        private bool bOverValidTile;
        private Color selectedTileColor;

        public dmTargetingIcon() : base()
        {
            fWavePeriod = 0;
        }

        public void Clear()
        {
            if (targetingRay != null)
            {
                targetingRay.ClearTargetingQuads();
            }
        }

        public override void Update(dmGame theGame)
        {
            // The period advances by 2 per second of frame time and wraps back into 0 to 1, so the
            // pulse repeats twice a second.
            fWavePeriod += ((float)theGame.GameUpdateFrameDeltaTime * 2);
            if (fWavePeriod > 1)
                fWavePeriod--;
            if (fErrorTime > 0)
                fErrorTime -= (float)theGame.GameUpdateFrameDeltaTime;

            if (theGame.dungeonMans != null && (theGame.dungeonMans.targetReason == TargetingReason.TR_MouseLook || theGame.dungeonMans.targetReason == TargetingReason.TR_Look))
            {
                // Look modes make the highlight fully transparent. Otherwise only the alpha pulses
                // between 32 and 64, keeping the colour set by SetTileValidity; for example, a
                // period of 0.25 gives 48 + 16 = 64.
                selectedTileColor = new Color(1f, 1f, 1f, 0f);
            }
            else
                selectedTileColor.A = (byte)(48 + (Math.Sin(fWavePeriod * 2 * Math.PI) * 16));

            if (bUseRayTarget)
            {
                // Recomputed every frame from the hero to this icon, using its blocking info,
                // length and bounces, so a hero must exist.
                targetingRay = theGame.GetRay("targeting_ray");
                targetingRay.rayBlockingInfo = rayBlockingInfo;
                targetingRay.CalculateTilesInRay(theGame.dungeonMans.Location, Location, iRayLength, iRayBounces, true, true);
            }

                

            base.Update(theGame);
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
        }

        public Color GetSelectedTileColor()
        {
        	return selectedTileColor;
        }

        public void SetTileValidity(bool bIsValid)
        {
            if (bIsValid == true)
                selectedTileColor = Color.Blue;
            else
                selectedTileColor = EvlatroColor.Yellow;

            bOverValidTile = bIsValid;
        }
        public bool GetTileValidity()
        {
            return bOverValidTile;
        }

        public bool IsInSelectionRange(int xLoc, int yLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            dmHero theHero = theGame.dungeonMans;
            LocValue locValue = new LocValue(xLoc, yLoc);
            WorldTile tile = theGame.theCurrentLevel.GetTile(locValue);
            if (tile == null || tile.bClipped == true)
                return false;

            // A range of 0 rejects every tile; otherwise the tile must lie within the range of the
            // hero, measured as flat tile distance and inclusive.
            int maxRange = GetSelectionRange();
            if (maxRange != 0)
            {
                int iDistance = locValue.FlatTileDistanceFrom(theHero.Location);
                if (iDistance <= maxRange)
                    return true;
            }


            return false;
        }

        public int GetSelectionRange()
        {
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            int maxRange = int.MaxValue;
            // A special attack with a chambered power uses that power's select range, and a
            // primary attack uses the right-hand weapon's range (unlimited when the slot is
            // empty). Every other reason uses 10.
            if (theHero.targetReason == TargetingReason.TR_SpecialAttack && theHero.chamberedSpecialPower != null)
            {
                maxRange = theHero.chamberedSpecialPower.GetSelectRange(theHero);
            }
            else if (theHero.targetReason == TargetingReason.TR_AttackPrimary)
            {
                dmWeapon weap = (dmWeapon)theHero.equippedItems[(int)ESlot.ES_RightHand];
                if (weap != null)
                {
                    maxRange = weap.iRange;
                }
            }
            else
                maxRange = 10;
                
            return maxRange;
        }
    }
}
