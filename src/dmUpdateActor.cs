using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Actor with per-frame animation upkeep plus a once-per-round ambient step for self decay and
    /// chatter; can hover with a bobbing offset and a ground shadow.
    /// </summary>
    public class dmUpdateActor : dmActor
    {
        public float fFloatOffGroundHeight;
        
        /// <summary>
        /// Emitter and effect lists are pruned twice per call, once inside UpdateActorUpdate and
        /// again here, so entries flagged during the shared update are dropped before floating is
        /// applied.
        /// </summary>
        public virtual void Update(dmGame theGame)
        {
            UpdateActorUpdate(theGame);
            if(anchoredEmitter != null)
            {
                // remove dead emitters
                anchoredEmitter.RemoveAll((e) => { return e.bRemove; });
            }
            if (anchoredEffects != null)
            {
                // remove dead effects
                anchoredEffects.RemoveAll((p) => { return p.bRemove; });
            }
            UpdateFloating();
        }

        protected virtual void UpdateFloating()
        {
            // Zero means grounded, so the sprite offset is left alone and no shadow is drawn.
            if(fFloatOffGroundHeight != 0.0f)
            {                
                // total seconds is the driver of time
                iVerticalOffsetFromBottomOfSprite = -16 + (int)(fFloatOffGroundHeight * Math.Sin(dmUtilities.theGame.dTotalGameSeconds * 6.28f * 0.25));
            }
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            base.DrawActor(theGame, theRenderer);
            dmSprite shadowSpr = theRenderer.GetSpriteByName("shadow_sprite");
            // only draw this when they're floating, for now
            if (fFloatOffGroundHeight != 0.0f)
            {
                theRenderer.DrawSpriteToGameCoordinates(shadowSpr,Location.X,Location.Y, 80,16, false, Color.White, 0, 32);
            }
        }

        /// <summary>
        /// Animation and glow upkeep run every frame; decay and chatter run at most once per game
        /// round, when the world ticks and the round flag is still clear.
        /// </summary>
        protected void UpdateActorUpdate(dmGame theGame)
        {
            // remove dead emitters
            if(anchoredEmitter != null)
            {
                anchoredEmitter.RemoveAll((e) => { return e.bRemove; });
            }
            if (anchoredEffects != null)
            {
                // remove dead effects
                anchoredEffects.RemoveAll((p) => { return p.bRemove; });
            }

            // see if the animation is done
            bool bAnimDone = false;
            Vector2 animationLocation = theGame.theRenderer.UpdateAnimatedSprite(theGame.GameUpdateFrameDeltaTime, this, out bAnimDone);
            // A finished animation drops to the idle sprite on the next frame.
            if (bAnimDone)
            {
                // clear the current animation; this means that next frame we'll be set to just render our idle sprite
                sprite.currentAnim = null;
            }
            
            sprite.xAnimLoc = (int)animationLocation.X;
            sprite.yAnimLoc = (int)animationLocation.Y;            
            preSpecialMovementLocation = Location;

            // let this update regardless of tick frequency

            glowEffectTimer += (float)theGame.GameUpdateFrameDeltaTime;
            // when above 1.0f (or whatever we decide, we can guarantee that we move into the next loop)
            if (glowEffectTimer > 1.0f)
            {
                glowEffectTimer -= 1;
            }

            // Frames without a world tick stop here, so decay and chatter never advance on
            // render-only frames.
            if (theGame.bUpdateWorldThisTick == false)
            {
                
                return;
            }
            
            // This flag is only ever set here; UpdateComplete reports it, so clearing it for the
            // next round is left to the caller.
            if (bProcessedAmbientUpdateThisGameRound == false)
            {
                // play chatter and self decay are two examples of this
                // decrement our self decay counter
                if (iSelfDecayTimer > 0)
                {
                    iSelfDecayTimer -= 1;
                    // if we're dead
                    if (iSelfDecayTimer <= 0)
                    {
                        // Runs once, on the round the count reaches zero; the poof uses Location,
                        // which is still set after removal.
                        RemoveMeFromGame(theGame);
                        PlayDespawnPoof();
                    }
                }

                // Actors without a chatter table never count down.
                if (string.IsNullOrEmpty(strChatterTable) == false)
                {
                    iRoundsTillChatter -= 1;
                    // Strictly below zero, so a countdown of 3 chats on the fourth ambient round.
                    if (iRoundsTillChatter < 0)
                    {
                        DoChatter();
                    }
                }
                bProcessedAmbientUpdateThisGameRound = true;
            }
        }
        
        public virtual void PlayDespawnPoof()
        {
            // spawn poof at our location
            dmUtilities.theGame.SpawnEmitterFromArchetype("de_summon_poof").Location = Location;
            // play sound
            dmAudio.PlayUIFX("poof_disappear");
        }

        public virtual void DoChatter()
        {
            // Chatter is only logged when the hero is within 10 flat tiles; otherwise it retries
            // after 12 rounds.
            dmHero theHero = dmUtilities.theGame.dungeonMans;
            if(theHero != null)
            {
                if(Location.FlatTileDistanceFrom(theHero.Location) <= 10)
                {
                    // build string list
                    string[] tempReplace = new string[10];
                    tempReplace[0] = theHero.Name;
                    // The hero's name fills slot 0 of the replacement list for the rolled line.
                    if (tempReplace[0] == null)
                    {
                        tempReplace[0] = "PAT FAILS AT NAMING PEOPLE.";
                    }
                    dmUtilities.AddStringToLog("^6" + Name + "^7 says: " + dmUtilities.RollOnTable(strChatterTable, 0, tempReplace) + "^D ");
                    // roll/reload our chatter
                    iRoundsTillChatter += 20 + dmUtilities.RollDice("1d30");
                    // we're done
                    return;
                }
            }
            // chatter not played, reroll
            iRoundsTillChatter += 12;
            
        }

        public override void PostCreateCleanup()
        {
            if (string.IsNullOrEmpty(strIdleAnimation) == false)
            {
                sprite.PlayAnim(strIdleAnimation, dmUtilities.theGame.theRenderer);
            }
            // Only a null string is skipped; an empty one is still passed to GetIntValue.
            if (strSelfDecay != null)
            {
                iSelfDecayTimer = dmUtilities.GetIntValue(strSelfDecay);
            }
        }

        public virtual bool UpdateComplete()
        {
            return bProcessedAmbientUpdateThisGameRound;
        }
    }
}
