/// <summary>
/// Special functionality for Actor classes to use, inspired in one way or another by the 'Actor: You must...' style triggers in MITW.
/// </summary>
namespace DungeonMans
{
    public class dmActorSpecialAction 
    {
        public enum ESpecialActionResult
        {
            failed,
            determined_goal,
            completed_action,
        }


        //-------------------------------------------------------------------------------------------
        
        //--- A template to copy/paste to create new actions
        public static ESpecialActionResult ExampleFunction(dmCreature actionTaker)
        {
            return (ESpecialActionResult.failed);
        }

        //-------------------------------------------------------------------------------------------

        /// <summary>
        /// This is used to get a creature to run toward a given locked-in object, stored in the script variable "must_move_to_object_id".
        /// </summary>
        public static ESpecialActionResult dmscript_must_move_to_object(dmCreature creature)
        {
            int goalID = creature.GetScriptVar_Int("must_move_to_object_id");
            // A negative id marks that no target is locked in; the dead-target branch writes -1
            // for this reason.
            if (goalID < 0)
            {
                return (ESpecialActionResult.failed);
            }

            dmActor goalActor = dmUtilities.GetGameActorByID(goalID);

            dmCreature goalCreature = goalActor as dmCreature;
            if (goalCreature != null)
            {
                if (goalCreature.health <= 0 || goalCreature.bDead)
                {
                    // The lock is cleared only if the dead creature is the current goal; otherwise
                    // the id stays set and this fails again next call.
                    if (goalCreature == creature.goalObject) ///< we're dealing with a dead target, unplug both the target object and the locked-in must move to object
                    {
                        creature.goalObject = null;
                        creature.SetScriptVar_Int("must_move_to_object_id", -1);
                    }

                    // Non-creature targets skip the death check and stay valid.
                    goalActor = null;
                }
            }
            if (goalActor == null)
            {
                return (ESpecialActionResult.failed);
            }

            creature.goalObject = goalActor;
            return (ESpecialActionResult.determined_goal);
        }
    }
}
