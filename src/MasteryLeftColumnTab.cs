/*
 * Groups masteries under one titled, category-tagged tab with its own position, sprite, banner and
 * selection flag. The owner decides through the ShouldDisplay callback whether the tab is shown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    public class MasteryLeftColumnTab
    {
        //  ===  Public variables  ===  //

        public Vector2 vLoc;
        public dmSprite sprite;
        public bool bSelected;
        public ShouldDisplayDelegate ShouldDisplay;
        public List<dmMastery> containedMasteries;
        public delegate bool ShouldDisplayDelegate();
        public string strMasteryCategory;
        public dmSprite backgroundBannerSprite;
        public string strTitle;

        //  ===  Public helper methods  ===  //

#region __Public Helper Methods__
        public void AddMastery(string strMastery)
        {
            if (this.containedMasteries == null)
            {
                this.containedMasteries = new List<dmMastery>();
            }
            // The list is created on the first add. The name goes through the game's archetype
            // lookup, and the as cast stores null when the result isn't a dmMastery.
            this.containedMasteries.Add( dmUtilities.theGame.GetGameSystemDataArchetype(strMastery) as dmMastery  );
        }
#endregion
    }
}
