/*
 * Invisible, temporary camera target that follows its smooth-move path on each update. When its
 * lifespan runs out or the move finishes, it hands camera focus back to the hero and removes
 * itself. A lifespan that is not positive, including the default when SetLifespan is never called,
 * sets no time limit.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans {
    public class dmMovingCameraAnchorActor : dmUpdateActor {

        float fMaxLifespan, fCurrentLifespan;

        public dmMovingCameraAnchorActor() { }

        public void SetLifespan(float f){
            this.fMaxLifespan = f;
            this.fCurrentLifespan = f;
        }

        public override void Update(dmGame theGame) {
            base.Update(theGame);
            UpdateSmoothMovement(theGame.GameUpdateFrameDeltaTime);
            if (fMaxLifespan > 0){
                fCurrentLifespan -= (float)theGame.GameUpdateFrameDeltaTime;
                if (fCurrentLifespan <= 0){
                    theGame.actorCameraFocus = theGame.dungeonMans;
                    RemoveMeFromGame(theGame);
                }
            }
            if (this.DoneSmoothMoving()){
                theGame.actorCameraFocus = theGame.dungeonMans;
                RemoveMeFromGame(theGame);
            }
           
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer) { }

    }
}
