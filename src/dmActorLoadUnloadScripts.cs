/*
 * Spawn and removal callbacks for one creature type share a count kept in the hero's script
 * variables. Spawning raises the count and registers the creature as a pet. Removal lowers it and
 * unregisters the creature.
 */
namespace DungeonMans
{
    /// <summary>
    /// Callbacks to be executed when actors are just spawned or when they are about to be unloaded.
    /// </summary>
    public class dmActorLoadUnloadScripts
    {

        public static bool on_spawn_piggy_pope(dmActor newActor)
        {
            dmHero lord = dmUtilities.theGame.dungeonMans;
            int popes = lord.GetScriptVar_Int("pig_popes_in_world");
            // Only the first one in the world grants the perk: a count of 0 grants it, then 1 is
            // stored.
            if (popes == 0)
            {
                lord.AssignPerk(dmUtilities.theGame.GetGameSystemDataArchetype("perk_porcine_popeito") as dmPerk);
            }

            ++popes;
            lord.SetScriptVar_Int("pig_popes_in_world", popes);

            lord.RegisterNewPet(newActor as dmCreature);
            return true;
        }

        public static bool on_remove_piggy_pope(dmActor removeActor)
        {
            dmHero lord = dmUtilities.theGame.dungeonMans;
            int popes = lord.GetScriptVar_Int("pig_popes_in_world");

            --popes;
            // Using <= means a count already at zero or below still clears the perk.
            if (popes <= 0)
            {
                lord.RemovePerkAndRecalculateEverything("perk_porcine_popeito");
            }
            lord.SetScriptVar_Int("pig_popes_in_world", popes);

            lord.UnregisterPet(removeActor as dmCreature);

            return true;
        }
    }
}
