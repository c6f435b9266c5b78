/*
 * Holds one log message with its time and a verbose flag.
 */
using System;

using Microsoft.Xna.Framework;

using Steamworks;

namespace DungeonMans {
    public class logMessageInfo
    {
        public string strMessage;
        public TimeSpan msgTime;
        public bool bVerbose;
    }
}
