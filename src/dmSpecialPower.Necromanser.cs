/*
 * Scripted effects for necromancer-style special powers: kill triggers that take a victim and an
 * inflictor, targeted powers that take an invoker and start and end locations, and one item proc
 * that runs on each hit. Most of them read the game through dmUtilities.theGame and report through
 * the shared bScriptSucceeded flag and an object return. Several powers spend the caster's
 * deadpulse counter through GetDeadpulses, ChangeDeadpulses and SetDeadpulses, so the number of
 * summons, shards or spawned flames follows that count. A deadpulse explosion is staged: a bolt
 * particle runs explode_deadpulse_execute when it lands, and that method queues delayed chain
 * powers on neighboring tiles. The bMarkedForExplosion flag keeps any one pulse from exploding
 * twice.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
    {
        public object dmscript_volatile_liquidity_kill(dmCreature victim, dmCreature inflictor)
        {
            dmGame theGame = dmUtilities.theGame;
            // A kill can arrive with no inflictor, so the hero is used instead. Its level and
            // allegiance then drive the poison burst and the level of the spawned Mostly.
            if (inflictor == null)
            {
                inflictor = theGame.dungeonMans;
            }
            // The necropoison burst is centred on the victim's tile and comes before the spawn, so
            // the new Mostly is not yet in the area when the attack resolves.
            dmUtilities.AttackAreaWithNecropoisons(inflictor, victim.Location, 1, 0);
            // The spawned Mostly gets its stats scaled to the inflictor's level. It is then placed
            // on the victim's tile by setting its Location and adding it to that tile's contained
            // list.
            dmCreature newMostly = theGame.SpawnActorFromArchetype("undead_mostly") as dmCreature;
            dmUtilities.AdjustMonsterStatsForLevel(newMostly as dmMonster, inflictor.iLevel);
            newMostly.Location = victim.Location;
            WorldTile theTile = theGame.theCurrentLevel.GetTile(victim.Location);
            theGame.theCurrentLevel.GetTile(victim.Location).AddObjectToContainedList(newMostly);
            // This Mostly is short-lived: it decays after 5 turns, and strSelfDecay carries the
            // same number as text beside the integer timer.
            newMostly.baseAPGainPerTurn = 100;
            newMostly.Name = "Barely Mostly";
            newMostly.iSelfDecayTimer = 5;
            newMostly.strSelfDecay = "5";
            newMostly.AddNewStatusEffect("mostly_battle_effect", newMostly);
            dmEmitter theEmitter = theGame.SpawnEmitterFromArchetype("emitter_volatile_liquidity_kill");
            theEmitter.Location = victim.Location;
            theEmitter.endLocation = (Vector2)victim.Location;
            // The loop casts the integers 0 through 7 to CompassDirection, giving eight gib
            // bursts. Each uses a 1d2+2 roll, so the value is 3 or 4.
            for (int i = 0; i < 8; ++i)
            {
                int iRandomDamage = dmUtilities.RollDice("1d2+2");
                Vector2 procVector = dmUtilities.GetVectorFromCompassDirection((CompassDirection)i);
                dmUtilities.SpawnGibs("purple_gibs", (Vector2)victim.Location, procVector, iRandomDamage);
            }
            return (object)true;
        }

        /// <summary>
        /// The health value -500 is a sentinel for an explosion that has already run. It is set
        /// before the death event is flagged, so a second call for the same victim returns at once
        /// and does not burst again.
        /// </summary>
        public object dmscript_mostly_death_explosion(dmCreature victim, dmCreature inflictor)
        {
            if (victim.health == -500)
            {
                return (object)true;
            }
            dmGame dmGame = dmUtilities.theGame;
            // The burst is always attributed to the hero, whoever caused the Mostly to die.
            dmUtilities.AttackAreaWithNecropoisons((dmCreature)dmGame.dungeonMans, victim.Location, 1, 0);
            dmEmitter dmEmitter = dmGame.SpawnEmitterFromArchetype("emitter_poison_ring_burst");
            dmAudio.PlayFX("magic_poison_impact", 0.0f);
            dmEmitter.Location = victim.Location;
            dmEmitter.endLocation = (Vector2)victim.Location;
            victim.health = -500;
            victim.bKilledAndNeedToHandleDeadEvent = true;
            return (object)true;
        }
        public object dmscript_conjure_mostly(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame dmGame = dmUtilities.theGame;
            // Conjuring works only on a dungeon level; anywhere else it logs a failure, plays the
            // failure sound and returns false.
            if (!(dmGame.theCurrentLevel is dmDungeonLevel))
            {
                dmGame.AddStringToLog("^1You can't conjure a Mostly here.", (dmCreature)null, false);
                dmAudio.PlayUIFX("ui_failure");
                return (object)false;
            }
            // Only one Mostly may exist at a time. Each actor with the undead_mostly archetype
            // takes typeless damage equal to twice its max health, with itself as the attacker,
            // before the new one spawns.
            using (List<dmActor>.Enumerator enumerator = dmGame.allActors.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    dmActor current = enumerator.Current;
                    if (current.ArchetypeName == "undead_mostly")
                    {
                        current.TakeDamage(new DamageData(current.maxHealth * 2, DamageTypes.DMG_TYPELESS), current);
                    }
                }
            }
            // The new Mostly spawns at the targeted end location. It is tied to the invoker
            // through an anchor value of 2, matching the value given to SpawnCreature.
            dmMonster mostly = ((dmMonster)((dmDungeonLevel)dmGame.theCurrentLevel).SpawnCreature(endLoc, "undead_mostly", 2));
            dmUtilities.AdjustMonsterStatsForLevel(mostly, (invoker as dmCreature).iLevel);
            mostly.SetAnchorLocation(invoker, 2);
            mostly.AddNewStatusEffect("mostly_battle_effect", (dmCreature)mostly);
            dmGame.SpawnEmitterFromArchetype("necro_poof_emitter").Location = mostly.Location;
            // The gibs start one tile below the Mostly (Y + 1). Five bursts are all fired straight
            // up along (0, -1) with a value of 2.
            Vector2 GibLoc = (Vector2)mostly.Location;
            ++GibLoc.Y;
            int index = 0;
            while (index < 5)
            {
                dmUtilities.SpawnGibs("bouncy_gibs", GibLoc, new Vector2(0.0f, -1f), 2);
                ++index;
            }
            mostly.JuggleMe(3f);
            dmAudio.PlayFX("summon_mostly", 0.0f);
            // The Mostly is always registered as a pet of the hero, not of the invoker.
            dmGame.dungeonMans.RegisterNewPet((dmCreature)mostly);
            bScriptSucceeded = true;
            return (object)true;
        }

        public object dmscript_conjure_enemy_bloodrager(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            // The flag is cleared first, so every early return below reports failure.
            bScriptSucceeded = false;
            dmGame dmGame = dmUtilities.theGame;
            dmDungeonLevel theLevel = (dmDungeonLevel)dmGame.theCurrentLevel;
            if (dmGame.dungeonMans == null)
            {
                return (object)false;
            }
            // The summon is only attempted when the start tile is in the hero's line of sight.
            if (!theLevel.GetTile(startLoc).bHasHeroLOS)
            {
                return (object)false;
            }
            List<WorldTile> mightyBannerTiles = null;
            List<WorldTile> loftyBannerTiles = null;
            dmGame.GetTilesUnderSpecialBannerEffects(ref mightyBannerTiles, ref loftyBannerTiles);
            int num = 0;
            // A cap on the level: when two or more enemy_bloodrager actors already exist, nothing
            // spawns.
            foreach (dmActor dmActor in dmGame.allActors)
            {
                if (dmActor.ArchetypeName == "enemy_bloodrager")
                {
                    ++num;
                }
            }
            if (num >= 2)
            {
                return (object)false;
            }
            // The passed end location is replaced by a free space near the hero. For a hero at
            // (10, 10), the area searched starts at (8, 8) and is 4 by 4 in size.
            endLoc = theLevel.GetFreeSpaceInArea(dmGame.dungeonMans.Location.X - 2, dmGame.dungeonMans.Location.Y - 2, 4, 4, false);
            WorldTile tile = theLevel.GetTile(endLoc);
            if (tile == null || tile.IsWall() || tile.bClipped)
            {
                return (object)false;
            }
            // A free tile lying under a Mighty Banner's effect blocks the summon and is logged
            // with the invoker's name.
            if (mightyBannerTiles.Contains(tile))
            {
                dmGame.AddStringToLog("^1" + invoker.Name + "^7's summoning is prevented by the power of a ^3Mighty Banner^7", (dmCreature)null, false);
                return (object)false;
            }
            dmCreature dmCreature = invoker as dmCreature;
            // The spawned bloodrager is scaled to the invoker's level when the invoker is a
            // creature, and to the hero's level otherwise.
            int level = dmGame.dungeonMans.iLevel;
            if (dmCreature != null)
            {
                level = dmCreature.iLevel;
            }
            dmCreature newBloodrager = theLevel.SpawnCreature(endLoc, "enemy_bloodrager", -1);
            dmUtilities.AdjustMonsterStatsForLevel(newBloodrager as dmMonster, level);
            // With zero action points on arrival, the bloodrager starts with no stored turn time.
            // It decays after 20 turns.
            newBloodrager.iCurrentAP = 0;
            dmEmitter dmParticleEmitter = dmGame.SpawnEmitterFromArchetype("necro_poof_emitter");
            dmEmitter emitter_foomsplosion_impact = dmGame.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
            dmParticleEmitter.Location = newBloodrager.Location;
            emitter_foomsplosion_impact.Location = newBloodrager.Location;
            newBloodrager.iSelfDecayTimer = 20;
            newBloodrager.strSelfDecay = "20";
            // An invoker friendly to the dungeonmans allegiance turns the summon to that side and
            // marks it with a charmed emitter anchored to it.
            if (dmCreature != null && dmCreature.IsFriendOf("allegiance_dungeonmans"))
            {
                dmGame.SpawnEmitterFromArchetype("emitter_charmed").SetAnchorActor((dmActor)newBloodrager);
                newBloodrager.SetNewAllegiance("allegiance_dungeonmans");
            }
            bScriptSucceeded = true;
            return (object)true;
        }

        public object dmscript_bonus_eruptus(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            dmCreature caster = null;
            WorldTile targetTile = null;
            dmCreature target = null;
            // The helper fills in the game, level, target tile, caster and target from the invoker
            // and end location. If it fails, the power reports failure.
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref targetTile, ref caster, ref target, invoker, endLoc))
            {
                bScriptSucceeded = false;
                return false;
            }
            // A skeleton captain is added on the target's own tile and then jumps to a free tile.
            // The search area starts 2 tiles up and left of it and is 5 by 5; when no tile is
            // free, the jump targets the target's location.
            dmMonster zombie = (dmMonster)theGame.SpawnActorFromArchetype("skeleton_captain_03");
            zombie.iCurrentAP = 0;
            theLevel.AddObjectToTile(zombie, target.Location.X, target.Location.Y);
            LocValue loc = theLevel.GetFreeSpaceInArea(zombie.Location.X - 2, zombie.Location.Y - 2, 5, 5, false);
            if (!loc.IsValid())
            {
                loc = target.Location;
            }
            dmUtilities.CreatureSpecialMovement(zombie, theLevel.GetTile(loc), 4f, theGame, SpecialMovementType.Jump, true, true, zombie, false);
            // Five blood emitters are staggered 0.2 s apart, so they start at 0, 0.2, 0.4, 0.6 and
            // 0.8 s. Each is offset by a random amount in [-1, 0) on X and [-1.5, -0.5) on Y from
            // the target's tile.
            for (int i = 0; i < 5; ++i)
            {
                dmEmitter blood = theGame.SpawnEmitterFromArchetype("blood_impact_emitter");
                blood.Location = target.Location;
                blood.SetExactLocation(new Vector2((float)target.Location.X + (float)((dmUtilities.RandomDouble() - 1.0)), (float)target.Location.Y + (float)(dmUtilities.RandomDouble() - 1.5)));
                blood.SetStartDelay(0.2f * i);
            }
            for (int i = 0; i < 8; ++i)
            {
                int damage = dmUtilities.RollDice("1d2+2");
                Vector2 dirVec = dmUtilities.GetVectorFromCompassDirection((CompassDirection)i);
                dmUtilities.SpawnGibs("bones_gibs", (Vector2)target.Location, dirVec, damage);
            }

            dmAttackRecord attackRecord = new dmAttackRecord();
            attackRecord.attackerActor = caster;
            attackRecord.defenderActor = target;
            // The bleed modifier adds 20% of the target's max health, truncated to an integer. For
            // example, 57 max health gives 11.4, which becomes 11 added damage on top of the spell
            // attack.
            dmDamageModifier mod = new dmDamageModifier(DamageTypes.DMG_BLEED);
            mod.strAddedDamage = ((int)(target.maxHealth * 0.2f)).ToString();
            dmUtilities.CreatureVsCreatureAttack(caster, target, attackRecord, false, null, this, DamageTypes.DMG_SPELL, mod);
            theGame.AddStringToLog("^5" + target.Name + "^7 has been hexed with ^1Bonus Eruptus^7, causing bones to escape the body and form a vile enemy!", null, false);
            // The next phase is held for 1.5 s so the jump, blood and gib effects can play out.
            theGame.DelayNextPhaseForSeconds(1.5f);
            bScriptSucceeded = true;
            return (object)true;
        }

        public object dmscript_explode_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame gameInstance = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            bScriptSucceeded = false;
            wgWorldData theLevel = gameInstance.theCurrentLevel;
            WorldTile targetTile = theLevel.GetTile(endLoc.X, endLoc.Y);
            if (targetTile == null)
            {
                return false;
            }
            dmDeadpulse deadpulse = null;
            // Every actor on the tile is checked, and the last deadpulse found is the one
            // targeted.
            foreach (dmActor actor in targetTile.ContainedObjects())
            {
                if (actor is dmDeadpulse)
                {
                    deadpulse = (dmDeadpulse)actor;
                }
            }
            if (deadpulse == null)
            {
                gameInstance.AddStringToLog("^1You must target a Deadpulse with this power!", null, false);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            // No damage is done here. A small frost bolt flies from the caster's tile centre (+0.5
            // on each axis) to the pulse's tile centre, and when it lands it runs
            // explode_deadpulse_execute with the caster as invoker and this pulse as target.
            // Success here only means the bolt was launched.
            dmParticleEffect particle = gameInstance.SpawnParticleEffectFromArchetype("particle_tiny_frost_bolt");
            particle.SetExactLocation(new Vector2(caster.Location.X + 0.5f, caster.Location.Y + 0.5f));
            particle.destination = new Vector2(deadpulse.Location.X + 0.5f, deadpulse.Location.Y + 0.5f);
            particle.script_runOnEnd = "explode_deadpulse_execute";
            particle.script_actorInvoker = caster;
            particle.script_actorTarget = deadpulse;
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_chain_explode_deadpulse(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame gameInstance = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            wgWorldData theLevel = gameInstance.theCurrentLevel;
            if (caster == null)
            {
                return false;
            }
            WorldTile originTile = theLevel.GetTile(startLoc);
            // Clipped, wall or empty start tiles return false without exploding anything.
            if (originTile == null || originTile.bClipped || originTile.IsWall() || originTile.IsEmpty())
            {
                return false;
            }
            // All pulses on the tile are gathered before any execute call, so the tile's contents
            // are fully read before pulses start being removed from the game.
            List<dmDeadpulse> pulsesToExplode = new List<dmDeadpulse>();
            foreach (dmObject obj in originTile.ContainedObjects())
            {
                dmDeadpulse pulse = obj as dmDeadpulse;
                if (pulse != null)
                {
                    pulsesToExplode.Add(pulse);
                }
            }
            foreach (dmDeadpulse pulse in pulsesToExplode)
            {
                // A pulse already marked is skipped. This stops two chain requests for the same
                // tile from exploding the same pulse twice.
                if (!pulse.bMarkedForExplosion)
                {
                    // The call is made with a null particle because no bolt is involved in a
                    // chained detonation.
                    dmscript_explode_deadpulse_execute(caster, pulse, null);
                }
            }
            return true;
        }

        public object dmscript_explode_deadpulse_execute(dmActor invoker, dmActor pulseActor, dmParticleEffect p)
        {
            dmGame gameInstance = dmUtilities.theGame;
            dmCreature caster = (dmCreature)invoker;
            wgWorldData theLevel = gameInstance.theCurrentLevel;
            dmDeadpulse pulse = (dmDeadpulse)pulseActor;
            bScriptSucceeded = false;
            if (pulse == null)
            {
                gameInstance.AddStringToLog("^1ERROR: Somehow the deadpulse disappeared during this power's execution. Whoops!", null, false);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            // The mark is set before neighbors are scanned. That way, neither this pulse nor a
            // chain pass that reaches it again will queue or trigger its explosion a second time.
            pulse.bMarkedForExplosion = true;
            AttackAreaWithColdDeadCyriro(caster, pulse.Location, 1);
            WorldTile checkTile;
            WorldTile originTile = theLevel.GetTile(pulse.Location);
            // The loop covers eight neighbor directions, from the integer value of CD_N up to 7.
            for (int i = (int)CompassDirection.CD_N; i < 8; ++i)
            {
                checkTile = theLevel.GetTileNeighbor(originTile, (CompassDirection)i);
                if (checkTile != null && !checkTile.bClipped && !checkTile.IsWall() && !checkTile.IsEmpty())
                {
                    foreach (dmObject obj in checkTile.ContainedObjects())
                    {
                        dmDeadpulse actor = obj as dmDeadpulse ;
                        // Each unmarked pulse on a usable neighbor tile queues a
                        // sp_chain_detonate_deadpulse power on that tile after a random 0.1 to 0.2
                        // s delay, so explosions ripple outward. A tile holding several pulses
                        // queues one power per pulse.
                        if (actor != null && !actor.bMarkedForExplosion)
                        {
                            dmSpecialPower newPower = (dmSpecialPower) gameInstance.GetNewGenerationDataArchetype("sp_chain_detonate_deadpulse");
                            gameInstance.PrepareDelayedSpecialPower(newPower, caster, checkTile.Location, checkTile.Location, 0.1f + (float)dmUtilities.RandomDouble() * 0.1f );
                        }
                    }
                }
            }
            dmEmitter emitter_frost_shatter = gameInstance.SpawnEmitterFromArchetype("emitter_frost_shatter");
            dmAudio.PlayFX("magic_ice_impact", 0f);
            emitter_frost_shatter.Location = pulse.Location;
            emitter_frost_shatter.endLocation = (Vector2)pulse.Location;
            // The pulse is removed only after its area attack and chain requests are done, since
            // both read its Location.
            pulse.RemoveMeFromGame(gameInstance);
            // The first explosion sets the camera shake to 100. Each later one adds 10 while the
            // total is under 1000, giving 100, 110, 120 and so on for a chain.
            if (gameInstance.camShakeTime == 0)
                gameInstance.camShakeTime += 100.0;
            else if (gameInstance.camShakeTime < 1000.0)
                gameInstance.camShakeTime += 10.0;
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_conjure_hateglacier(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame gameInstance = dmUtilities.theGame;
            if (!(gameInstance.theCurrentLevel is dmDungeonLevel))
            {
                gameInstance.AddStringToLog("^1You can't conjure a Frozen Hateglacier here.", null, false);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            // Only one Frozen Hateglacier may exist. Each existing raging_hateglacier is destroyed
            // with typeless damage equal to twice its max health.
            foreach (dmActor otherTeacher in gameInstance.allActors)
            {
                if (otherTeacher.ArchetypeName == "raging_hateglacier")
                {
                    otherTeacher.TakeDamage(new DamageData(otherTeacher.maxHealth * 2, DamageTypes.DMG_TYPELESS), otherTeacher);
                }
            }

            // The new Hateglacier spawns at the end location and is anchored to the invoker, using
            // the value 5 in both calls.
            dmMonster newGlacier = ((dmMonster)((dmDungeonLevel)gameInstance.theCurrentLevel).SpawnCreature(endLoc, "raging_hateglacier", 5));
            newGlacier.SetAnchorLocation(invoker, 5);
            dmHero attackerHero = invoker as dmHero;
            // The battle effect tier follows the hero's level: below 5 gives 01, 5 to 9 gives 02,
            // and 10 or more gives 03. An invoker that is not a hero gets no battle effect.
            if (attackerHero != null)
            {
                if (attackerHero.iLevel < 5)
                    newGlacier.AddNewStatusEffect("glacier_battle_effect_01", newGlacier);
                else if (attackerHero.iLevel < 10)
                    newGlacier.AddNewStatusEffect("glacier_battle_effect_02", newGlacier);
                else
                    newGlacier.AddNewStatusEffect("glacier_battle_effect_03", newGlacier);
            }
            // Stats are recalculated after the status effect is added, so the effect is reflected
            // in the Hateglacier's derived values.
            newGlacier.RecalculateBecauseOfPerkChange();
            gameInstance.SpawnEmitterFromArchetype("necro_poof_emitter").Location = newGlacier.Location;
            dmAudio.PlayFX("frost_armor_create", 0f);
            gameInstance.dungeonMans.RegisterNewPet((dmCreature)newGlacier);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_conjure_bloodrager(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame gameInstance = dmUtilities.theGame;
            if (!(gameInstance.theCurrentLevel is dmDungeonLevel))
            {
                gameInstance.AddStringToLog("^1You can't conjure a Searing Bloodrager here.", null, false);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }
            // Existing searing bloodragers are destroyed before the invoker is checked, so a call
            // from a non-creature still removes them and then returns false.
            foreach (dmActor otherRager in gameInstance.allActors)
            {
                if (otherRager.ArchetypeName == "searing_bloodrager")
                {
                    otherRager.TakeDamage(new DamageData(otherRager.maxHealth * 2, DamageTypes.DMG_TYPELESS), otherRager);
                }
            }

            dmCreature casterCreature = invoker as dmCreature;
            if (casterCreature == null)
            {
                return false;
            }
            dmHero attackerHero = invoker as dmHero;

            // The summon costs the caster health: 30% of max health with no deadpulses, 20% with
            // some. At 80 max health, that is 24 or 16 typeless damage.
            int iPulses = casterCreature.GetDeadpulses();
            if (iPulses == 0)
                casterCreature.TakeDamage(new DamageData((int)(casterCreature.maxHealth * 0.3f), DamageTypes.DMG_TYPELESS), casterCreature);
            else
                casterCreature.TakeDamage(new DamageData((int)(casterCreature.maxHealth * 0.2f), DamageTypes.DMG_TYPELESS), casterCreature);

            dmMonster newRager = ((dmMonster)((dmDungeonLevel)gameInstance.theCurrentLevel).SpawnCreature(endLoc, "searing_bloodrager", 5));
            newRager.SetAnchorLocation(invoker, 5);
            dmEmitter emitter_blood = gameInstance.SpawnEmitterFromArchetype("blood_drain_emitter");
            emitter_blood.Location = casterCreature.Location;
            emitter_blood.endLocation = (Vector2)endLoc;
            int iCorpsesConsumed = 0;
            // Each deadpulse lets the summon drain one enemy creature that is not undead and is in
            // line of sight within 5 tiles of the end location. The loop stops once as many have
            // been drained as there are deadpulses.
            if (iPulses > 0)
            {
                List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(endLoc, 5);
                foreach (dmCreature corpse in targets)
                {
                    if (corpse != casterCreature && !corpse.tags.Contains("undead") && corpse.IsEnemyOf(casterCreature.strMyAllegiance))
                    {
                        dmAttackRecord attackRecord = new dmAttackRecord();
                        attackRecord.attackerActor = casterCreature;
                        attackRecord.defenderActor = corpse;
                        // The drain deals the bloodrager's level in d4 as bleed damage. A level 6
                        // bloodrager rolls 6d4. The attack is made by the new bloodrager, while
                        // the record names the caster as attacker.
                        attackRecord.damageToDefender.Add(new DamageData(dmUtilities.RollDice(newRager.iLevel.ToString() + "d4"), DamageTypes.DMG_BLEED));
                        dmUtilities.CreatureVsCreatureAttack(newRager, corpse, attackRecord, false, null, this, DamageTypes.DMG_SPELL, null);
                        emitter_blood = gameInstance.SpawnEmitterFromArchetype("blood_drain_emitter");
                        emitter_blood.Location = corpse.Location;
                        emitter_blood.endLocation = (Vector2)endLoc;
                        ++iCorpsesConsumed;
                        if (iCorpsesConsumed >= iPulses)
                            break;
                    }
                }
            }
            // Only the deadpulses actually used are spent, so with 3 pulses and 1 enemy in range,
            // one pulse is removed.
            casterCreature.ChangeDeadpulses(iCorpsesConsumed * -1);
            // Max health grows by 20% of its current value for each drained enemy. From 50 max
            // health with 2 drains, 50 × 0.2 × 2 = 20 is added, giving 70. Health is then filled
            // to the new maximum.
            newRager.maxHealth += (int)(newRager.maxHealth * 0.2f * iCorpsesConsumed);
            newRager.health = newRager.maxHealth;
            // Battle effect tiers follow the same level breaks as the Hateglacier. Only a hero
            // invoker registers the bloodrager as its pet.
            if (attackerHero != null)
            {
                if (attackerHero.iLevel < 5)
                    newRager.AddNewStatusEffect("bloodrager_battle_effect_01", newRager);
                else if (attackerHero.iLevel < 10)
                    newRager.AddNewStatusEffect("bloodrager_battle_effect_02", newRager);
                else
                    newRager.AddNewStatusEffect("bloodrager_battle_effect_03", newRager);
                attackerHero.RegisterNewPet((dmCreature)newRager);
            }
            newRager.RecalculateBecauseOfPerkChange();
            // The bloodrager is given 200 action points after the recalculation, so the stat
            // refresh does not alter that value.
            newRager.iCurrentAP = 200;
            gameInstance.SpawnEmitterFromArchetype("necro_poof_emitter").Location = newRager.Location;
            bScriptSucceeded = true;
            return true;
        }

        public bool dmproc_death_incinerator(dmCreature attacker, dmCreature defender, dmItem item, dmAttackRecord payload)
        {
            dmGame gameInstance = dmUtilities.theGame;
            wgWorldData theLevel = gameInstance.theCurrentLevel;
            // Only spawn tiles for flagged melee items.
            bool bSpawnGround = true;
            bool bExtinguishFlames = false;
            // A hit with no item returns false before anything spawns.
            if (item == null)
            {
                return false;
            }
            if (item is dmRangedWeapon || item is dmWizardStaff)
            {
                bSpawnGround = false;
            }
            // Items without the flag bit tested by the mask 64 also count as not flagged.
            if ((item.itemInfoFlags & 64ul) == 0ul)
            {
                bSpawnGround = false;
            }
            if (bSpawnGround)
            {
                // The fire is placed on the defender's tile. It lasts 3, applies
                // sp_death_incinerator_dot to whatever stands within it, and records the attacker
                // as its source.
                WorldTile attackerTile = theLevel.GetTile(defender.Location);
                dmHazard grimdarkFire = (dmHazard)gameInstance.SpawnActorFromArchetype("haz_grimdark_fire");
                gameInstance.theCurrentLevel.AddObjectToTile(grimdarkFire, attackerTile);
                grimdarkFire.strPowerWhenWithin = "sp_death_incinerator_dot";
                grimdarkFire.iLifeTime = 3;
                grimdarkFire.spawningCreature = attacker;
                // The fire is marked as having completed its first update when it is placed.
                grimdarkFire.bFirstUpdateComplete = true;
            }
            else
            {
                bExtinguishFlames = true;
            }

            // end the buff if out of deadpulses.
            if (!bExtinguishFlames)
            {
                // Each fire placed costs one deadpulse. When the total reaches zero or below, the
                // flames are also put out.
                int newDeadpulseTotal = attacker.ChangeDeadpulses(-1);
                if (newDeadpulseTotal <= 0)
                {
                    bExtinguishFlames = true;
                }
            }
            if (bExtinguishFlames)
            {
                // Putting out the flames sets the remaining duration of the first
                // death_incinerator_status on the attacker to zero and returns false. If no such
                // status is found, the method returns true.
                foreach (dmStatusEffect effect in attacker.statusEffects)
                {
                    if (effect.ArchetypeName == "death_incinerator_status")
                    {
                        effect.iDurationRemaining = 0;
                        return false;
                    }
                }
            }
            return true;
        }

        public object dmscript_death_incinerator_stance(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            // Only a hero can enter the stance. Any other invoker returns false.
            dmHero heroCaster = invoker as dmHero;
            if (heroCaster == null)
            {
                return false;
            }
            dmStatusEffect status = heroCaster.AddNewStatusEffect("death_incinerator_status", heroCaster);
            // Entering the stance grants one deadpulse, which pays for at least one flame from the
            // incinerator proc.
            heroCaster.SetDeadpulses(heroCaster.GetDeadpulses() + 1, false);
            // The 100 added action points give time back to the hero when entering the stance.
            heroCaster.iCurrentAP += 100;
            dmAudio.PlayFX("necro_spooky", 0f);
            dmEmitter emitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_grimdark_fire_column_with_explosion");
            emitter.Location = invoker.Location;
            invoker.fActorShake += 0.5f;
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_grimdark_fire(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame gameInstance = null;
            dmDungeonLevel theLevel = null;
            dmCreature attackerCreature = null;
            // The helper supplies the game, dungeon level and caster. Here, the tile at startLoc
            // is the one that burns.
            if (!GetGameLevelAndCaster(out gameInstance, out theLevel, out attackerCreature, invoker))
            {
                bScriptSucceeded = false;
                return false;
            }
            WorldTile targetTile = theLevel.GetTile(startLoc);
            if (targetTile == null || targetTile.bClipped || targetTile.IsWall())
            {
                return false;
            }
            foreach (dmActor actor in targetTile.ContainedObjects())
            {
                // Creatures friendly to the caster's allegiance get grimdark_hero_fire_effect
                // instead of damage, and the loop moves on to the next object.
                if (actor is dmCreature)
                {
                    dmCreature creature = actor as dmCreature;
                    if (creature.IsFriendOf(attackerCreature.strMyAllegiance))
                    {
                        creature.AddNewStatusEffect("grimdark_hero_fire_effect", creature);
                        continue;
                    }

                    // The added damage is the caster's level plus its stat-based status bonus. A
                    // level 7 caster with a bonus of 3 adds "7+3" as fire and ice damage.
                    dmDamageModifier mod = new dmDamageModifier(DamageTypes.DMG_FIRE | DamageTypes.DMG_ICE);
                    mod.strAddedDamage = attackerCreature.iLevel.ToString();
                    mod.strAddedDamage += "+" + attackerCreature.GetBonusStatusEffectDamageFromStats();
                    dmAttackRecord damageRecord = new dmAttackRecord();
                    damageRecord.attackerActor = attackerCreature;
                    damageRecord.defenderActor = creature;
                    dmUtilities.CreatureVsCreatureAttack(attackerCreature, creature, damageRecord, false, null, null, DamageTypes.DMG_SPELL, mod);
                }
            }
            return true;
        }

        public object dmscript_launch_icespike_stream(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            dmCreature caster = null;
            WorldTile targetTile = null;
            dmCreature target = null;
            if (!GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref targetTile, ref caster, ref target, invoker, endLoc))
            {
                bScriptSucceeded = false;
                return false;
            }
            // The stream needs a creature on the target tile, so a valid tile without a target
            // still fails.
            if (target == null)
            {
                bScriptSucceeded = false;
                return false;
            }
            float startDelay = 0.5f;
            int deadpulses = caster.GetDeadpulses();
            // Two shards are fired for each deadpulse, and one pulse is spent on every second
            // shard (odd i). With 3 deadpulses, 6 shards fly and 3 pulses are spent.
            int iNumParticles = deadpulses * 2;
            // The target receives grimdark_spike_prevent_death from the caster, and its special
            // variable is set to the number of shards in flight.
            dmStatusEffect preventDeath = target.AddNewStatusEffect("grimdark_spike_prevent_death", caster);
            preventDeath.iSpecialVar1 = iNumParticles;
            // The base damage is the glory bonus integer-divided by 8 and then multiplied by the
            // science increase. Glory 45 gives 45 / 8 = 5, and with a 1.2 increase that is 6,
            // before the caster's modifiers are applied.
            DamageData basicDamageData = new DamageData((int)(caster.GetGloryDamageBonus() / 8 * caster.GetScienceEffectIncrease()), DamageTypes.DMG_ICE | DamageTypes.DMG_BLEED);
            basicDamageData = caster.ApplyCharacterModifiersToThisDamage(basicDamageData);
            dmDamageModifier iceBlastDamage = new dmDamageModifier(basicDamageData.ToString());
            for (int i = 0; i < iNumParticles; ++i)
            {
                dmAttackRecord record = new dmAttackRecord();
                record.attackerActor = caster;
                record.defenderActor = target;
                dmParticleEffect paramParticleEffect = theGame.SpawnParticleEffectFromArchetype("particle_ice_shard");
                paramParticleEffect.speed *= 2;
                // Each shard starts 6 tiles from the target in a random direction, using a unit
                // vector built from two values in [-1, 1). It aims half a tile above the target.
                Vector2 randomVector = new Vector2((float)(dmUtilities.RandomDouble() * 2.0 - 1.0), (float)(dmUtilities.RandomDouble() * 2.0 - 1.0));
                randomVector.Normalize();
                paramParticleEffect.Location = target.Location + 6 * randomVector;
                paramParticleEffect.destination = (Vector2)target.Location;
                paramParticleEffect.destination.Y -= 0.5f;
                paramParticleEffect.AddEmitterOnEnd("emitter_snowflake", target, -1);
                // The attack record is filled in now and handed to the particle as the payload it
                // carries to the target.
                dmUtilities.CreatureVsCreatureAttack(caster, target, record, true, null, null, DamageTypes.DMG_SPELL, iceBlastDamage);
                paramParticleEffect.AddPayloadToDeliver(record);
                paramParticleEffect.SetStartDelay(startDelay, true);
                // Shards start at 0.5 s and each later one is delayed by a further 0.1 to 0.25 s.
                // The next phase waits until the last shard's start time.
                startDelay += 0.1f + (float)(dmUtilities.RandomDouble() * 0.15);
                theGame.SpawnEmitterFromArchetype("summoning_poof").Location = paramParticleEffect.Location;
                if (i % 2 == 1)
                {
                    caster.ChangeDeadpulses(-1);
                }
            }
            theGame.DelayNextPhaseForSeconds(startDelay);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_grimdark_spear_kill(dmCreature victim, dmCreature inflictor)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData theLevel = theGame.theCurrentLevel;
            if (inflictor == null)
            {
                inflictor = theGame.dungeonMans;
            }

            // Shards fly from the dead victim to every enemy of the inflictor in line of sight
            // within 6 tiles, other than the victim itself.
            List<dmCreature> targets = dmUtilities.GetAllCreaturesInLOSAndRange(victim.Location, 6);
            // The glory bonus is scaled by the science increase before being integer-divided by 8.
            // Glory 40 with a 1.5 increase gives 60, and 60 / 8 is 7.
            int iGloryBonus = inflictor.GetGloryDamageBonus();
            iGloryBonus = (int)(iGloryBonus * inflictor.GetScienceEffectIncrease());
            iGloryBonus /= 8;
            foreach (dmCreature target in targets)
            {
                if (target.IsEnemyOf(inflictor.strMyAllegiance) && target != victim)
                {
                    dmDamageModifier blastDamageData = new dmDamageModifier(DamageTypes.DMG_ICE | DamageTypes.DMG_BLEED);
                    // The dice count is half the inflictor's level, truncated. A level 9 inflictor
                    // with a bonus of 7 deals 4d6+7 ice and bleed damage per shard.
                    blastDamageData.strAddedDamage = (inflictor.iLevel / 2).ToString();
                    blastDamageData.strAddedDamage += "d6+" + iGloryBonus.ToString();
                    dmAttackRecord record = new dmAttackRecord();
                    record.attackerActor = inflictor;
                    record.defenderActor = target;
                    dmParticleEffect paramParticleEffect = theGame.SpawnParticleEffectFromArchetype("particle_ice_shard");
                    paramParticleEffect.speed = paramParticleEffect.speed * 2;
                    paramParticleEffect.Location = victim.Location;
                    paramParticleEffect.destination = (Vector2)target.Location;
                    paramParticleEffect.destination.Y -= 0.5f;
                    paramParticleEffect.AddEmitterOnEnd("emitter_snowflake", victim, -1);
                    dmUtilities.CreatureVsCreatureAttack(inflictor, target, record, true, null, null, DamageTypes.DMG_SPELL, blastDamageData);
                    paramParticleEffect.AddPayloadToDeliver(record);
                }
            }
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_conjure_gravemooks(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            bScriptSucceeded = false;
            dmGame gameInstance = null;
            dmDungeonLevel theLevel = null;
            dmCreature wizardSelf = null;
            if (!GetGameLevelAndCaster(out gameInstance, out theLevel, out wizardSelf, invoker))
            {
                return false;
            }
            if (!(gameInstance.theCurrentLevel is dmDungeonLevel))
            {
                gameInstance.AddStringToLog("^1You can't conjure Gravemooks here.", null, false);
                dmAudio.PlayUIFX("ui_failure");
                return false;
            }

            int iLevel = wizardSelf.iLevel;
            // Equipping wizard_staff_gravemooks raises the effective level by 3. That can move the
            // caster into a higher roster tier.
            if (wizardSelf.HasItemEquipped("wizard_staff_gravemooks"))
            {
                iLevel += 3;
            }
            int iDeadpulseCount = wizardSelf.GetDeadpulses();
            int iWisdom = wizardSelf.currentStats[(int)CharacterStat.STAT_Science];

            // The roster has five slots, filled in order with one slot per deadpulse. Low slots
            // stay discount skeletons, and higher tiers upgrade the last slots. An effective level
            // of 8 upgrades slots 3 and 4, so with 4 deadpulses the fourth summon is
            // skeleton_melee_02.
            string[] gravemooks = new string[5];
            for (int i = 0; i < 5; ++i)
            {
                gravemooks[i] = "discount_skeleton";
            }
            if (iLevel < 6)
            {
                gravemooks[4] = "skeleton_melee_01";
            }
            else if (iLevel < 11)
            {
                gravemooks[3] = "skeleton_melee_02";
                gravemooks[4] = "skeleton_archer_02";
            }
            else
            {
                gravemooks[2] = "skeleton_melee_03";
                gravemooks[3] = "skeleton_archer_03";
                gravemooks[4] = "skeleton_captain_03";
            }
            // Each gravemook decays after 5 plus the caster's science stat in turns, capped at 40.
            // A science of 12 gives 17 turns.
            int iTurnCountdown = Math.Min(40, 5 + iWisdom);
            for (int i = 0; i < iDeadpulseCount; ++i)
            {
                // Each summon looks for a free tile in a 7 by 7 area around the end location. If
                // none is found, that slot is skipped with no spawn, but its deadpulse is still
                // spent below.
                LocValue newLoc = theLevel.GetFreeSpaceInArea(endLoc.X - 3, endLoc.Y - 3, 7, 7, false);
                if (!newLoc.IsValid())
                {
                    continue;
                }
                dmCreature newGravemook = theLevel.SpawnCreature(newLoc, gravemooks[i], 2);
                newGravemook.SetAnchorLocation(invoker, 2);
                gameInstance.SpawnEmitterFromArchetype("necro_poof_emitter").Location = newGravemook.Location;
                int num = dmUtilities.RollDice("1d2+6");
                Vector2 zero = new Vector2(0.0f, -1f);
                dmUtilities.SpawnGibs("bones_gibs", (Vector2)newGravemook.Location, zero, num);
                // Gravemooks join the dmans pet allegiance, are marked with a charmed emitter and
                // are registered as the hero's pets whoever cast the power.
                newGravemook.SetNewAllegiance("allegiance_dmans_pet");
                gameInstance.SpawnEmitterFromArchetype("emitter_charmed").SetAnchorActor((dmActor)newGravemook, true);
                newGravemook.iSelfDecayTimer = iTurnCountdown;
                newGravemook.strSelfDecay = iTurnCountdown.ToString();
                gameInstance.dungeonMans.RegisterNewPet(newGravemook);
            }
            // All deadpulses held when the power started are spent.
            wizardSelf.ChangeDeadpulses(iDeadpulseCount * -1);
            bScriptSucceeded = true;
            return true;
        }

        public object dmscript_messenger_of_oblivion(dmActor invoker, LocValue startLoc, LocValue endLoc)
        {
            dmGame theGame = null;
            dmDungeonLevel theLevel = null;
            WorldTile targetTile = null;
            dmCreature caster = null;
            dmCreature target = null;
            // The helper's result is not checked. Only a missing target ends the power, and that
            // case returns null rather than false.
            GetGameLevelCasterAndTarget(ref theGame, ref theLevel, ref targetTile, ref caster, ref target, invoker, endLoc);
            if (target == null)
            {
                return null;
            }
            bool bIsBoss = false;
            dmMonster targetMonster = target as dmMonster;
            if (targetMonster != null && targetMonster.bIsBossMonster)
            {
                bIsBoss = true;
            }
            // Non-boss targets have their cooldowns pushed back by 5.
            if (!bIsBoss)
            {
                target.PushbackCooldowns(5);
            }
            else
            {
                // Bosses are instead put off balance, with a duration of 1 and 100 remaining, and
                // the cooldown pushback is 0.
                dmStatusEffect reelStatus = target.AddNewStatusEffect("shield_rush_off_balance", caster);
                reelStatus.iDuration = 1;
                reelStatus.iDurationRemaining = 100;
                theGame.AddStringToLog("^3" + target.Name + "^7 is thrown off balance, weakening [his] attacks for one round!", target, false);
                target.PushbackCooldowns(0);
            }
            // Strip all beneficial effects.
            List<dmStatusEffect> removalList = new List<dmStatusEffect>();
            // Effects are collected first and removed after the scan. A shield whose name contains
            // "shield" is stripped even when it is not beneficial, except for the off-balance
            // status just applied to bosses.
            foreach (dmStatusEffect effect in target.statusEffects)
            {
                if (effect.IsBeneficial())
                {
                    removalList.Add(effect);
                }
                else if (effect.ArchetypeName.Contains("shield") && effect.ArchetypeName != "shield_rush_off_balance")      // Shields are found through an archetype name check.
                {
                    removalList.Add(effect);
                }
            }
            foreach (dmStatusEffect effect in removalList)
            {
                target.RemoveStatusEffect(effect);
            }
            // The debuff is added after the strip, so it is not removed by it. Ten ghost particles
            // are then sent at a 0.05 s stagger with speeds scaled to 0.15.
            target.AddNewStatusEffect("messenger_of_oblivion_debuff", caster);
            SendParticleSwarm(caster, target, "stuttering_hate_ghost_sprite", 10, 0.05f, 0.15f);
            dmAudio.PlayFX("necro_spooky", 0f);
            bScriptSucceeded = true;
            return true;
        }
        public void SendParticleSwarm(dmActor caster, dmActor victim, string strParticleArchetype, int iMaxParticles, float fDelayPerParticle, float fSpeedModifier)
        {
            dmGame gameInstance = dmUtilities.theGame;
            float fDelay = 0f;
            // The sprite named by strParticleArchetype replaces the look of each homing purple
            // bolt. Animations and end emitters are cleared, so only that sprite is drawn.
            dmSprite hateGhostSprite = gameInstance.theRenderer.GetSpriteByName(strParticleArchetype);

            // Ten particles are spawned. Each one's start delay grows by fDelayPerParticle, so
            // with 0.05 they start at 0, 0.05 and so on up to 0.45 s.
            for (int i = 0; i < 10; ++i)
            {
                dmParticleEffect particles = gameInstance.SpawnParticleEffectFromArchetype("particle_homing_purplebolt");
                particles.destination = (Vector2)victim.Location;
                // The destination is one tile above the victim's location, and the sprite is drawn
                // offset 0.75 upward.
                particles.destination.Y--;
                particles.Location = caster.Location;
                particles.pullSpeed *= fSpeedModifier;
                particles.speed *= fSpeedModifier;
                particles.pullAccel *= fSpeedModifier;
                particles.spriteOffset = new Vector2(0.0f, -0.75f);
                particles.rotateSpeed = 0.0;
                particles.bLockRotation = true;
                particles.sprite = hateGhostSprite;
                particles.animOnStart = null;
                particles.strIdleAnimation = null;
                // Each particle is drawn at half-grey with half alpha and 0.6 scale, with its
                // speed, pull speed and pull acceleration all multiplied by fSpeedModifier.
                particles.drawColor = new Color(128, 128, 128, 128);
                particles.fSizeScale = 0.6f;
                particles.ClearEmittersOnEnd();
                particles.SetStartDelay(fDelay, false);
                fDelay += fDelayPerParticle;
            }
        }
        public void PutDespairOnTarget(dmCreature caster, dmCreature victim, int iRoundsToDespair)
        {
            dmGame gameInstance = dmUtilities.theGame;
            // The despair status is applied before AddleAndStripBuffs runs for the given number of
            // rounds. The two log lines then report the stripped buffs and the lowered defenses
            // and damage.
            victim.AddNewStatusEffect("despair_combat_down", caster);
            AddleAndStripBuffs(caster, victim, iRoundsToDespair);
            gameInstance.AddStringToLog("^3" + victim.Name + "^7 is stripped of all ^5buffs^7!", victim, false);
            gameInstance.AddStringToLog("^3" + victim.Name + "^7 defenses are halved and damage output reduced.", victim, false);
        }
    }
}
