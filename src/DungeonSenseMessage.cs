/*
 * Delays a log message: each Update lowers iCountDown, and at zero or below it logs strMessage in
 * orange, plays a sound and floats a '?' at theGame.dungeonMans's location.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class DungeonSenseMessage
    {
        public string strMessage;
        public int iCountDown;

        public void Update(dmGame theGame)
        {
            iCountDown--;
            if (iCountDown <= 0)
            {
                theGame.AddStringToLog("^o" + strMessage + "^7");
                dmAudio.PlayFX("ui_reveal");
                theGame.CreateFloatingText("?", false, EvlatroColor.Orange, (Vector2)theGame.dungeonMans.Location, 3.0, 64);
            }
        }
    }
}
