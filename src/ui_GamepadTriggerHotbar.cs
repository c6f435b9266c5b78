/*
 * Holds four drag-and-drop buttons laid out in a cross (up, right, down, left) around a screen
 * point. Draw places each button's rect every frame and then hands rendering to the shared skills
 * panel. Buttons get their contents either by archetype string at load time, which PostLoadCleanup
 * later passes to the UI frames, or by direct IHotbarable assignment.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace DungeonMans
{
    /////////////////////////////////////////////////////////////

    public class ui_GamepadTriggerHotbar
    {
        /// <summary>
        /// Always four entries, created in the constructor. From Draw, index 0 is top, 1 right, 2
        /// bottom and 3 left.
        /// </summary>
        ui_mouseFrame_DragAndDrop[] hotBarButtons;                    // buttons


        ///   ///   ///   ///   ///   ///   ///   ///   ///   ///   ///
        // hotbar stuff
        public bool bShouldDraw = false;

        public string hotbarName;

        public ui_GamepadTriggerHotbar( string name )
        {
            hotBarButtons = new ui_mouseFrame_DragAndDrop[4];
            for(int i = 0; i < 4; i++)
            {
                hotBarButtons[i] = new ui_mouseFrame_DragAndDrop();
                hotBarButtons[i].strDefaultIcon = "hotbar_empty";
                // For example, the name "pad" yields the IDs "pad_00" to "pad_03".
                hotBarButtons[i].strFrameID = name+"_0"+i.ToString();
            }

            hotbarName = name;
        }


        /// <summary>
        /// id must lie in 0..3, or the array index throws. An empty slot returns null.
        /// </summary>
        public string GetFaceButtonArchetype(int id)
        {
            ui_mouseFrame_DragAndDrop mf = hotBarButtons[id];
            if( mf == null )
                return null;

            return mf.strHeldArchetypeOrID;
        }

        public void PostLoadCleanup()
        {
            for(int i = 0; i < 4; i++)
            {
                if( hotBarButtons[i] == null )
                    continue;

                dmUtilities.theGame.theUIFrames.PostLoadCleanupIndividualHotbarButton( hotBarButtons[i] );
            }
        }

        public void Clear()
        {
            for(int i = 0; i < 4; i++)
            {
                if( hotBarButtons[i] == null )
                    continue;

                hotBarButtons[i].Clear();

            }
        }

        /// <summary>
        /// No null check is made here, as the constructor fills all four slots.
        /// </summary>
        public void Update( float fFrameTime )
        {
            for(int i = 0; i < 4; i++)
            {
               hotBarButtons[i].Update( fFrameTime );
            }
        }

        public void UpdateItemCountsInHotbars()
        {
            for(int i = 0; i < 4; i++)
            {
                hotBarButtons[i].UpdateHotbarButtonHeldItemQuantity();
            }
        }

        public void Draw( float fFrameTime, Vector2 vScreenPosCenter, int iBoxSize )
        {
            // Integer division rounds odd sizes down. With box 40 and centre (100,100), the
            // top-left corners are (80,40), (120,80), (80,120) and (40,80), which leaves the
            // centre cell (80,80) empty.
            int iHalfSize = iBoxSize / 2;

            hotBarButtons[0].bShouldDraw = true;
            hotBarButtons[0].rect = new Rectangle( (int)vScreenPosCenter.X - (iHalfSize), (int)vScreenPosCenter.Y -(iHalfSize+iBoxSize), iBoxSize, iBoxSize );         

             hotBarButtons[1].bShouldDraw = true;
            hotBarButtons[1].rect = new Rectangle( (int)vScreenPosCenter.X + (iHalfSize), (int)vScreenPosCenter.Y -(iHalfSize), iBoxSize, iBoxSize );

            hotBarButtons[2].bShouldDraw = true;
            hotBarButtons[2].rect = new Rectangle( (int)vScreenPosCenter.X - (iHalfSize), (int)vScreenPosCenter.Y + (iHalfSize), iBoxSize, iBoxSize );            

             hotBarButtons[3].bShouldDraw = true;
            hotBarButtons[3].rect = new Rectangle( (int)vScreenPosCenter.X -(iHalfSize+iBoxSize), (int)vScreenPosCenter.Y - (iHalfSize), iBoxSize, iBoxSize );


            for(int i = 0; i < 4; ++i)
            {
                ui_mouseFrame_DragAndDrop hotbarButton = hotBarButtons[i];

                // The button's top-left corner, set just above, is passed as the draw position.
                dmUtilities.theGame.theUIFrames.skillsAndMasteriesPanel.DrawHotbarButton( new Vector2(hotbarButton.rect.X, hotbarButton.rect.Y), hotbarButton, -1, true, false );
            }
            
        }

        public void ActivateButton( int iBtnIdx )
        {
            hotBarButtons[ iBtnIdx ].OnClick( 0 );
        }

        public void AssignSkillToButtonAtLoadTime( int iBtnIdx, string skill )
        {
            // Only the string is stored here; nothing is resolved at this point.
            hotBarButtons[ iBtnIdx ].powerArchetypeDuringLoad = skill;
        }

        public void AssignHotbarableToButton( int iBtnIdx, IHotbarable skill )
        {
            Game theGame = dmUtilities.theGame;
            hotBarButtons[ iBtnIdx ].SetContainedHotbarable( skill );
        }

    }

}
