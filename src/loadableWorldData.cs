namespace DungeonMans
{
    public class loadableWorldData
    {
        // stuff that can be displayed on the load game page
        public string strWorldName;
        /// <summary>
        /// Hero shown on the load game page next to the world name.
        /// </summary>
        public dmHero activeHero;

        public loadableWorldData() { }
    }
}
