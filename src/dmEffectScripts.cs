using System;
using DungeonMans;

namespace RalnoDor
{
    /// <summary>
    /// End-of-turn scripts of status effects (script_onEndOfTurn), found by name with reflection as
    /// public static bool dmscript_name(dmCreature spender, dmStatusEffect effect); returning false
    /// ends the effect. A name without a method here is skipped. The game data names none.
    /// </summary>
    public static class dmEffectScripts
    {
    }
}
