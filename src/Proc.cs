/*
 * Parses a comma-separated proc entry into the script to run (lowercased), a float chance and a
 * description, plus optional extra data.
 */
using System;


using Microsoft.Xna.Framework;


namespace DungeonMans
{
    public struct Proc
    {
        public string strScriptToRun;
        public float fChanceToProc;
        public string strProcDescription;
        public string strExtraData;

        public Proc(string s)
        {
            string[] lin = s.Split(new char[] { ',' });
            strScriptToRun = lin[0].ToLowerInvariant();
            fChanceToProc = dmUtilities.GetFloatValue(lin[1]);
            strProcDescription = lin[2];
            // A fourth column is optional; without it the extra data is the empty string, while
            // fewer than three columns throws.
            if (lin.Length > 3)
            {
                strExtraData = lin[3];
            }
            else
            {
                strExtraData = "";
            }
        }

    }

}
