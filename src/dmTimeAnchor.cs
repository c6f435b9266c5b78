/*
 * Marks a creature with a time anchor by showing a translucent coral ghost of it, with an emitter,
 * fixed to this actor. The victim's ID is stored in a script var so that PostLoadCleanup can find
 * the victim and rebuild these effects after a load.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans {
    public class dmTimeAnchor : dmActor {

        public override void PostLoadCleanup(dmGame theGame)
        {
 	        base.PostLoadCleanup(theGame);

            // A missing var reads as 0; if no creature is found under that ID, no effects are
            // rebuilt.
            dmCreature victim = dmUtilities.GetGameActorByID(GetScriptVar_Int("my_anchor_victim")) as dmCreature;
            if (victim!=null) 
                SetParticlesBasedOnOurAnchorVictim(victim);
        }

        public void SetParticlesBasedOnOurAnchorVictim( dmCreature anchorMe )
        {
            // Saved as an int script var, so it is written with the game and can be read back in
            // PostLoadCleanup.
            SetScriptVar_Int("my_anchor_victim",anchorMe.m_id,dmScriptVar.EVarFlags_Action.action_none);
            
            dmGame game = dmUtilities.theGame;
            dmParticleEffect effect = game.SpawnParticleEffectFromArchetype("particle_time_ghost");

            // dmSprite is a struct, so the effect gets a copy of the victim's sprite and the +240
            // shift for heroes moves only the ghost's frame.
            effect.sprite = anchorMe.sprite;
            if (anchorMe is dmHero) {
                effect.sprite.xLoc += 240;
            }
            effect.drawColor = Color.Coral;
            // Alpha 128 of 255 makes the ghost about half transparent.
            effect.drawColor.A = 128;
            effect.SetAnchorActor(this, new Vector2(0, -1));

            dmEmitter emitter = game.SpawnEmitterFromArchetype("emitter_time_anchor");
            // The emitter's particles reuse the ghost's sprite copy, including the hero shift.
            emitter.AssignSpriteToAllParticles(effect.sprite);
            emitter.SetAnchorActor(this);
            emitter.vAnchorOffset = new Vector2(0, -1);
        }

    }
}
