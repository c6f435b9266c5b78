/*
 * A page heading record holding a display name, description, screen rectangle and page ID; the
 * constructor reuses the name as the ID and starts with an all-zero rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DungeonMans
{
    public struct P2L_PageHeading
    {
        public string strDisplayName;
        public string strDescription;
        public Rectangle rectPosition;
        public string strPageID;

        public P2L_PageHeading(string name, string desc)
        {
            strDisplayName = name;
            strDescription = desc;
            strPageID = name;
            rectPosition = new Rectangle(0, 0, 0, 0);
        }
    }
}
