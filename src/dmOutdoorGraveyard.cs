using System;

namespace DungeonMans
{
    /// <summary>
    /// An outdoor graveyard over the crypts. A crypt entered from here keeps the graveyard's
    /// gazetteer id so that its boss clears the graveyard; the renderer gives its tiles their own
    /// variations.
    /// </summary>
    public class dmOutdoorGraveyard : dmOutdoorEncounter
    {
    }
}
