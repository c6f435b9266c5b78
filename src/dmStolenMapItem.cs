namespace DungeonMans {
    // Stolen map
    public class dmStolenMapItem : dmItem {
        /// <summary>
        /// Restores the level's stolen map and removes this item, so the pickup itself never puts
        /// the map into an inventory.
        /// </summary>
        public override bool OnPickedUp(dmCreature pickerUpper) {
            dmGame game = dmUtilities.theGame; // use this instead of pickerUpper.game since pickeruppper may be player holder fake creature
            game.theCurrentLevel.RestoreStolenMap();
            game.AddStringToLog("You recovered your stolen map!");

            RemoveMeFromGame(game);
            return false; // dont notify the world. Stolen map doesn't add to weight, allow it to remain in the container.
        }
    }
}
