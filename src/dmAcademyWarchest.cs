/*
 * Academy Warchest hands out queued rewards when the hero uses it. If the shared award list holds
 * items, each is tossed onto a nearby tile as a delayed treasure event and the list is emptied;
 * otherwise the chest explains what it is for. Either way a one-response dialog is shown
 * afterwards.
 */
namespace DungeonMans
{
    public class dmAcademyWarchest : dmContainer
    {
        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            // Only the hero can open it; any other actor gets false and sees no dialog.
            if (!(user is dmHero))
            {
                return false;
            }
            dmDialogBox ddb_badstory = new dmDialogBox();
            ddb_badstory.dialogInstigator = this;
            if (dmGazetteer.itemsInAwardChest == null || dmGazetteer.itemsInAwardChest.Count == 0)
            {
                ddb_badstory.strDialogText = "This is the Academy Warchest. When you upgrade the Academy by returning artifacts or books, you will sometimes have rewards for you placed in here. While your Academy upgrades will help future graduates, the items in this chest will help YOU, right now.";
                ddb_badstory.iNumResponses = 1;
                ddb_badstory.dialogResponses[0] = "Then I'd better get to finding more Academy Items!";
            }
            else
            {
                ddb_badstory.strDialogText = "The Academy Warchest overfloweth with rewards for your hard work, rewards which you are more than happy to snap up and place in your backpack.";
                ddb_badstory.iNumResponses = 1;
                ddb_badstory.dialogResponses[0] = "I'll put these to good use!";

                // Each toss starts 0.1 later than the one before, so three items go at 0, 0.1 and
                // 0.2. A separate destination tile is picked for each item.
                float addtime = 0;
                foreach (dmItem i in dmGazetteer.itemsInAwardChest)
                {
                    WorldTile dest = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
                    theGame.PrepareDelayedTreasureEvent(i, this.Location, dest.Location, addtime);
                    addtime += .1f;
                }
                // Cleared only after every toss is scheduled, so the same rewards are not handed
                // out again on the next use.
                dmGazetteer.itemsInAwardChest.Clear();
            }
            theGame.SpawnDialog(ddb_badstory, 0);
            return true;
        }
    }
}
