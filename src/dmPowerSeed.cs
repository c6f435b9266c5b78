using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    // power seeds are actors that are planted and then sit and wait, optionally pulsing a special power if the conditions are right
    public class dmPowerSeed : dmUpdateActor
    {
        /// <summary>
        /// Null when nothing planted the seed; the power is then launched with the seed itself as
        /// its source.
        /// </summary>
        public dmActor seedPlanter;
        public dmSpecialPower powerToPulse;
        public bool bPulseEveryRound;   // false means it pulses at the end of every x rounds, then disappears
        public bool bStayActiveForever; // can be true whether pulseEveryRound is true or false. Means that the seed will stay active to be pulsed by something else
        public int iRoundsToPulse;
        public LocValue endLocation;

        // just for load/save:
        private int seedPlanterIDForLoading;
        private string strSpecialPowerForLoading;

        /// <summary>
        /// Registers the seed on its tile and in theGame.activePowerSeeds, so a seed must be
        /// planted only once or it will be listed twice.
        /// </summary>
        public void PlantSeed(dmGame theGame, LocValue plantLocation, LocValue _endLocation, int roundsToPulse, bool pulseEveryRound, bool stayActiveForever, dmSpecialPower power, dmActor sourceActor)
        {
            seedPlanter = sourceActor;
            bPulseEveryRound = pulseEveryRound;
            bStayActiveForever = stayActiveForever;

            Location = plantLocation;
            endLocation = _endLocation;
            iRoundsToPulse = roundsToPulse;
            powerToPulse = power;

			theGame.theCurrentLevel.AddObjectToTile(this, Location.X, Location.Y);
            if (power.strEmitterWhilePlanted != null)
            {
                dmEmitter emitter = theGame.SpawnEmitterFromArchetype(power.strEmitterWhilePlanted);
                emitter.Location = plantLocation;
                anchoredEmitter.Add(emitter);
            }
            else if (power.bShowDangerTile)
            {
                // The danger tile lasts one round longer than the countdown so it is still shown
                // on the round the power fires.
                theGame.SetDangerTile(theGame.theCurrentLevel.GetTile(Location), roundsToPulse + 1, sourceActor);
            }

            theGame.activePowerSeeds.Add(this);
        }

        public override void Update(dmGame theGame)
        {
			// Only the base update runs, and only while the world is paused or delayed; pulsing is
			// driven by EndOfTurnRecovery, not here.
			if (!theGame.bUpdateWorldThisTick || theGame.bWaitingForPlayerToPressEnterOrSpace || theGame.bDelayingUpdate)
			{
				base.Update(theGame);
				return;
			}
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            base.DrawActor(theGame, theRenderer);
            // The countdown number is drawn only for the last four rounds, values 1 to 4.
            if (iRoundsToPulse > 0 && iRoundsToPulse < 5)
            {
                Vector2 centeringValue = GetWorldPosition();
                centeringValue.X += .4f;
                centeringValue.Y += .4f;
                centeringValue = theRenderer.GetScreenSpaceFromWorldLocation(centeringValue);
                // glowEffectTimer * 6.28 is one sine cycle per unit of timer, swinging the text
                // colour between red and dark red.
                Color rColor = Color.Lerp(Color.Red, Color.DarkRed, (float)Math.Sin(glowEffectTimer * 6.28f));

                bool tmpUseForcedDraw = theRenderer.bUseForcedDrawSortValue;
                theRenderer.bUseForcedDrawSortValue = true;
                float tmpForcedDraw = theRenderer.fForcedDrawSortValue;
                // Forces the number to sort in front, then restores the previous sort value and
                // flag so later draws are unaffected.
                theRenderer.fForcedDrawSortValue = .01f;
                theRenderer.DrawString(iRoundsToPulse.ToString(), centeringValue, rColor);
                theRenderer.fForcedDrawSortValue = tmpForcedDraw;
                theRenderer.bUseForcedDrawSortValue = tmpUseForcedDraw;
            }
        }

        /// <summary>
        /// Setting rounds to -1 and clearing the forever flag keeps a later EndOfTurnRecovery from
        /// pulsing it again.
        /// </summary>
        public void ClearAndRemove()
        {
            iRoundsToPulse = -1;
            bStayActiveForever = false;
            RemoveMeFromGame(dmUtilities.theGame);
        }

        public override void RemoveMeFromGame(dmGame theGame)
        {
            theGame.activePowerSeeds.Remove(this);
            base.RemoveMeFromGame(theGame);
        }

        public override void EndOfTurnRecovery()
        {
            dmGame theGame = dmUtilities.theGame;
            // A countdown seed fires only on the round its counter reaches 0; per-round seeds
            // fire every round. A forever seed fires the same way, and is kept afterwards to be
            // pulsed by something else.
            if (bPulseEveryRound || iRoundsToPulse == 0)
            {
                if (seedPlanter != null)
                {
                    // Lets the launched power find the seed that fired it through the planter's
                    // script variable; this link is not saved.
                    seedPlanter.SetScriptVar_Object_WillNotSerialize("last_power_seed", this, dmScriptVar.EVarFlags_Action.action_none);
                    powerToPulse.LaunchSpecialPower(seedPlanter, Location, endLocation, theGame);
                }
                else
                {
                    powerToPulse.LaunchSpecialPower(this, Location, endLocation, theGame);
                }
            }

            // The counter is decremented after the pulse check, so roundsToPulse = 2 fires on the
            // third end of turn, then the seed is removed on that same call. A forever seed counts
            // on below 0 instead, so its countdown fires once.
            if (iRoundsToPulse > 0 || bStayActiveForever)
            {
                iRoundsToPulse--;
            }
            else if (!bStayActiveForever)
            {
                RemoveMeFromGame(theGame);
            }

            base.EndOfTurnRecovery();
        }

        /// <summary>
        /// Fires through the delayed-power queue and leaves the counter at -1; with no planter
        /// nothing is fired at all.
        /// </summary>
        public void ForceExecuteSpecialPowerRightMeow(float fStartDelay)
        {
            dmGame theGame = dmUtilities.theGame;
            // "pulse" the power immediately, ignoring parameters like rounds and whatnot -- and delete the power seed afterward
            if (seedPlanter != null)
            {
                seedPlanter.SetScriptVar_Object_WillNotSerialize("last_power_seed", this, dmScriptVar.EVarFlags_Action.action_none);
                theGame.PrepareDelayedSpecialPower(powerToPulse, seedPlanter as dmCreature, Location, endLocation, fStartDelay);
                theGame.ClearDangerTilesFrom(seedPlanter);
            }
            iRoundsToPulse = -1;
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmPowerSeed");
            // An ID of 0 marks "no planter", which PostLoadCleanup skips.
            if (seedPlanter != null)
            {
                writer.WriteElementString("planter_id", seedPlanter.m_id.ToString());
            }
            else
            {
                writer.WriteElementString("planter_id", "0");
            }
            // The power is saved by archetype name and rebuilt from it on load, so planted
            // emitters are spawned again then.
            writer.WriteElementString("power", powerToPulse.ArchetypeName);
            writer.WriteElementString("pulseeveryround", bPulseEveryRound.ToString().ToLowerInvariant());
            writer.WriteElementString("pulseforever", bStayActiveForever.ToString().ToLowerInvariant());
            writer.WriteElementString("roundstopulse", iRoundsToPulse.ToString().ToLowerInvariant());
            endLocation.WriteToXMLFile(ref writer);

            writer.WriteEndElement();
            base.WriteToSaveGame(writer);
        }

        /// <summary>
        /// Elements are read in the exact order WriteToSaveGame writes them; reordering either side
        /// breaks loading.
        /// </summary>
        public override void ReadFromSaveGame(System.Xml.XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "dmPowerSeed")
            {
                reader.Read();
                seedPlanterIDForLoading = reader.ReadElementContentAsInt();
                strSpecialPowerForLoading = reader.ReadElementContentAsString();
                bPulseEveryRound = reader.ReadElementContentAsBoolean();
                bStayActiveForever = reader.ReadElementContentAsBoolean();
                iRoundsToPulse = reader.ReadElementContentAsInt();
                endLocation.ReadFromXMLFile(reader);

                reader.ReadEndElement();
            }

            // Planter and power can only be resolved once every actor is loaded, so linking waits
            // for PostLoadCleanup.
            bNeedPostLoadCleanup = true;
            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            if (seedPlanterIDForLoading != 0)
            {
                seedPlanter = dmUtilities.GetGameActorByID(seedPlanterIDForLoading);
            }

            if (strSpecialPowerForLoading != null)
            {
                powerToPulse = theGame.GetNewGenerationDataArchetype(strSpecialPowerForLoading) as dmSpecialPower;
                if (powerToPulse.strEmitterWhilePlanted != null)
                {
                    dmEmitter emitter = theGame.SpawnEmitterFromArchetype(powerToPulse.strEmitterWhilePlanted);
                    emitter.Location = Location;
                    anchoredEmitter.Add(emitter);
                }
            }

            // The seed is re-registered here, since the active list is not saved.
            theGame.activePowerSeeds.Add(this);
            base.PostLoadCleanup(theGame);
        }
    }
}
