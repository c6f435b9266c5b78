/*
 * Moves a panel horizontally between a docked X position (vPanelIn) and an extended X position
 * (vPanelOut) at a fixed pixel speed. It is driven by a four-value slide state. The slide methods
 * set a direction and a sliding state, and Update then moves the location each frame until X
 * reaches the target, snapping to it. Update and Draw are virtual; Draw does nothing here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DungeonMans
{
    /////////////////////////////////////////////////////////////

    public class dmUISlidingPanel
    {

        public Vector2 vPanelIn;
        public Vector2 vPanelOut;
        public Vector2 vPanelLocation;
        Vector2 vSlideDirection;
        public int iSlidePXPerSecond;
        public ui_mouseFrame slideButton;
        public SlidingPanelState slideState;
        public int iPanelWide;
        public int iPanelTall;


        public dmUISlidingPanel()
        {
            slideState = SlidingPanelState.panel_in;
            iSlidePXPerSecond = 1600;

            // When the constructor runs, both vectors still hold their default zero, so this test
            // holds and the panel starts at vPanelIn.
            if( vPanelLocation.X <= vPanelIn.X )
            {
                vPanelLocation = vPanelIn;
                slideState = SlidingPanelState.panel_in;
            }
        }

        public virtual void Update( float fFrameTime )
        {
            // update sliding panel
            if( slideState == SlidingPanelState.sliding_in
             || slideState == SlidingPanelState.sliding_out )
            {
                // At 1600 px/s and a 1/60 s frame, the panel moves about 26.7 px along
                // vSlideDirection per frame.
                vPanelLocation += ( fFrameTime * (float)iSlidePXPerSecond * vSlideDirection );

                if( slideState == SlidingPanelState.sliding_in )
                {
                    // Only X is tested, and any overshoot is snapped back to the exact end vector,
                    // Y included.
                    if ( vPanelLocation.X <= vPanelIn.X )
                    {
                        vPanelLocation = vPanelIn;
                        slideState = SlidingPanelState.panel_in;
                    }
                }
                else
                {   if ( vPanelLocation.X >= vPanelOut.X )
                    {
                        vPanelLocation = vPanelOut;
                        slideState = SlidingPanelState.panel_out;
                    }
                }                
            }            
        }


        public virtual void Draw( float fFrameTime )
        {
        }

        /// <summary>
        /// Calling this mid-slide reverses the direction at once, from the current location.
        /// </summary>
        public void ToggleSlideState()
        {
            if( slideState == SlidingPanelState.panel_in
             || slideState == SlidingPanelState.sliding_in )
            {
                vSlideDirection = new Vector2( 1.0f, 0.0f );
                slideState = SlidingPanelState.sliding_out;
            }
            else
            if( slideState == SlidingPanelState.panel_out
             || slideState == SlidingPanelState.sliding_out )
            {
                vSlideDirection = new Vector2( -1.0f, 0.0f ); 
                slideState = SlidingPanelState.sliding_in;
            }
        }

        /// <summary>
        /// Unlike ToggleSlideState, a slide that is already going out keeps going out.
        /// </summary>
        public void OpenAndSlideOut()
        {
            if( slideState != SlidingPanelState.panel_out )
            {
                vSlideDirection = new Vector2( 1.0f, 0.0f );
                slideState = SlidingPanelState.sliding_out;
            }
        }

        public void CloseAndSlideIn()
        {
            if( slideState != SlidingPanelState.panel_in )
            {
                vSlideDirection = new Vector2( -1.0f, 0.0f );
                slideState = SlidingPanelState.sliding_in;
            }
        }
        
        /// <summary>
        /// Only X is reset, and Y keeps its current value. The direction set here is not used while
        /// the state is panel_in, because every slide method sets its own direction first.
        /// </summary>
        public void CloseImmediately()
        {
            slideState = SlidingPanelState.panel_in;
            vSlideDirection = Vector2.One * -1.0f;
            vPanelLocation.X = vPanelIn.X;
        }   
    }
}
