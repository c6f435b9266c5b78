/*
 * Runs a map hazard that either sits on one tile or travels along its facing direction, one tile
 * per whole unit of built-up velocity, and fires special powers at damageable actors it enters,
 * shares a tile with, or collides with. Settings come from an entity definition or are copied from
 * an archetype, and they round-trip through the save XML; PostCreateCleanup or PostLoadCleanup
 * then attaches the bound emitter. Update acts only in the trap-action phase of a world tick, and
 * bHaveTakenTrapAction limits the hazard to one action per turn until EndOfTurnRecovery clears it.
 * Hazards with an expand budget clone themselves into nearby open tiles and split the remaining
 * budget with each clone.
 */
using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	public class dmHazard : dmUpdateActor
	{
		/// <summary>
		/// CD_MAX means no facing; the ghost draw, the move emitter and the hero direction check in
		/// StandingOn all skip a hazard facing CD_MAX.
		/// </summary>
		public CompassDirection cFacingDirection;
		public float fVelocity;
		/// <summary>
		/// Carries fractional movement between turns. For example, velocity 0.5 gives 0.5, then 1.0
		/// (no move, since the test is &gt; 1), then 1.5, which moves one tile and leaves 0.5.
		/// </summary>
		public float fMoveAccumulator;
		public String strPowerWhenCollide;
		public String strPowerWhenWithin;
		public String strDeathEmitter;
		public String strMoveEmitter;
		public String strMoveSpawn;
		public String strBindonSpawnEmitter;
		/// <summary>
		/// Stops CreateBoundEmitter from spawning a second emitter; only the refresh in Update
		/// resets it.
		/// </summary>
		bool bBoundEmitterSpawned;
		public bool bUseLifeTime;
		public int iLifeTime;
		public bool bBounce;
		public int iExpand;
		public float fExpandRate;
		/// <summary>
		/// Tiles this hazard may still spread into. It starts at iExpand in InitFromArchetype and
		/// is split between parent and clone in ExpandCloud.
		/// </summary>
		int iExpandCount;
		/// <summary>
		/// Gains fExpandRate on each expansion turn, and each whole unit allows one spawn attempt.
		/// </summary>
		float fExpandAccumulator;

		public bool bFirstUpdateComplete;
		
		bool bRefreshEmitterOnMove;
		bool bStopOnCollisionWithOthersOfType;

		/// <summary>
		/// Set once the hazard acts; until EndOfTurnRecovery clears it, it blocks both the
		/// trap-phase body of Update and DoSpecialAttack.
		/// </summary>
		protected bool bHaveTakenTrapAction;

		public dmCreature spawningCreature;
		/// <summary>
		/// Read from the save and resolved to spawningCreature in PostLoadCleanup; 0 means no
		/// creature was saved.
		/// </summary>
		int spawnCreatureID;
		public String strDamageStringToPassToHazard;
		
		public dmHazard()
			:
			base()
		{
			cFacingDirection = CompassDirection.CD_MAX;
			bUseLifeTime = false;
			iLifeTime = 0;
		}
		public override void BuildFromEntityDef(dvDefInfo def)
		{
			string key = null;
			string value = null;

			// Keys are lowercased before the match, so definition keys are case-insensitive. Keys
			// that no case matches are ignored here.
			def.ResetCounter();
			while (def.GetKeyAndValue (ref key, ref value)) 
			{
				key = key.ToLowerInvariant ();
				switch (key)
				{
					case "collidepower":
						strPowerWhenCollide = value.ToLowerInvariant ();
					break;
					case "withinpower":
						strPowerWhenWithin = value.ToLowerInvariant ();
					break;
					case "deathemitter":
						strDeathEmitter = value.ToLowerInvariant ();
					break;
					case "moveemitter":
						strMoveEmitter = value.ToLowerInvariant ();
					break;
					case "movespawn":
						strMoveSpawn = value.ToLowerInvariant ();
					break;
					case "spawnemitter":
						strBindonSpawnEmitter = value.ToLowerInvariant ();
					break;
					case "velocity":
						fVelocity = dmUtilities.GetFloatValue(value.ToLowerInvariant());
					break;
					case "movethrucreatures":
						bMoveThruCreatures = dmUtilities.ParseBoolean(value);
						break;
					case "lifetime":
						iLifeTime = int.Parse(value.ToLowerInvariant ());
						bUseLifeTime = true;
					break;
					case "expand":
						iExpand = int.Parse(value.ToLowerInvariant ());
					break;
					case "expandrate":
						fExpandRate = dmUtilities.GetFloatValue(value.ToLowerInvariant());
					break;
					case "bounce":
						bBounce = dmUtilities.ParseBoolean(value);
					break;
					// Any value turns this on, even one that reads as false.
					case "refreshemitteronmove":
						bRefreshEmitterOnMove = true;
					break;
					case "stoponcollisionwithothersoftype":
						bStopOnCollisionWithOthersOfType = dmUtilities.ParseBoolean(value);
					break;
					// This reads fVelocity as parsed so far, so the velocity key must come first.
					// With velocity 0.5 the accumulator becomes 1 - 0.4995 = 0.5005, and the first
					// trap turn adds 0.5 to reach 1.0005 > 1, so the hazard moves at once. If
					// velocity has not been parsed yet, the accumulator becomes 1 and the hazard
					// does not move on its first turn.
					case "movenext":
						if (dmUtilities.ParseBoolean(value.ToLowerInvariant()) == true)
						{
							//if the hazard is slower then 1, force the move accumulator to be almost at 1, but not quite
							if (fVelocity < 1)
							{
								fMoveAccumulator = 1-(fVelocity*.999f);
							}
						}
						break;
				}
				def.Advance ();
			}
			base.BuildFromEntityDef(def);
		}
		public override void InitFromArchetype(dmObject _arc)
		{
			// The cast throws InvalidCastException if the archetype is not a dmHazard.
			dmHazard arc = (dmHazard)_arc;
			cFacingDirection = arc.cFacingDirection;
			fVelocity = arc.fVelocity;

			strPowerWhenCollide = arc.strPowerWhenCollide;
			strPowerWhenWithin = arc.strPowerWhenWithin;
			strDeathEmitter = arc.strDeathEmitter;
			strMoveEmitter = arc.strMoveEmitter;
			strMoveSpawn = arc.strMoveSpawn;
			strBindonSpawnEmitter = arc.strBindonSpawnEmitter;
			bUseLifeTime = arc.bUseLifeTime;
			bBounce = arc.bBounce;
			iLifeTime = arc.iLifeTime;
			iExpand = arc.iExpand;
			fExpandRate = arc.fExpandRate;			
			bRefreshEmitterOnMove = arc.bRefreshEmitterOnMove;
			// Each instance starts with the archetype's full expansion budget, not the archetype's
			// remaining count.
			iExpandCount = iExpand;
			bStopOnCollisionWithOthersOfType = arc.bStopOnCollisionWithOthersOfType;
			base.InitFromArchetype(_arc);
		}

		public override void WriteToSaveGame(EvlatroWriter_XML writer)
		{
			writer.WriteStartElement("dmHazard");
			writer.WriteElementString ("cFacingDirection", ((int)cFacingDirection).ToString ());
			writer.WriteElementString ("velocity", fVelocity.ToString ());
			writer.WriteElementString ("accumulator", fMoveAccumulator.ToString ());
			writer.WriteElementString("lifetime", iLifeTime.ToString ());
			writer.WriteElementString("expandcount", iExpandCount.ToString ());

			// The creature id is written only when a creature exists, so a load leaves
			// spawnCreatureID at 0 otherwise.
			if (spawningCreature != null)
			{
				writer.WriteElementString("spawncreatureid", spawningCreature.m_id.ToString());
			}
			writer.WriteEndElement ();
			base.WriteToSaveGame (writer);
		}

		/// <summary>
		/// Reads this class's own element before handing off to the base, which mirrors the write
		/// order in WriteToSaveGame. The element is consumed only when the reader is positioned on
		/// it.
		/// </summary>
		public override void ReadFromSaveGame (System.Xml.XmlReader reader, dmGame theGame)
		{
			if (reader.NodeType == System.Xml.XmlNodeType.Element 
				&& reader.Name == "dmHazard") 
			{
				reader.Read ();
				while (reader.NodeType != System.Xml.XmlNodeType.EndElement) 
				{
					switch (reader.Name) 
					{ 
						case "cFacingDirection":
							cFacingDirection = (CompassDirection)reader.ReadElementContentAsInt ();
						break;
						case "velocity":
							fVelocity = dmUtilities.GetFloatValue(reader.ReadElementContentAsString ());
						break;
						case "accumulator":
							fMoveAccumulator = dmUtilities.GetFloatValue(reader.ReadElementContentAsString());
						break;
						case "lifetime":
							iLifeTime = reader.ReadElementContentAsInt();
						break;
						case "expandcount":
							iExpandCount = reader.ReadElementContentAsInt();
						break;
						case "spawncreatureid":
							spawnCreatureID = reader.ReadElementContentAsInt();
						break;
					}
				}
				reader.ReadEndElement ();
			}
			base.ReadFromSaveGame (reader, theGame);
		}

		public override void PostLoadCleanup (dmGame theGame)
		{
			base.PostLoadCleanup (theGame);
			CreateBoundEmitter ();

			// The id is resolved here, after base cleanup, and not while reading. The cast assumes
			// the actor found is a dmCreature.
			if (spawnCreatureID != 0)
			{
				spawningCreature = (dmCreature)dmUtilities.GetGameActorByID (spawnCreatureID);
			}
		}

		public override void PostCreateCleanup ()
		{
			base.PostCreateCleanup ();
			CreateBoundEmitter ();
		}

		void CreateBoundEmitter()
		{
			// The flag is set before the name check, so a hazard without a spawn emitter is also
			// marked done.
			if (bBoundEmitterSpawned)
			{
				return;
			}
			bBoundEmitterSpawned = true;
			if (strBindonSpawnEmitter == null || strBindonSpawnEmitter == "")
			{
				return;
			}
			dmEmitter em = dmUtilities.theGame.SpawnEmitterFromArchetype (strBindonSpawnEmitter);
			em.SetAnchorActor (this);
		}

		public override void DrawActor (dmGame theGame, wg2DRenderer theRenderer)
		{
			base.DrawActor (theGame, theRenderer);
			// The ghost copy is drawn only for moving hazards that have a facing.
			if (cFacingDirection != CompassDirection.CD_MAX && fVelocity > 0 && theGame.dungeonMans != null)
			{
				// The fractional part of the glow timer, 0 to 1, slides the half-transparent ghost
				// ahead of the hazard. At 0.25 it is drawn a quarter tile along the facing.
				float fGlowColor = theGame.dungeonMans.glowEffectTimer % 1;
				Vector2 vGhostLoc = (dmUtilities.GetVectorFromCompassDirection (cFacingDirection) * fGlowColor) + (Vector2)Location;
				// The forced sort value is saved here and restored after the ghost draw, so other
				// draws keep their sort value.
				float fTempSortValue = theRenderer.fForcedDrawSortValue;
				theRenderer.fForcedDrawSortValue = 0;
				theRenderer.bUseForcedDrawSortValue = true;
				theRenderer.DrawActor (this,new Color (.5f, .5f, .5f, .5f), vGhostLoc); 
				theRenderer.fForcedDrawSortValue = fTempSortValue;
			}
		}

		void MoveSpawn(String strArch, dmGame theGame)
		{
			dmActor actor = theGame.SpawnActorFromArchetype(strArch);
			actor.Location = Location;
			// Only copies of this same archetype inherit the spawning creature, so damage from
			// them is still launched as that creature.
			if (strArch == this.ArchetypeName)
			{
				((dmHazard)actor).spawningCreature = spawningCreature;
			}
			theGame.theCurrentLevel.AddObjectToTile(actor, Location.X, Location.Y);
		}
		void ExpandCloud(dmGame theGame)
		{
			// Picks 0, 2, 4 or 6. The inner loop adds 2 modulo 8, so one pass tries each of those
			// four directions once, starting after the random pick.
			CompassDirection cCheckDir = (CompassDirection)((dmUtilities.RandomInt() % 4) * 2);
			int iCheckCount = 4;
			LocValue vCheckLoc;
			bool bNoValidSpawn = false;
			fExpandAccumulator += fExpandRate;
			// Each whole unit of accumulated rate buys one spawn attempt while budget remains.
			// With rate 0.5, a spawn attempt happens every second expansion turn.
			while (fExpandAccumulator >= 1 && iExpandCount > 0)
			{
				fExpandAccumulator -= 1;
				iCheckCount = 4;
				do
				{
					cCheckDir = (CompassDirection)((((int)cCheckDir)+2)%8);
					vCheckLoc = Location + dmUtilities.GetVectorFromCompassDirection (cCheckDir);
					bNoValidSpawn = false;
					WorldTile checkTile = theGame.theCurrentLevel.GetTile (vCheckLoc);
					// A tile is open when it exists, is not clipped, and is not a wall. Creatures
					// do not block spreading, but blocking non-creatures, closed doors, other
					// hazards and gateways do.
					if (checkTile != null && !checkTile.bClipped && !checkTile.IsWall())
					{
						foreach (dmActor theActor in checkTile.ContainedObjects())
						{


							if (theActor != null)
							{
								if (theActor.bBlockTileEntry == true&& !(theActor is dmCreature))
								{
									bNoValidSpawn = true;
								}
								else if(theActor is dmDoor && ((dmDoor)theActor).bOpen==false)
								{
									bNoValidSpawn = true;
								}
								else if (theActor is dmHazard || theActor is dmGateway)
								{
									bNoValidSpawn = true;
								}
							}
						}
						if (bNoValidSpawn == false)
						{
							dmHazard hazCloned = (dmHazard)theGame.SpawnActorFromArchetype(this.ArchetypeName);
							hazCloned.Location = vCheckLoc;
							hazCloned.spawningCreature = this.spawningCreature;
							iExpandCount--;
							if (iExpandCount > 0)
							{
								// With 7 left, the parent spends 1 (leaving 6), the clone takes 3
								// and the parent keeps 3. With 2 left, 1 remains, half of that is
								// 0, so the clone is raised to 1 and the parent drops to 0.
								hazCloned.iExpandCount = iExpandCount / 2;
								//in a situation where expand encounters a dead end, it can result in some expands dissapearing
								if (hazCloned.iExpandCount <= 0)
								{
									hazCloned.iExpandCount = 1;
								}
								iExpandCount -= hazCloned.iExpandCount;
							}
							else
							{
								hazCloned.iExpandCount=0;
							}
							theGame.theCurrentLevel.AddObjectToTile(hazCloned, vCheckLoc.X,vCheckLoc.Y);
							break;
						}
					}
					--iCheckCount;
				} while (iCheckCount > 0);
				// If the last tile checked held a blocking actor, expansion ends for good: both
				// the budget and the accumulator are cleared.
				if (bNoValidSpawn)
				{
					iExpandCount = 0;
					fExpandAccumulator = 0;
				}
			}

		}

		public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
		{
			//test for collision with the thing that created the hazard. Return false so the trap doesn't collide with itself
			if (this == stander)
			{
				return false;
			}


			//kinda hacky, but possibly elegant. If something stepped onto me from my direction,
			//I don't do anything. For dragonfire's E/W blast, this is important to ensure 
			//disparate dragonfires don't bounce off each other
			if (stander is dmHero && cFacingDirection != CompassDirection.CD_MAX)
			{
				// A non-negative dot product means the hero moved the same way as the facing or
				// across it. In that case the within-power is skipped and only the base handling
				// runs.
				if (fVelocity != 0 && Vector2.Dot(dmUtilities.GetVectorFromCompassDirection(cFacingDirection), vMoveDirection) >= 0)
				{
					return base.StandingOn(stander, theGame, vMoveDirection);
				}
			}

			// The within-power fires at most once per turn, because the flag set here also makes
			// later DoSpecialAttack calls return early.
			if(stander.bCanTakeDamage && strPowerWhenWithin != null && !bHaveTakenTrapAction)
			{
				DoSpecialAttack(stander, strPowerWhenWithin, theGame);
				bHaveTakenTrapAction = true;
			}
			return base.StandingOn(stander, theGame, vMoveDirection);
		}

		public override void EndOfTurnRecovery ()
		{
			bHaveTakenTrapAction = false;
			base.EndOfTurnRecovery ();
		}

		/// <summary>
		/// Tells the turn loop whether this hazard has finished its action for this turn.
		/// </summary>
		public override bool UpdateComplete ()
		{
			return bHaveTakenTrapAction;
		}

		public override void Update (dmGame theGame)
		{

			// The first update runs before the phase gate, so the move emitter, the initial tile
			// check and any move spawn happen even outside the trap phase.
			if (!bFirstUpdateComplete) 
			{
				FirstUpdate (theGame);
				if (strMoveSpawn != null)
				{
					MoveSpawn (strMoveSpawn, theGame);
				}
			}
			if (!theGame.bUpdateWorldThisTick || bHaveTakenTrapAction || theGame.gamePhase!=GameTurnPhase.TrapAction) 
			{
				base.Update (theGame);
				return;
			}

			if (iExpandCount > 0)
			{
				ExpandCloud (theGame);
			}

			if(bUseLifeTime)
			{
				// Lifetime counts trap-phase turns. With a lifetime of 3, the hazard is removed on
				// its third acting turn, before it moves.
				iLifeTime--;
				if (iLifeTime <= 0)
				{
					RemoveMeFromGame(theGame);
					return;
				}
			}
			if (fVelocity > 0)
			{		
				fMoveAccumulator+=fVelocity;
				bool bRefreshEmitter = false;
				bool bDidMove = false;
				bool bBounced = false;
				// Moves one tile for each whole unit of velocity built up. The strict > means an
				// accumulator of exactly 1 carries over. bRefreshEmitter forces one more pass
				// after the first bounce, so the hazard moves in its new direction in the same turn.
				while (fMoveAccumulator>1 || bRefreshEmitter)
				{
					bDidMove = true;
					bRefreshEmitter = false;
					fMoveAccumulator--;
					Vector2 vMoveOffset = dmUtilities.GetVectorFromCompassDirection(cFacingDirection);
					dmActor actor = this;
					if (theGame.MoveActorToTile(actor, Location.X+(int)vMoveOffset.X,Location.Y+(int)vMoveOffset.Y)==false)
					{
						if (bBounce)
						{
							// When bouncing, the new facing depends on the current tile. Only the
							// first bounce in a turn grants the extra pass, so repeated bounces
							// cannot loop forever.
							cFacingDirection = dmUtilities.GetBounceBasedOnCompassDirections(cFacingDirection, theGame.theCurrentLevel, theGame.theCurrentLevel.GetTile(Location));
							bRefreshEmitter = !bBounced;
							bBounced = true;
							if (anchoredEmitter!=null)
							{
								foreach (dmEmitter theEmitter in anchoredEmitter)
								{
									theEmitter.RemoveMeFromGame(theGame);
								}
							}
							// Emitters anchored to the hazard are dropped and replaced by a move
							// emitter that points along the new facing.
							anchoredEmitter.Clear();
							SpawnMoveEmitter();
						}
						else
						{
							// A non-bouncing hazard that is blocked is removed, and its death
							// emitter is placed at its last location.
							RemoveMeFromGame(theGame);
							if (strDeathEmitter != null)
							{
								dmEmitter em = theGame.SpawnEmitterFromArchetype(strDeathEmitter);
								em.Location = Location;
								em.endLocation = (Vector2)Location;
							}
						}
					}
					else
					{ 
						foreach (dmActor theActor in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).CopyContainedObjects())
						{
							if (theActor != this)
							{
								// Every damageable occupant is offered the within-power, but this
								// turn's flag is set only after the loop, so all of them can be
								// hit.
								if (theActor.bCanTakeDamage && strPowerWhenWithin != null)
								{
									DoSpecialAttack(theActor, strPowerWhenWithin, theGame);
								}
							}
						}
						if(strMoveSpawn != null)
						{
							MoveSpawn(strMoveSpawn, theGame);
						}
					}
				}
				// Rebuilds the bound emitter after movement when the definition asked for it, but
				// only if the hazard was not removed while moving.
				if (bDidMove && bRefreshEmitterOnMove && this.bRemove ==false)
				{
					if (anchoredEmitter != null)
					{
						foreach (dmEmitter theEmitter in anchoredEmitter)
						{
							theEmitter.RemoveMeFromGame(theGame);
						}
					}
					anchoredEmitter.Clear();
					bBoundEmitterSpawned=false;
					CreateBoundEmitter ();
				}
			}
			else
			{
				// A stationary hazard first lets each occupant react to it as the one standing on
				// it, then applies the within-power to damageable occupants.
				foreach (dmActor theActor in theGame.theCurrentLevel.GetTile(Location.X, Location.Y).CopyContainedObjects())
				{
					if (theActor != this)
					{
						theActor.StandingOn (this,theGame, Vector2.Zero);
						if (theActor.bCanTakeDamage && strPowerWhenWithin != null)
						{
							DoSpecialAttack(theActor, strPowerWhenWithin, theGame);
						}
					}
				}
				bHaveTakenTrapAction=true;
			}

			//set anim direction
			if (cFacingDirection >= CompassDirection.CD_SW && cFacingDirection <= CompassDirection.CD_NW)
			{
				bFacingRight = false;
			}
			else
			{
				bFacingRight = true;
			}
			// Set for moving hazards too, which ends this hazard's action for the turn.
			bHaveTakenTrapAction = true;
			base.Update (theGame);
		}

		void SpawnMoveEmitter()
		{
			// The move emitter sits one tile ahead, is rotated to the facing, and is stored in
			// anchoredEmitter so that a bounce or refresh can remove it.
			if (strMoveEmitter != null && fVelocity > 0 && cFacingDirection != CompassDirection.CD_MAX)
			{
				dmEmitter em = dmUtilities.theGame.SpawnEmitterFromArchetype(strMoveEmitter);
				em.Location = Location + dmUtilities.GetVectorFromCompassDirection(cFacingDirection);
				em.SetEmitterRotation(dmUtilities.GetAngleFromCompassDirection(cFacingDirection), true, true);
				em.SetAnchorActor(this);
				anchoredEmitter.Add(em);
			}
		}
		/// <summary>
		/// Runs StandingOn for each actor already on the spawn tile, and any exception in that loop
		/// is swallowed. The first damageable actor sets bHaveTakenTrapAction, which also makes
		/// Update skip its trap action for this turn.
		/// </summary>
		public virtual void FirstUpdate(dmGame theGame)
		{
			SpawnMoveEmitter();
			if (theGame.theCurrentLevel != null)
			{
				WorldTile tile = theGame.theCurrentLevel.GetTile(Location);
				if (tile != null)
				{
					try
					{
						foreach (dmActor theActor in tile.ContainedObjects())
						{
							this.StandingOn(theActor, theGame, Vector2.Zero);
						}
					}
					catch
					{
					}
				}
			}
			bFirstUpdateComplete = true;
		}

		/// <summary>
		/// Fires the collide power at damageable actors this hazard encroaches on.
		/// </summary>
		public override void Encroach (dmObject encroached, dmGame theGame)
		{
			if (encroached is dmActor)
			{
				if(((dmActor)encroached).bCanTakeDamage && strPowerWhenCollide != null)
				{
					DoSpecialAttack((dmActor)encroached, strPowerWhenCollide, theGame);
				}
			}
		}
		/// <summary>
		/// Only creature victims are affected, and the power is launched at the hazard's own
		/// location rather than at the victim. The caster is the spawning creature when there is
		/// one, and otherwise a monster looked up from the hazard's name and the threat at its
		/// location.
		/// </summary>
		public void DoSpecialAttack(dmActor victim, String specialAttackArc, dmGame theGame)
		{
			if (bHaveTakenTrapAction)
			{
				return;
			}
			if (theGame.GetNewGenerationDataArchetype(specialAttackArc) != null)
			{
				dmSpecialPower arc = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(specialAttackArc);
				if (victim is dmCreature)
				{
					if (spawningCreature == null)
					{
						dmMonster mon = dmUtilities.GetOverseerMonster(Name, theGame.theCurrentLevel.DetermineThreatFromLocation(Location));
						arc.LaunchSpecialPower(mon, Location, Location, dmUtilities.theGame);
					}
					else
					{

						// The spawning creature's hazard_damage variable is always overwritten,
						// with an empty string when this hazard has no damage string, so a value
						// from an earlier hazard does not carry over.
						if (String.IsNullOrEmpty(strDamageStringToPassToHazard))
						{
							spawningCreature.SetScriptVar_Old("hazard_damage", "", dmScriptVar.EVarFlags_Action.action_none);
						}
						else
						{
							spawningCreature.SetScriptVar_Old("hazard_damage", strDamageStringToPassToHazard, dmScriptVar.EVarFlags_Action.action_none);
						}
						arc.LaunchSpecialPower(spawningCreature, Location, Location, dmUtilities.theGame);
					}
				}
			}
		}
		/// <summary>
		/// Clipped tiles and walls always block. Any blocking non-creature blocks as well,
		/// including another hazard of this archetype, whatever bStopOnCollisionWithOthersOfType is
		/// set to. A blocking creature can be passed only when bMoveThruCreatures is set.
		/// fExtraCost is never changed.
		/// </summary>
		public override bool CanPathThroughTile (WorldTile tile, ref float fExtraCost)
		{
			bool bCanPassThroughTile = true;
			if (tile.bClipped)
			{
				return false;
			}

			if(tile.IsWall())
			{
				return false;
			}
			dmObject[] arrObjects = tile.ContainedObjects().ToArray();
			foreach (dmObject theObject in arrObjects)
			{
				if (theObject.bBlockTileEntry)
				{
					if(theObject.ArchetypeName==this.ArchetypeName && bStopOnCollisionWithOthersOfType)
					{
						bCanPassThroughTile=false;
						break;
					}
					else if (theObject is dmCreature && bMoveThruCreatures == false)
					{
						bCanPassThroughTile = false;
						break;
					}
					else if(!(theObject is dmCreature))
					{
						bCanPassThroughTile = false;
						break;
					}
				}
			}
			return bCanPassThroughTile;
		}
	}
}
