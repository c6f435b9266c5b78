/*
 * Marks a world-map tile as a selection target. Each draw renders the actor's sprite with sort
 * values forced to zero, labels it with iOrderNumber, and adds the tile under it to the game's
 * listWorldTilesInTargetRange. The actor is excluded from saving whether it is created or loaded.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmWorldSelectActor : dmActor
    {
        public dmWorldSelectActor nextWorldSelectActor;
        public bool bShouldShowRay;
        public int iOrderNumber;

        public override void PostCreateCleanup()
        {
            base.PostCreateCleanup();
            bDontSave = true;
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);
            bDontSave = true;
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            sprite.drawSort = 0;

            // The renderer's forced sort value is saved here and restored after drawing, so the
            // zero override applies only to this actor.
            float forcedSortSave = theRenderer.fForcedDrawSortValue;
            theRenderer.fForcedDrawSortValue = 0;

            base.DrawActor(theGame, theRenderer);

            theRenderer.SetActiveFont(theRenderer.fontNyala24);
            Vector2 textPos = GetWorldPosition();
            textPos.X += 0.35f;
            textPos.Y -= 0.5f;
            textPos = theRenderer.GetScreenSpaceFromWorldLocation(textPos);
            theRenderer.DrawString("^l" + iOrderNumber + "^7", textPos, Color.White);
            theRenderer.SetActiveFont(theRenderer.fontNyala18);


            WorldTile tile = theGame.theCurrentLevel.GetTile(Location);
            theGame.listWorldTilesInTargetRange.Add(tile.iTileID);

            theRenderer.fForcedDrawSortValue = forcedSortSave;
        }

        public dmWorldSelectActor()
        {

        }
    }
}
