/*
 * A placed banner marks the tiles around it that are within iRange and in line of sight, tints
 * them every frame, and applies status effects and an optional power to the creatures standing on
 * them. Its definition data is parsed in BuildFromEntityDef or copied from an archetype.
 * ActivateBanner gathers the tiles, raises each tile's iBannerCount, engages targets, and
 * registers the banner with its owner and with the game. CollectAndEngageTargets acts at most once
 * per round: bUsedPowerOnTargetsThisRound gates it and EndOfTurnRecovery clears that flag.
 * RemoveMeFromGame undoes the tile counts and both registrations, and PostLoadCleanup rebuilds the
 * tile state by activating the banner again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Steamworks;

namespace DungeonMans
{
    public class dmBattleBanner : dmUpdateActor
    {
        /// <summary>
        /// Tiles inside the banner's area, filled by ActivateBanner and set to null by
        /// RemoveMeFromGame; Update and CreatureInRange treat null as not active.
        /// </summary>
        public List<WorldTile> affectedTiles;
        /// <summary>
        /// Creatures found on affectedTiles during the latest CollectAndEngageTargets call, with no
        /// duplicates and no inanimate objects; it is cleared and refilled on each call.
        /// </summary>
        public List<dmCreature> affectedCreatures; 
        public string strSummonEffect;
        /// <summary>
        /// Archetype name of the power used on targets; it is resolved to a new dmSpecialPower each
        /// time targets are engaged.
        /// </summary>
        public string strPowerOnTargets;
        /// <summary>
        /// Status effects for creatures that are enemies of the owner's allegiance; entries are
        /// lowercased when parsed.
        /// </summary>
        public List<string> strStatusEffect_Enemy;
        /// <summary>
        /// Status effects for creatures that are friends of the owner's allegiance.
        /// </summary>
        public List<string> strStatusEffect_Friendly;
        /// <summary>
        /// Status effects applied to every collected creature, whatever its allegiance, after the
        /// friend or enemy ones.
        /// </summary>
        public List<string> strStatusEffect_All;
        /// <summary>
        /// Half-width of the square that ActivateBanner checks, and also the distance within which
        /// the hero keeps the self-decay timer reset in Update.
        /// </summary>
        public int iRange;
        public dmCreature bannerOwner;
        /// <summary>
        /// Set by ActivateBanner; CollectAndEngageTargets does nothing until it is true.
        /// </summary>
        private bool bActivated;
        public bool bPreventSpawning;
        public bool bPreventTeleporting;
        /// <summary>
        /// Stops CollectAndEngageTargets from applying effects twice in one round;
        /// EndOfTurnRecovery clears it.
        /// </summary>
        bool bUsedPowerOnTargetsThisRound;
        public string strDropAudio;

        /// <summary>
        /// Suffix of a public dmSpecialPower method named dmscript_ plus this value, invoked by
        /// reflection after targets are engaged; a null or empty value skips the call.
        /// </summary>
        public string strScriptToRunWhenEngagingTargets;
        /// <summary>
        /// True once bannerOwner has been set, so Update stops looking the owner up each frame.
        /// </summary>
        bool bannerAddedToOwner;
        /// <summary>
        /// Creates the three status effect lists empty so BuildFromEntityDef can add to them.
        /// </summary>
        public dmBattleBanner()
        {
            strStatusEffect_Enemy = new List<string>();
            strStatusEffect_Friendly = new List<string>();
            strStatusEffect_All = new List<string>();
        }
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key = null;
            string val = null;
            // Rewinds the definition so the loop reads every key from the start.
            def.ResetCounter();
            while (def.GetKeyAndValue(ref key, ref val) == true)
            {
                key = key.ToLowerInvariant();
                // Keys are matched by substring, so any key that contains statuseffect_enemy,
                // including one with a suffix, adds another entry. The Advance before continue is
                // needed because continue skips the Advance at the bottom of the loop.
                if (key.Contains("statuseffect_enemy") == true)
                {
                    strStatusEffect_Enemy.Add(val.ToLowerInvariant());
                    def.Advance();
                    continue;
                }
                if (key.Contains("statuseffect_friendly") == true)
                {
                    strStatusEffect_Friendly.Add(val.ToLowerInvariant());
                    def.Advance();
                    continue;
                }
                if (key.Contains("statuseffect_all") == true)
                {
                    strStatusEffect_All.Add(val.ToLowerInvariant());
                    def.Advance();
                    continue;
                }


                // Keys not listed here are skipped by this loop, and the def is then passed to
                // base.BuildFromEntityDef.
                switch (key)
                {
                    case "summon":
                        {
                            strSummonEffect = val.ToLowerInvariant();
                            break;
                        }
                    case "power":
                        {
                            strPowerOnTargets = val.ToLowerInvariant();
                            break;
                        }
                    case "audio":
                        {
                            strDropAudio = val.ToLowerInvariant();
                            break;
                        }
                    case "range":
                        {
                            iRange = dmUtilities.GetIntValue(val);
                            break;
                        }
                    case "preventspawn":
                        {
                            bPreventSpawning = dmUtilities.ParseBoolean(val);
                            break;
                        }
                    case "preventbamf":
                        {
                            bPreventTeleporting = dmUtilities.ParseBoolean(val);
                            break;
                        }
                    case "statuseffect_enemy":
                        {
                            strStatusEffect_Enemy.Add(val.ToLowerInvariant());
                            break;
                        }
                    case "statuseffect_friendly":
                        {
                            strStatusEffect_Friendly.Add(val.ToLowerInvariant());
                            break;
                        }
                    case "statuseffect_all":
                        {
                            strStatusEffect_All.Add(val.ToLowerInvariant());
                            break;
                        }
                }
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }
        public override void InitFromArchetype(dmObject _arc)
        {
            // The cast throws InvalidCastException if the archetype is not a dmBattleBanner. The
            // three status effect lists are assigned by reference, so this instance and the
            // archetype hold the same List objects.
            dmBattleBanner arc = (dmBattleBanner)_arc;
            strSummonEffect = arc.strSummonEffect;
            strStatusEffect_All = arc.strStatusEffect_All;
            strStatusEffect_Enemy = arc.strStatusEffect_Enemy;
            strStatusEffect_Friendly = arc.strStatusEffect_Friendly;
            strPowerOnTargets = arc.strPowerOnTargets;
            iRange = arc.iRange;
            strDropAudio = arc.strDropAudio;
            bPreventTeleporting = arc.bPreventTeleporting;
            bPreventSpawning = arc.bPreventSpawning;

            base.InitFromArchetype(_arc);
        }

        public override void Update(dmGame theGame)
        {
            //if we belong to the hero, always attach to him
            if (bannerAddedToOwner == false)
            {
                // The owner is always taken to be the hero. While there is no hero yet, the method
                // returns early and skips base.Update for that frame.
                bannerOwner = theGame.dungeonMans;
                if (bannerOwner != null)
                {
                    bannerAddedToOwner = true;
                }
                else
                {
                    return;
                }
            }
            // Tinting happens only after activation. The fractional part of the hero's
            // glowEffectTimer drives a lerp from white toward the tint, shifted by 0.15 for each
            // tile of distance from the banner so the glow ripples outward. For example, with a
            // fraction of 0.4, a tile 2 away gets |0.4 - 0.3| = 0.1 and a tile 4 away gets |0.4 -
            // 0.6| = 0.2.
            if (affectedTiles != null)
            {
                Color tint;
                
                // Gold for banners whose owner has the dungeonmans allegiance, purple for any
                // other.
                if (bannerOwner.strMyAllegiance == "allegiance_dungeonmans")
                {
                    tint = Color.DarkGoldenrod;
                }
                else
                {
                    tint = Color.Purple;
                }
                float timer = theGame.dungeonMans.glowEffectTimer;
                timer -= (int)timer;
                foreach (WorldTile tile in affectedTiles)
                {
                    float thetimer = timer;
                    int distance = tile.Location.FlatTileDistanceFrom(Location);
                    thetimer -= 0.15f * (float)distance;
                    thetimer = Math.Abs(thetimer);
                    // Keeps only the fractional part so the lerp amount stays between 0 and 1 at
                    // any distance.
                    thetimer = thetimer - (int)thetimer;
                    // Tiles covered by more than one banner are tinted red instead, using the
                    // count that ActivateBanner and RemoveMeFromGame keep.
                    if (tile.iBannerCount > 1)
                    {
                        tile.bannerTintColor = Color.Lerp(Color.White, Color.Red, thetimer);
                    }
                    else
                    {
                        tile.bannerTintColor = Color.Lerp(Color.White, tint, thetimer);
                    }
                }


            }
            // While the owner is the hero and stands within iRange, iSelfDecayTimer is reset to
            // the value parsed from strSelfDecay on every update, so it is held at its starting
            // value until the hero leaves range.
            if ( (ReferenceEquals(bannerOwner, theGame.dungeonMans) == true) && (bannerOwner != null) )
            {
                int distance = Location.FlatTileDistanceFrom(bannerOwner.Location);

                if (distance <= iRange)
                {
                    iSelfDecayTimer = dmUtilities.GetIntValue(strSelfDecay);
                }
            }
            if (theGame.bUpdateWorldThisTick)
            {
                base.Update(theGame);
            }
            else
            {
                base.Update(theGame);
            }
        }
        public void ActivateBanner()
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theWorld = theGame.theCurrentLevel;
            affectedTiles = new List<WorldTile>();
            // Checks every tile in a square of side 2*iRange+1 centred on the banner (25 tiles for
            // iRange 2) and keeps those in line of sight from the banner's own tile.
            for (int i = iRange * -1; i <= iRange; ++i)
            {
                for (int j = iRange * -1; j <= iRange; ++j)
                {
                    LocValue thisLoc = this.Location;
                    thisLoc.X += i;
                    thisLoc.Y += j;
                    if (theWorld.LineOfSightBetween(this.Location, thisLoc) == true)
                    {
                        WorldTile theTile = theWorld.GetTile(thisLoc);
                        // A null from GetTile drops positions that are off the map. Each kept
                        // tile's iBannerCount goes up by one; RemoveMeFromGame lowers it again,
                        // and Update reads it to spot overlapping banners.
                        if (theTile != null)
                        {
                            ++theTile.iBannerCount;
                            affectedTiles.Add(theTile);
                        }
                    }
                }
            }

            // Must be set before CollectAndEngageTargets runs, because that method returns early
            // while the banner is inactive.
            bActivated = true;
            CollectAndEngageTargets();
            bDontDrawMe = false;
            // With no owner yet, bannerAddedToOwner stays false and Update later attaches the hero
            // instead; that path does not call AddActiveBanner.
            if (bannerOwner != null)
            {
                bannerOwner.AddActiveBanner(this);
                bannerAddedToOwner = true;
            }
            sprite.PlayAnim(strIdleAnimation, theGame.theRenderer);
            // Registers the banner with the game; RemoveMeFromGame unregisters it.
            dmUtilities.theGame.RegisterBattleBanner(this);
        }
        /// <summary>
        /// Scans the affected tiles for c. Returns false before activation and after removal, when
        /// affectedTiles is null.
        /// </summary>
        public bool CreatureInRange(dmCreature c)
        {
            if (affectedTiles != null)
            {
                foreach (WorldTile thisTile in affectedTiles)
                {
                    if (thisTile.ContainsObject(c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void CollectAndEngageTargets()
        {
            // All three guards must pass: the banner is active, it has not been used this round,
            // and it has an owner.
            if (bActivated == false)
            {
                return;
            }
            if (bUsedPowerOnTargetsThisRound == true)
            {
                return;
            }
            if (bannerOwner == null)
            {
                return;
            }
            dmGame theGame = dmUtilities.theGame;
            if (affectedCreatures == null)
            {
                affectedCreatures = new List<dmCreature>();
            }
            // Rebuilt from scratch on each call so creatures that have left the area are dropped.
            affectedCreatures.Clear();


            foreach (WorldTile tile in affectedTiles)
            {
                
                foreach (dmActor a in tile.ContainedObjects())
                {
                    if (a is dmCreature)
                    {
                        dmCreature c = (dmCreature)a;
                        // Inanimate objects are skipped, and a creature is listed only once even
                        // if it is found on several tiles.
                        if ((c.bInanimateObject == false) && (affectedCreatures.Contains(c) == false))
                        {
                            affectedCreatures.Add(c);
                        }
                    }
                }
            }
            dmSpecialPower strPower = null;
            if (strPowerOnTargets != null)
            {
                // A new power object is built from the archetype on each call. It stays null when
                // no power name was given, and then only status effects are applied.
                strPower = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(strPowerOnTargets);
            }

            // For each creature, friends get the friendly effects and the power unless it is
            // enemies_only. Enemies get the enemy effects, and the power only if it is
            // enemies_only. Every creature then gets the all effects. Finally, a target_anyone
            // power is used on any creature not yet hit, which covers creatures that are neither
            // friend nor enemy; friends already hit are not hit twice.
            foreach (dmCreature c in affectedCreatures)
            {

                //pass statuseffect_friendly and statuseffect_Enemy depending on whether or not
                //we're on this creature's allegiance.
                bool bUsedPowerOnTarget = false;
                if ((c.IsFriendOf(bannerOwner.strMyAllegiance) == true) && (c.bInanimateObject == false))
                {
                    foreach(var a in strStatusEffect_Friendly)
                    {
                        // Each added effect is tied to this banner through AssignBanner.
                        c.AddNewStatusEffect(a, bannerOwner).AssignBanner(this);
                    }
                    if (strPower != null)
                    {
                        if (strPower.friendlyFireType != PowerFriendlyFireType.enemies_only)
                        {
                            strPower.UsePowerOnTarget(bannerOwner, c, null);
                            bUsedPowerOnTarget = true;
                        }

                    }
                }
                else if (c.IsEnemyOf(bannerOwner.strMyAllegiance) == true)
                {
                    foreach (var a in strStatusEffect_Enemy)
                    {
                        c.AddNewStatusEffect(a, bannerOwner).AssignBanner(this);

                    }
                    if (strPower != null)
                    {
                        if (strPower.friendlyFireType == PowerFriendlyFireType.enemies_only)
                        {
                            strPower.UsePowerOnTarget(bannerOwner, c, null);
                            bUsedPowerOnTarget = true;
                        }
                    }
                }
                foreach (var a in strStatusEffect_All)
                {
                    c.AddNewStatusEffect(a, bannerOwner).AssignBanner(this);
                }


                if (strPower != null)
                {
                    if (bUsedPowerOnTarget == false)
                    {
                        if (strPower.friendlyFireType == PowerFriendlyFireType.target_anyone)
                        {
                            strPower.UsePowerOnTarget(bannerOwner, c, null);
                        }
                    }
                }
            }
            //claim you've used this status effect already so you don't accidentally double power on targets
            bUsedPowerOnTargetsThisRound = true;
            if (string.IsNullOrEmpty(strScriptToRunWhenEngagingTargets) == false)
            {
                // GetMethod with a single name argument finds only a public method with exactly
                // that name. The method is invoked on a new dmSpecialPower with this banner as its
                // single argument.
                MethodInfo theMethod = (typeof(dmSpecialPower)).GetMethod("dmscript_" + strScriptToRunWhenEngagingTargets);
                dmSpecialPower dummyPower = new dmSpecialPower();
                theMethod.Invoke(dummyPower, new object[] { this });
            }
        }

        
        /// <summary>
        /// Reverses ActivateBanner: it unregisters the banner, lowers each tile's iBannerCount, and
        /// nulls affectedTiles so Update stops tinting and CreatureInRange returns false.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {
            dmUtilities.theGame.UnregisterBattleBanner(this);
            if (affectedTiles != null)
            {
                foreach (WorldTile theTile in affectedTiles)
                {
                    --theTile.iBannerCount;
                }
            }
            affectedTiles = null;
            if (bannerOwner != null)
            {
                bannerOwner.RemoveActiveBanner(this);
            }
            base.RemoveMeFromGame(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            // Clearing the flag lets the next CollectAndEngageTargets call apply effects again.
            bUsedPowerOnTargetsThisRound = false;
            base.EndOfTurnRecovery();
        }
        public override void PostLoadCleanup(dmGame theGame)
        {
            // After loading, the owner is reset to the hero. ActivateBanner then rebuilds
            // affectedTiles and the tile counts, which also engages targets and registers the
            // banner again.
            bannerOwner = theGame.dungeonMans;
            base.PostLoadCleanup(theGame);
            //reactivate the banner so we can re-activate the tile colors
            ActivateBanner();
        }
    }
}
