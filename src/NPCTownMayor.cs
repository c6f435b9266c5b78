using System;

namespace DungeonMans
{
    /// <summary>
    /// The mayor who stands by a town's fountain; he knows which town he serves.
    /// </summary>
    public class NPCTownMayor : dmTownsmans
    {
        public GazetteerTownEntry myTown;
        public string strTownName;
    }
}
