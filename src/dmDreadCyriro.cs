using System;

namespace DungeonMans
{
    /// <summary>
    /// Dread Cyriro. Killing him does not end him: after his death cinematic he rises again in
    /// his final form (boss_final_cyriro), whose death ends the game.
    /// </summary>
    public class dmDreadCyriro : dmScriptedEventBoss
    {
        /// <summary>
        /// Called when the death cinematic is over: this form leaves the game, the final form takes
        /// its place, already awake, and play resumes.
        /// </summary>
        public void PrepareFinalForm()
        {
            dmGame theGame = dmUtilities.theGame;
            LocValue where = Location;
            RemoveMeFromGame(theGame);

            dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
            if (level != null)
            {
                dmMonster finalForm = level.SpawnCreature(where, "boss_final_cyriro", -1) as dmMonster;
                if (finalForm != null)
                {
                    finalForm.bActivated = true;
                }
            }
            theGame.gamePhase = GameTurnPhase.WaitForHeroAction;
        }
    }
}
