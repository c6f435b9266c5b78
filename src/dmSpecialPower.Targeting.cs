/*
 * Works out which tiles and actors a special power covers, builds the tile highlight shown while
 * aiming it, and launches it. The shape helpers (cross, sweep, line, cone, blast) each walk tiles
 * of dmUtilities.theGame.theCurrentLevel and return tile lists. MarkTargetedArea turns whichever
 * shapes this power's fields enable into a list of tile IDs. LaunchSpecialPower stores the start
 * and end locations, applies the attacker's power modifiers, then sends the power to an emitter
 * carrying a script, a direct reflected script call, or ExecuteSpecialPower. OnPowerTargetKilled
 * reuses the stored locations to relaunch fresh copies, and PowerCanTargetThisObject filters
 * targets by friendly-fire setting and invoker kind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace DungeonMans
{

	public partial class dmSpecialPower : dmGeneratorData, IHotbarable, ITooltippable
	{
    /// <summary>
    /// Returns the center tile plus up to iCrossSize tiles along each arm. A size of 0 or less
    /// returns only the center. With size 2 and nothing in the way, that is 1 + 2 per arm.
    /// </summary>
    public List<WorldTile> GetTargetsInCross(WorldTile crossCenter, int iCrossSize)
    {
      List<WorldTile> targetList = new List<WorldTile>();
      targetList.Add(crossCenter);
      if (iCrossSize > 0)
      {
        // Steps through every second CompassDirection value starting at CD_N, one arm per value.
        // Each arm restarts at the center.
        for (CompassDirection iDir = CompassDirection.CD_N; iDir < CompassDirection.CD_MAX; iDir += 2)
        {
          WorldTile nextTile = crossCenter;
          for (int i = 0; i < iCrossSize; i++)
          {
            nextTile = dmUtilities.theGame.theCurrentLevel.GetTileNeighbor(nextTile, iDir);
            // A stopping tile is not added, and setting i ends only this arm. Tiles already added
            // on the arm stay in the list.
            if (nextTile == null || nextTile.bClipped || nextTile.IsWall() || nextTile.IsSky() || nextTile.BlocksLOS())
              i = iCrossSize; // entire direction is behind a wall or off map.
            else
              targetList.Add(nextTile);
          }
        }
      }
      return targetList;
    }
    /// <summary>
    /// Adds the tile one step ahead of the origin, then pairs of tiles 1..iSweepRange/2 steps to
    /// each side of the origin itself. For example, range 3 gives offset 1: the front tile plus one
    /// tile left and one right. Range 1 gives offset 0, so only the front tile. The origin tile is
    /// never added, and Contains checks keep each tile once.
    /// </summary>
    public List<WorldTile> GetTargetsInSweep(WorldTile sweepOrigin, CompassDirection sweepDir, int iSweepRange)
    {
      dmGame theGame = dmUtilities.theGame;
      LocValue loc = sweepOrigin.Location;
      int sweepOffset = iSweepRange/2;
      CompassDirection leftDir = (CompassDirection)((int)(sweepDir+1) % (int)CompassDirection.CD_MAX);
      // Adding CD_MAX before subtracting 1 keeps the value non-negative before the modulo. A
      // sweepDir of value 0 gives CD_MAX-1, the last direction value.
      CompassDirection rightDir = (CompassDirection)(((int)sweepDir + (int)CompassDirection.CD_MAX - 1) % (int)CompassDirection.CD_MAX);
      List<WorldTile> targettedTiles = new List<WorldTile>();
      WorldTile tileToAdd = null;
      LocValue locNeighbor = loc;
      locNeighbor = loc + dmUtilities.GetVectorFromCompassDirection(sweepDir);
      tileToAdd = theGame.theCurrentLevel.GetTile(locNeighbor);
      if (tileToAdd != null && !targettedTiles.Contains(tileToAdd))
        targettedTiles.Add(tileToAdd);
      for (int i = 1; i <= (sweepOffset); i++)
      {
        locNeighbor = loc + dmUtilities.GetVectorFromCompassDirection(leftDir) * i;
        tileToAdd = theGame.theCurrentLevel.GetTile(locNeighbor);
        // The right-hand tile at step i is only looked up when the left-hand tile at that step
        // exists.
        if (tileToAdd != null)
        {
          if (!targettedTiles.Contains(tileToAdd))
            targettedTiles.Add(tileToAdd);
          locNeighbor = loc + dmUtilities.GetVectorFromCompassDirection(rightDir) * i;
          tileToAdd = theGame.theCurrentLevel.GetTile(locNeighbor);
          if (tileToAdd != null && !targettedTiles.Contains(tileToAdd))
            targettedTiles.Add(tileToAdd);
        }
      }
      return targettedTiles;
    }
    /// <summary>
    /// Steps i = 0..iLength-1 from the origin, so step 0 is the origin itself. Without
    /// bIncludeStartTile that tile is skipped, and iLength 3 yields at most 2 tiles. The line stops
    /// at the first missing tile. Unless bGoesThroughWalls is set, it also stops at the first wall
    /// or line-of-sight blocker, and the stopping tile is excluded.
    /// </summary>
    public List<WorldTile> GetTargetsInLine(WorldTile lineOrigin, CompassDirection lineDirection, int iLength, bool bGoesThroughWalls = false, bool bIncludeStartTile = false)
    {
      dmGame theGame = dmUtilities.theGame;
      LocValue loc = lineOrigin.Location;
      List<WorldTile> targettedTiles = new List<WorldTile>();
      for (int i = 0; i < iLength; i++)
      {
        loc = lineOrigin.Location + dmUtilities.GetVectorFromCompassDirection(lineDirection) * i;
        WorldTile tileToAdd = theGame.theCurrentLevel.GetTile(loc);
        if (bIncludeStartTile || tileToAdd != lineOrigin)
        {
          if (tileToAdd == null)
            break;
          if (!bGoesThroughWalls)
          {
            if (tileToAdd.IsWall())
              break;
            bool bLOSBlocked = false;
            // Each contained object is read as a dmActor. One object with bBlockLOS is enough to
            // end the line before this tile.
            foreach (dmObject obj in tileToAdd.ContainedObjects())
              if (((dmActor)obj).bBlockLOS)
                bLOSBlocked = true;
            if (bLOSBlocked)
              break;
          }
          targettedTiles.Add(tileToAdd);
        }
      }
      return targettedTiles;
    }

    /// <summary>
    /// Collects the actors standing in the cone's tiles, never the attacker itself. Creatures
    /// qualify when they are not friends of the attacker's allegiance string. Other actors qualify
    /// when CanBeTargetedAndDamagedByHero says so. Tiles are scanned in cone order, and nothing
    /// here removes repeats.
    /// </summary>
    public List<dmActor> GetActorsICanTargetInCone(WorldTile coneOrigin, CompassDirection coneDirection, int length, bool bGoesThroughWalls, dmCreature attacker)
    {
      List<WorldTile> tilesToCheck = GetTargetsInCone(coneOrigin, coneDirection, length, bGoesThroughWalls);
      List<dmActor> targettedCreatures = new List<dmActor>();
      string attackerSide = attacker.strMyAllegiance;
      foreach (WorldTile tileToAdd in tilesToCheck)
      {
        if (tileToAdd != null)
          foreach (dmObject obj in tileToAdd.ContainedObjects())
          {
            if (obj != attacker)
            {
              if (obj is dmCreature)
              {
                if (!((dmCreature)obj).IsFriendOf(attackerSide))
                  targettedCreatures.Add((dmCreature)obj);
              }
              else if (obj is dmActor)
              {
                dmActor checkedActor = (dmActor)obj;
                if (checkedActor.CanBeTargetedAndDamagedByHero())
                  targettedCreatures.Add(checkedActor);
              }
            }
          }
      }
      return targettedCreatures;
    }
    /// <summary>
    /// Builds a cone row by row from coneOrigin along coneDirection. Row i holds the row's center
    /// tile plus up to i tiles toward each widening direction. With iLength 3 and nothing clipped,
    /// that is 1 + 3 + 5 = 9 tiles, with row 0 being the origin itself. The cone grows through
    /// walls. Filtering happens only after it is built.
    /// </summary>
    public List<WorldTile> GetTargetsInCone(WorldTile coneOrigin, CompassDirection coneDirection, int iLength, bool bGoesThroughWalls)
    {
      CompassDirection wideningDirection1 = CompassDirection.CD_MAX;
      CompassDirection wideningDirection2 = CompassDirection.CD_MAX;
      List<WorldTile> coneTargetedTiles = new List<WorldTile>();

      // Chooses the two sideways directions each row spreads into. A direction not listed here
      // leaves both at CD_MAX.
      switch (coneDirection)
      {
        case CompassDirection.CD_N:
          {
            wideningDirection1 = CompassDirection.CD_E;
            wideningDirection2 = CompassDirection.CD_W;
            break;
          }
        case CompassDirection.CD_NE:
          {
            wideningDirection1 = CompassDirection.CD_S;
            wideningDirection2 = CompassDirection.CD_W;
            break;
          }
        case CompassDirection.CD_E:
          {
            wideningDirection1 = CompassDirection.CD_N;
            wideningDirection2 = CompassDirection.CD_S;
            break;
          }
        case CompassDirection.CD_SE:
          {
            wideningDirection1 = CompassDirection.CD_N;
            wideningDirection2 = CompassDirection.CD_W;
            break;
          }
        case CompassDirection.CD_S:
          {
            wideningDirection1 = CompassDirection.CD_E;
            wideningDirection2 = CompassDirection.CD_W;
            break;
          }
        case CompassDirection.CD_SW:
          {
            wideningDirection1 = CompassDirection.CD_E;
            wideningDirection2 = CompassDirection.CD_N;
            break;
          }
        case CompassDirection.CD_W:
          {
            wideningDirection1 = CompassDirection.CD_N;
            wideningDirection2 = CompassDirection.CD_S;
            break;
          }
        case CompassDirection.CD_NW:
          {
            wideningDirection1 = CompassDirection.CD_E;
            wideningDirection2 = CompassDirection.CD_S;
            break;
          }
      }

      wgWorldData currentLevel = dmUtilities.theGame.theCurrentLevel;
      for (int i = 0; i < iLength; i++)
      {
        // A missing or clipped center ends the whole cone by pushing i to iLength. Rows already
        // built are kept.
        if (coneOrigin == null || coneOrigin.bClipped)
          i = iLength; // breaks out of loop.
        else
        {
          coneTargetedTiles.Add(coneOrigin);
          WorldTile coneOriginLeft = coneOrigin;
          WorldTile coneOriginRight = coneOrigin;
          bool bLeftUnblocked = true;
          bool bRightUnblocked = true;
          // Each side stops at its first missing or clipped tile, while the other side keeps
          // widening.
          for (int j = 0; j < i; j++)
          {
            if (bLeftUnblocked)
            {
              coneOriginLeft = currentLevel.GetTileNeighbor(coneOriginLeft, wideningDirection1);
              if (coneOriginLeft == null || coneOriginLeft.bClipped)
                bLeftUnblocked = false;
              else
                coneTargetedTiles.Add(coneOriginLeft);
            }
            if (bRightUnblocked)
            {
              coneOriginRight = currentLevel.GetTileNeighbor(coneOriginRight, wideningDirection2);
              if (coneOriginRight == null || coneOriginRight.bClipped)
                bRightUnblocked = false;
              else
                coneTargetedTiles.Add(coneOriginRight);
            }
          }
          // Moves the center one step forward. The next pass checks it for null or clipping before
          // using it.
          coneOrigin = currentLevel.GetTileNeighbor(coneOrigin, coneDirection);
        }
      }
      // This filter reads the bConeGoesThroughWalls field. When that field is false, it drops
      // tiles the hero has no line of sight to and any wall tiles.
      if (!bConeGoesThroughWalls)
      {
        coneTargetedTiles.RemoveAll((WorldTile tile) => { return !tile.bHasHeroLOS; });
        coneTargetedTiles.RemoveAll((WorldTile tile) => { return tile.IsWall(); });
      }
      return coneTargetedTiles;
    }

    /// <summary>
    /// Shifts the center one step from blastOrigin along blastDirection. It then gathers every
    /// existing tile in the (2r+1) by (2r+1) square around that shifted center. Radius 1 gives up
    /// to 9 tiles. Vector components are cast to int before use.
    /// </summary>
    public List<WorldTile> GetTargetsInBlast(LocValue blastOrigin, CompassDirection blastDirection, int iBlastRadius)
    {
      int xCenter = blastOrigin.X + (int)dmUtilities.GetVectorFromCompassDirection(blastDirection).X;
      int yCenter = blastOrigin.Y + (int)dmUtilities.GetVectorFromCompassDirection(blastDirection).Y;
      List<WorldTile> blastTargetedTiles = new List<WorldTile>();
      dmGame theGame = dmUtilities.theGame;
      for (int i = xCenter - iBlastRadius; i <= xCenter + iBlastRadius; i++)
      {
        for (int j = yCenter - iBlastRadius; j <= yCenter + iBlastRadius; j++)
        {
          WorldTile currentTile = theGame.theCurrentLevel.GetTile(i, j);
          if (currentTile != null && !blastTargetedTiles.Contains(currentTile))
            blastTargetedTiles.Add(currentTile);
        }
      }
      return blastTargetedTiles;
    }

		/// <summary>
		/// Returns the tile IDs to highlight for every shape this power enables. The shapes are
		/// added in order: selected tile, ray, burst, cross, cone, blast, line, sweep. Only the ray
		/// step checks for duplicates, so an ID can appear more than once.
		/// </summary>
		public virtual List<int> MarkTargetedArea(dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
		{
			List<int> markedTiles = new List<int>();

			// Allows powers (or dmPowerModifiers) to override the targeting shape function and provide their own!
			if (!String.IsNullOrEmpty(strTargetingShapeFunction))
				typeof(dmSpecialPower).GetMethod(strTargetingShapeFunction).Invoke(this, new object[] { attacker });

      // Identical start and end give no usable direction, so east is used. The world-select chain
      // below may replace this value.
      CompassDirection selectDirection = dmUtilities.GetDirectionFrom(startLocation, endLocation);
      if (startLocation == endLocation)
        selectDirection = CompassDirection.CD_E;
      // the world select actors are drawn backwards from the final location for some reason. Reverse that angle.
      if (headWorldSelectActor != null)
      {
        dmWorldSelectActor actorDrawn = headWorldSelectActor;
        while (actorDrawn.nextWorldSelectActor != null)
          actorDrawn = actorDrawn.nextWorldSelectActor;
        if (actorDrawn.Location == endLocation)
          selectDirection = CompassDirection.CD_E;
        else
          selectDirection = dmUtilities.GetDirectionFrom(actorDrawn.Location, endLocation);
      }

			WorldTile blastOrigin = theGame.theCurrentLevel.GetTile(endLocation);
			// Defaults to the start tile, but a non-null attacker's own tile wins. The cone is
			// drawn from here, not from the selected tile.
			WorldTile heroLocation = theGame.theCurrentLevel.GetTile(startLocation);
      if (attacker != null)
        heroLocation = theGame.theCurrentLevel.GetTile(attacker.Location);

			if (blastOrigin != null)
				markedTiles.Add(blastOrigin.iTileID);

			// Copies the ray tile IDs already computed by the game's targeting icon, rather than
			// tracing the ray here.
			if (iRayLength > 0 && bRayHighlightTargets && theGame.targetingIcon.targetingRay != null) // highlight the ray tiles
			{
				List<int> tilesInRay = theGame.targetingIcon.targetingRay.tilesInRay;
				if (tilesInRay != null)
					foreach (int newTileID in tilesInRay)
						if (!markedTiles.Contains(newTileID))
							markedTiles.Add(newTileID);
			}

			// Unlike GetTargetsInBlast, the burst square is centered on the selected tile itself.
			// Radius 2 covers up to 5x5 = 25 tiles.
			if (iBurstRadius > 0)
			{
				int xCenter = endLocation.X;
				int yCenter = endLocation.Y;

				for (int i = xCenter - iBurstRadius; i <= xCenter + iBurstRadius; i++)
				{
					for (int j = yCenter - iBurstRadius; j <= yCenter + iBurstRadius; j++)
					{
						if (theGame.theCurrentLevel.GetTile(i, j) != null)
							markedTiles.Add(theGame.theCurrentLevel.GetTile(i, j).iTileID);
					}
				}
			}

			if (iCrossSize > 0 && blastOrigin != null)
				foreach (WorldTile currentTile in GetTargetsInCross(blastOrigin, iCrossSize))
					markedTiles.Add(currentTile.iTileID);

			if (GetConeLength() > 0)
				foreach (WorldTile currentTile in GetTargetsInCone(heroLocation, selectDirection, iConeLength, bConeGoesThroughWalls))
					markedTiles.Add(currentTile.iTileID);

			// The blast square sits one step beyond the selected tile along selectDirection.
			if (iBlastRadius > 0)
				foreach (WorldTile currentTile in GetTargetsInBlast(endLocation, selectDirection, iBlastRadius))
					markedTiles.Add(currentTile.iTileID);

			// Runs from the selected tile (step 0) along selectDirection and stops at the first
			// missing tile or wall. Unlike GetTargetsInLine, it does not check objects that block
			// line of sight.
			if (iLineDistance > 0)
			{
				LocValue totalVector = startLocation;
				for (int i = 0; i < iLineDistance; i++)
				{
					totalVector = endLocation + dmUtilities.GetVectorFromCompassDirection(selectDirection) * i;
					if (theGame.theCurrentLevel.GetTile(totalVector) == null || theGame.theCurrentLevel.GetTile(totalVector).IsWall())
						break;
					markedTiles.Add(theGame.theCurrentLevel.GetTile(totalVector).iTileID);
				}
			}

			// Sweeps from the selected tile or the start tile, depending on
			// bSweepFromSelectLocation. Here both side tiles at each step are checked on their
			// own, so a missing left tile does not hide the right one. Range 4 gives offset 2, so
			// up to four side tiles.
			if (iSweepRange > 0)
			{
				int sweepOffset = iSweepRange / 2;
				CompassDirection leftDir = (CompassDirection)(((int)selectDirection + 1) % (int)CompassDirection.CD_MAX);
				CompassDirection rightDir = (CompassDirection)(((int)selectDirection + (int)CompassDirection.CD_MAX - 1) % (int)CompassDirection.CD_MAX);
				LocValue sweepOrigin = (bSweepFromSelectLocation ? endLocation : startLocation);
				LocValue totalVector = sweepOrigin;

				// The front tile is only marked when sweeping from the selected location.
				if (bSweepFromSelectLocation)
				{
					totalVector = sweepOrigin + dmUtilities.GetVectorFromCompassDirection(selectDirection);
					if (theGame.theCurrentLevel.GetTile(totalVector) != null)
						markedTiles.Add(theGame.theCurrentLevel.GetTile(totalVector).iTileID);
				}
				
				for (int i = 1; i <= (sweepOffset); i++)
				{
					totalVector = sweepOrigin + dmUtilities.GetVectorFromCompassDirection(leftDir) * i;
					if (theGame.theCurrentLevel.GetTile(totalVector) != null)
						markedTiles.Add(theGame.theCurrentLevel.GetTile(totalVector).iTileID);
					totalVector = sweepOrigin + dmUtilities.GetVectorFromCompassDirection(rightDir) * i;
					if (theGame.theCurrentLevel.GetTile(totalVector) != null)
						markedTiles.Add(theGame.theCurrentLevel.GetTile(totalVector).iTileID);
				}
			}

			return markedTiles;
		}

		/// <summary>
		/// Each repeat is a fresh archetype copy whose iRepeatOnKill is one lower than this
		/// instance's own value, and it reuses the locations stored by the last launch on this
		/// instance.
		/// </summary>
		public virtual void OnPowerTargetKilled(dmCreature killer, dmCreature victim)
		{
			// The count goes down with each relaunched copy. If a copy's kills reach this method
			// too, a value of 2 gives at most two further launches before a copy holds 0 and
			// stops.
			if (iRepeatOnKill > 0)
			{
				dmSpecialPower newPowerToLaunch = (dmSpecialPower)dmUtilities.theGame.GetNewGenerationDataArchetype(ArchetypeName);
        newPowerToLaunch.iRepeatOnKill = iRepeatOnKill - 1;
				dmUtilities.theGame.AddStringToLog("^1" + killer.Name + "'s bloodlust triggers another attack!^7", null, false);
				newPowerToLaunch.LaunchSpecialPower(killer, storedStartLocation, storedEndLocation, dmUtilities.theGame);
			}
		}

		/// <summary>
		/// Returns whether the launch counts as a success. When a replacement script or an emitter
		/// handles the power, this is true regardless of the power's outcome.
		/// </summary>
		public virtual bool LaunchSpecialPower(dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
		{
			// These stored locations are what OnPowerTargetKilled relaunches with, so they must be
			// set before anything else can end the launch.
			storedStartLocation = startLocation;
			storedEndLocation = endLocation;

			// Starts each launch from the unmodified conjure actor, so a modifier's choice from an
			// earlier launch does not carry over.
			strModifiedConjureActor = strConjureActor; // reset this.
      if (bCauseRage && attacker is dmHero)
        ((dmHero)attacker).BeginRage();

			dmCreature attackerCreature = attacker as dmCreature; // traps can't have powerModifiers, at least for now.
			if (attackerCreature != null)
			{
				bool bExecutePower = true;
				// Every modifier that lists this archetype is applied in order. A later conjure
				// override wins. bExecutePower keeps the result of the last replacement script,
				// and a script reporting success lets the normal power still run.
				foreach (dmPowerModifier powerMod in attackerCreature.GetBattleData().powerModifiers)
				{
					// check if this power modifier interacts with this power.
					if (powerMod.powersIModify != null && powerMod.powersIModify.Contains(ArchetypeName))
					{
						if (!String.IsNullOrEmpty(powerMod.strConjureModifier))
							strModifiedConjureActor = powerMod.strConjureModifier;
						if (!String.IsNullOrEmpty(powerMod.strReplacementScript))
							bExecutePower = RunPowerLaunchScript(powerMod.strReplacementScript, attacker, startLocation, endLocation, theGame);
					}
				}
				// A replacement script that reported failure suppresses the normal power, yet the
				// launch is still reported as true.
				if (!bExecutePower)
					return true;
			}

			if (bTempoUp) // raise tempo means tempo icon goes up, and action is disabled until it resets (when this creature acts).
				attackerCreature.IncreaseTempo();

      // A script function takes over from ExecuteSpecialPower whenever it is named.
      if (strScriptFunctionName != null)
      {
        // if this special power has an emitter to execute, spawn the emitter with the script as a payload. Otherwise, just run the script and default fail/succeed.
        if (strOriginEmitter != null)
        {
          // create emitter with script payload
          dmEmitter newEmitter = theGame.SpawnEmitterFromArchetype(strOriginEmitter);
          // An invalid start location falls back to the attacker's current location for the
          // emitter's spawn point.
          if (!startLocation.IsValid())
            newEmitter.Location = attacker.Location;
          else
            newEmitter.Location = startLocation;
          newEmitter.endLocation = (Vector2)endLocation;
          if (newEmitter.bShouldAnchorToConsumedActor)
            newEmitter.SetAnchorActor((dmActor)attacker.objectConsumingMe);
          else if (newEmitter.bShouldAnchorEffects)
            newEmitter.SetAnchorActor(attacker);
          // The script is carried by the emitter's particles as an attack record, so it runs
          // later. That is why this path returns true without knowing the script's result.
          dmAttackRecord newMissileAR = new dmAttackRecord();
          newMissileAR.SetPayloadToLaunchScriptAndNothingElse(attacker, startLocation, endLocation, strScriptFunctionName);
          newEmitter.SetParticlePayload(newMissileAR);
          return true;
        }
        return RunPowerLaunchScript(strScriptFunctionName, attacker, startLocation, endLocation, theGame);
      }
			return ExecuteSpecialPower(attacker, startLocation, endLocation, theGame);
		}

		/// <summary>
		/// Looks the method up on the runtime type, so subclass methods are found. It is called
		/// with attacker, start and end. Success is read from bScriptSucceeded afterwards, so the
		/// script must set that field.
		/// </summary>
		public bool RunPowerLaunchScript(string scriptToRun, dmActor attacker, LocValue startLocation, LocValue endLocation, dmGame theGame)
		{
			GetType().GetMethod(scriptToRun).Invoke(this, new object[] { attacker, startLocation, endLocation });
			return bScriptSucceeded;
		}

		/// <summary>
		/// A creature invoker is checked against the target's allegiance. Inanimate creatures are
		/// refused unless bDamageInanimates is set. A trap invoker has no allegiance: "no friendly
		/// fire" lets it hit only heroes, and "only friendlies" lets it hit only monsters. Any
		/// other friendly-fire setting accepts every creature.
		/// </summary>
		public bool PowerCanTargetThisObject(dmActor powerInvoker, dmObject target)
		{
			if (powerInvoker is dmCreature)
			{
				dmCreature attacker = (dmCreature)powerInvoker;
				if (target is dmCreature)
				{
					dmCreature defender = (dmCreature)target;
					if (defender.bInanimateObject && !bDamageInanimates)
					  return false;
					if (friendlyFireType == PowerFriendlyFireType.no_friendly_fire)
						return !defender.IsFriendOf(attacker.strMyAllegiance);
					else if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies)
						return defender.IsFriendOf(attacker.strMyAllegiance);
					return true;
				}
			}
			else if (powerInvoker is dmTrap)
			{
				if (target is dmCreature)
				{
					dmCreature defender = (dmCreature)target;
					if (friendlyFireType == PowerFriendlyFireType.no_friendly_fire)
						return defender is dmHero;
					else if (friendlyFireType == PowerFriendlyFireType.only_target_friendlies)
						return defender is dmMonster;
					return true;
				}
			}
			// Targets that are not creatures, and invokers that are neither creatures nor traps,
			// end here and are refused.
			return false;
		}
	}
}
