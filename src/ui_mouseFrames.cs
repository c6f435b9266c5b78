/*
 * Defines the clickable screen regions that drive mouse input in the UI, plus a set of fixed
 * layout rectangles. ui_mouseFrame holds a rectangle, a stack level and optional delegates. Input
 * code calls its mouse-down, mouse-up, click and hover hooks, and its Update deactivates the frame
 * when its removal predicates say so and raises a tooltip after a hover. ui_mouseFrame_DragAndDrop
 * adds an IHotbarable payload: pressing on a filled frame and moving off it picks the payload up,
 * and releasing over another frame drops it there. Drops and pickups are routed to paper doll,
 * inventory list, hotbar slot or other spot, checked in that order. ui_scrollButton repeats its
 * onPulse callback while held.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DungeonMans
{
public class inventoryPage
{
	/// <summary>
	/// Rectangles are given as x, y, width and height; the four corners are each 76 by 135, laid
	/// out in two columns and two rows.
	/// </summary>
	public Rectangle topLeftCorner 	= new Rectangle( 0  ,  0, 76, 135);
	public Rectangle topRightCorner = new Rectangle( 76,  0, 76, 135 );
	public Rectangle bottomLeftCorner = new Rectangle( 0  , 135, 76, 135);
	public Rectangle bottomRightCorner = new Rectangle( 76, 135, 76, 135 );
	public Rectangle centerBlock = new Rectangle( 0,  0, 256 , 256 );

	public Rectangle topWall 	= new Rectangle( 0, 412, 434, 43 );
	public Rectangle bottomWall 	= new Rectangle( 0, 457, 434, 55 );
	public Rectangle leftWall 	= new Rectangle( 379, 0, 66, 375 );
	public Rectangle rightWall  = new Rectangle( 445, 0, 66, 375 );
	
	// paperdoll tabs
	public Rectangle smallTab = new Rectangle( 0,383,36,33 );
	public Rectangle bigTabLeft = new Rectangle( 0 ,256,24,49 );
	public Rectangle bigTabMiddle  = new Rectangle( 24 ,256,101,49 );
	public Rectangle bigTabRight  = new Rectangle( 125 ,256,24,49 );


	// paperdoll buttons

	public Rectangle upButtonMouseover 		= new Rectangle( 257,153,19,19 );
	/// <summary>
	/// Each of the four button rectangles is 19 by 19, and they are stacked 20 pixels apart down
	/// one column.
	/// </summary>
	public Rectangle downButtonMouseover 	= new Rectangle( 257,153+20,19,19 );
	public Rectangle upButtonMousedown 		= new Rectangle( 257,153+40,19,19 );
	public Rectangle downButtonMousedown 	= new Rectangle( 257,153+60,19,19 );
	
	public Rectangle bookmarkRect = new Rectangle( 444,376,45,27  );
}

[DebuggerDisplay("ID:{strFrameID} HeldArc:{strHeldArchetypeOrID}")]
public class ui_mouseFrame
{
	/// <summary>
	/// In OnClick, dialog values map to response indexes by subtracting dialog_A: dialog_A gives 0
	/// and dialog_J gives 9, while no_action gives -1 and is ignored.
	/// </summary>
	public enum MAction
	{
		no_action = 0,
		dialog_A,
		dialog_B,
		dialog_C,
		dialog_D,
		dialog_E,
		dialog_F,
		dialog_G,
		dialog_H,
		dialog_I,
		dialog_J,
		max
	};
	
	public delegate object UIActionFunction( ui_mouseFrame frame, int iButton );
	public delegate bool UiFrameRemoveCheck( ui_mouseFrame frame );
	
	
	public Rectangle rect;

	public int stacklevel;           // larger means on top of other frames
	public MAction action_mouseOver; // action to take when mouse is hovering
	public MAction action_mouseDown; // action to take when mouse button is down
	public MAction action_mouseUp;   // action to take when mouse button is released
	public MAction action_mouseClick; // action to take when mouse button is released
	/// <summary>
	/// When set, the next OnMouseUp only clears this flag and skips the handler.
	/// </summary>
	protected bool bIgnoreNextMouseUp = false;

	public dmActor anchorActor;      // (optional) an actor to associate with this frame; useful for screen positions

	/// <summary>
	/// Update deactivates the frame when this returns true, or when RemoveIfFalse returns false.
	/// </summary>
	public UiFrameRemoveCheck RemoveIfTrue;   // (optional) check for this condition to remove the frame.
	public UiFrameRemoveCheck RemoveIfFalse;  // (optional) check for this condition to remove the frame. 

	
	public UIActionFunction funcOnClick;
	public UIActionFunction funcOnMouseDown;
	public UIActionFunction funcOnMouseUp;
	public UIActionFunction funcOnMouseOverStart;
	public UIActionFunction funcOnMouseOverEnd;
	public UIActionFunction funcWhileMousedOver;
	public UIActionFunction funcOnMouseWheel;
	
	public string var1;                  // typically ID Strings, used to build paths for dialog
	public string masteryArchetypeNameForMyPerkOrPower;
	public string pointsSpentInMasteryForMyPerkOrPower;
	public ESlot paperDollSlot;          // this a slot in the hero "paper doll" that can change, dmActor has ESlot.ES_MAX_POSITIONS, so use that as a default.
	
	private bool bActive = true;
	public bool IsActive
	{
		get{ return bActive; }
	}

	public void SetActive( bool b )
	{
		bActive = b;
	}
	
	public string strFrameID = "";   // we may want to tag frames, this per-frame string helps us search for those IDs
	public bool bDrawPowerIcon = false;
	public bool bDrawPerkIcon = false;

	protected float fMouseoverTime = 0;
	protected bool bIsMousedOver = false;

	protected dmGame theGame;
	protected wg2DRenderer theRenderer;
	protected dmInput theInput;
	
	public bool bSpecialUseOnly = false;
	
	
	public bool bDisplayTooltip = false;
	public string specialPowerToMakeIntoTooltip = "";
	
	public bool bInventoryButton = false;  // draws the big chunky buttons like 'Trinkets & Totems' or 'equipment'.
	
	public string strHeldArchetypeOrID = "";
	
	public string itemUniqueIDDuringLoad = "";
	public string consumableArchetypeDuringLoad = "";
	public string powerArchetypeDuringLoad = "";
	public string strSoundOnClick = null;
	
	protected ITooltippable tooltipPayload = null;
	
	public void SetTooltipPayload( ITooltippable newPayload )
	{
		tooltipPayload = newPayload;
	}
	
	public ITooltippable GetTooltipPayload()
	{
		return tooltipPayload;
	}
	
	
	public ui_mouseFrame() {
		theGame = dmUtilities.theGame;
		theRenderer = theGame.theRenderer;
		theInput = theGame.theInput;
		strFrameID = "";

		bActive = false; // we want the next thing handed to us to activate it, so default has to be false.
	}
	
	public virtual void Update( float fFrameTime )
	{
		// The predicates are rechecked on every Update, so a frame added from a Draw call with
		// RemoveIfFalse is shut down as soon as its condition turns false.
		if( RemoveIfFalse != null )
		if( RemoveIfFalse(this) == false )
			bActive = false;
		
		if( RemoveIfTrue != null )
		if( RemoveIfTrue(this)== true )
			bActive = false;
			
		if( bActive == false )
			Deactivate();
		
		// A hidden mouse cancels hovering, which also resets the hover timer and stops the tooltip
		// below.
		if( theInput.IsMouseHidden() )
			bIsMousedOver = false;
		
		if( bIsMousedOver )
		{
			fMouseoverTime+= fFrameTime;
			
			if( funcWhileMousedOver != null )
					funcWhileMousedOver(this,0); // no extra args
		}else{
			// set it to 0
			fMouseoverTime = 0;
		}
		
		// The tooltip is requested on each Update once accumulated hover time passes 0.5, measured
		// in the units of fFrameTime.
		if( bDisplayTooltip )
		if( fMouseoverTime > 0.5f)
		{
			theGame.SetTooltip( this );
		}
	}
	
	/// <summary>
	/// Unlike Clear, this leaves funcWhileMousedOver, funcOnMouseWheel, the removal predicates and
	/// the data strings untouched.
	/// </summary>
	public void Deactivate()
	{
		bActive = false;
		
		funcOnClick = null;
		funcOnMouseDown = null;
		funcOnMouseOverEnd = null;
		funcOnMouseOverStart = null;
		funcOnMouseUp = null;
		bDisplayTooltip = false;
		specialPowerToMakeIntoTooltip = "";
		
		strSoundOnClick = null;
	}
	
	public virtual void DrawDebug()
	{
		Color debugColor = Color.White;
		
		if( this == theGame.theInput.activeMouseFrame)
			debugColor = EvlatroColor.Cyan;
		
		theRenderer.DrawRectangle( rect , debugColor, 2);
		theRenderer.DrawString( strFrameID.ToString() , new Vector2(rect.X +4 , rect.Y +4) , debugColor );
		theRenderer.DrawString( "stack " + this.stacklevel.ToString() , new Vector2(rect.X +4 , rect.Y +24) , debugColor );
	}
	
	public virtual MouseActionState GetDesiredMouseState()
	{
		return MouseActionState.uipointer;
	}
	
	public virtual void OnScrollWheel( int iDelta )
	{
		// Inventory buttons shift the list start by 3 per call and never reach funcOnMouseWheel. A
		// positive delta moves the start back; zero or a negative delta moves it forward.
		if( bInventoryButton )
		{
			if( iDelta >0)
			theGame.iCymeroInvDisplayItemStart -= 3;
			else
			theGame.iCymeroInvDisplayItemStart += 3;
			
			return;
		}
		
		if( funcOnMouseWheel != null )
			funcOnMouseWheel( this, iDelta );
	}
	
	public virtual void OnMouseDown( int iButton )
	{
		if( theGame.bDebugUIFrames )
			theGame.AddStringToLog("^3MDown: " + strFrameID ); 

		// The pressed frame's ID is recorded so that the drag-and-drop subclass can check, when
		// the hover ends, whether this frame was the one pressed.
		theInput.mouseDownFrameID = strFrameID;
		if( funcOnMouseDown != null )
			funcOnMouseDown( this,iButton);

	}
	
	public virtual void OnMouseUp(int iButton )
	{
		if( bIgnoreNextMouseUp ) 
		{
			bIgnoreNextMouseUp = false;
			return;
		}
		if( theGame.bDebugUIFrames )
			theGame.AddStringToLog("^3MUp: " + strFrameID ); 
		
		if( funcOnMouseUp != null )
			funcOnMouseUp( this,iButton);
	}

	public virtual void OnMouseOverStart()
	{
		bIsMousedOver = true;
		// Seeds the hover timer with one frame's time, so the hover counts from its first frame.
		fMouseoverTime += (float)theGame.GameUpdateFrameDeltaTime;
		
		if( funcOnMouseOverStart != null )
			funcOnMouseOverStart( this, 0 );

	}
	
	public virtual void OnMouseOverEnd()
	{
		bIsMousedOver = false;
		fMouseoverTime = 0;
	
		if( funcOnMouseOverEnd != null )
			funcOnMouseOverEnd( this, 0 );
		
		if( bDisplayTooltip )
		{
			theGame.ClearTooltip();
		}
	}
	
	public virtual void OnClick( int iButton )
	{
		if( theGame.bDebugUIFrames )
			theGame.AddStringToLog("^3Click!: " + strFrameID ); 

		if( string.IsNullOrEmpty( strSoundOnClick ) == false )
			dmAudio.PlayUIFX( strSoundOnClick   );
		
		// A click delegate handles the click by itself; the dialog response below runs only for
		// frames without one. Example: action_mouseClick set to dialog_C sends response 2.
		if( funcOnClick != null )
		{
			funcOnClick( this,iButton);
			return;
		}
			
		int iResponse = this.action_mouseClick - MAction.dialog_A;

		if( iResponse >= 0 )
		if( iResponse <  (int)MAction.max )
			theGame.currentDialogBox.ProcessDialogResponse( iResponse, theGame);
	}
	
	public virtual void Clear()
	{
	
		funcOnClick = null;
		funcOnMouseDown = null;
		funcOnMouseOverEnd = null;
		funcOnMouseOverStart = null;
		funcOnMouseUp = null;
		funcWhileMousedOver = null;
		RemoveIfFalse = null;
		RemoveIfTrue = null;
		
		var1 ="";
		masteryArchetypeNameForMyPerkOrPower = "";
		pointsSpentInMasteryForMyPerkOrPower = "";
		paperDollSlot = ESlot.ES_MAX_POSITIONS;
		specialPowerToMakeIntoTooltip = "";
		
		bDrawPerkIcon = false;
		bDrawPowerIcon = false;
		bDisplayTooltip = false;
	}
}


[DebuggerDisplay("ID:{strFrameID} HeldArc:{strHeldArchetypeOrID}")]
public class ui_mouseFrame_DragAndDrop : ui_mouseFrame
{
	/// <summary>
	/// The payload the frame shows and lends to drags. Set it through SetContainedHotbarable so
	/// that iNumHeldItems and the tooltip payload follow.
	/// </summary>
	protected IHotbarable containedHotbarable = null;
	public dmItem containedItem = null;
	
	/// <summary>
	/// -1 means the frame is not a hotbar slot; any other value routes drops and pickups to the
	/// hotbar handlers.
	/// </summary>
	public int iHotbarSlot = -1;
	public dmSprite icon;
	
	public string strDefaultIcon = "";
	public bool bShouldDraw = false;
	
	public bool bIsPaperDollFrame = false;
	public bool bHotbarButtonContainsItem = false;
	
	/// <summary>
	/// -1 until a payload is set; SetContainedHotbarable then stores the display quantity, floored
	/// at 0.
	/// </summary>
	public int iNumHeldItems = -1;
	
	public bool bSpawnButtonsWhenDragged = false;

	public IHotbarable GetContainedHotbarable() { return containedHotbarable; }

	public override void Clear()
	{
		base.Clear();
		containedItem = null;
		strHeldArchetypeOrID = "";
		bHotbarButtonContainsItem = false;
		iNumHeldItems = -1;
		
		// Going through the setter sets iNumHeldItems to 0. The tooltip payload is left as it was,
		// because null is not tippable.
		SetContainedHotbarable( null );
	}
	
	public override void DrawDebug()
	{
		Color debugColor = Color.White;
		
		if( this == theGame.theInput.activeMouseFrame)
			debugColor = EvlatroColor.Cyan;
		

		string debugString = "";
		
		if( containedItem != null)
		{debugString += "CI: " + containedItem.ArchetypeName + " "; }
		
		if( string.IsNullOrEmpty( strHeldArchetypeOrID) == false)
		{debugString += "ArcOrID: " + strHeldArchetypeOrID ; }
		
		// A frame with item or archetype text shows only that text, instead of the base outline
		// and stack label.
		if( string.IsNullOrEmpty( debugString) == false)
		{
		theRenderer.DrawString( debugString , new Vector2(rect.X +4 , rect.Y + 20) , debugColor );
		return;
		}
		
		base.DrawDebug();
	}
	
	public override void Update( float fFrameTime )
	{
		base.Update( fFrameTime );
		
		// An empty frame falls back to strDefaultIcon. icon must already be non-null, since its
		// Name is read first.
		if( containedHotbarable == null )
		{
			if( string.IsNullOrEmpty( strDefaultIcon ) == false )
			if( this.icon.Name != strDefaultIcon )
				this.icon = theRenderer.GetSpriteByName( strDefaultIcon );
		}
		
		
		// Tooltips are on exactly when something is held, overriding any value set elsewhere.
		bDisplayTooltip = (containedHotbarable != null);
	}
	
	public override MouseActionState GetDesiredMouseState()
	{
		// Holding Shift over an identifiable item shows the identify cursor, or the blocked cursor
		// when the hero has no scroll_identify.
		if( theInput.bShiftIsDown)
		if( containedItem != null)
		if( containedItem.CanBeIdentifiedViaClick() )
		{
			if( dmUtilities.theGame.dungeonMans.GetItemInInventoryOfThisArchetype("scroll_identify") != null )
				return MouseActionState.identify;
			else
				return MouseActionState.identify_blocked;
		}
			
		return  MouseActionState.uipointer;
	}
	
	public override void OnMouseDown( int iButton )
	{
		base.OnMouseDown( iButton );
	}
	
	public override void OnMouseUp(int iButton )
	{
		// The base call consumes the ignore flag, so no drop is handled for this release.
		if( bIgnoreNextMouseUp ) 
		{
			base.OnMouseUp( iButton );
			return;
		}
		
		base.OnMouseUp( iButton );
		OnMouseUp2023(iButton);
	}
	
	private void OnMouseUp2023(int iButton)
	{
		IHotbarable draggedHB = theGame.theInput.mouseHeldHotbarable;
		
		// With nothing dragged, the release is a plain mouse-up with no drop.
		if( !(draggedHB is IHotbarable ) )
			return;
		
		// The drop target is picked in priority order, so a frame that is both a paper doll frame
		// and a hotbar slot is treated as paper doll.
		if( bIsPaperDollFrame )
		{
			
			draggedHB.OnDroppedByMouseIntoPaperDoll( this );
			return;
		}

		if( bInventoryButton )
		{
			draggedHB.OnDroppedByMouseIntoInventoryList( this );
			return;
		}
			
		if( iHotbarSlot  > -1 )
		{
			draggedHB.OnDroppedByMouseIntoHotbar( this );
			return;
		}
		
		draggedHB.OnDroppedByMouseIntoOtherDNDSpot( this );
		return;
	}

	public override void OnMouseOverStart()
	{
		base.OnMouseOverStart();

		if( bIsPaperDollFrame )
		{
			theGame.SetFocusToPaperDoll();
			theGame.theRenderer.SetDollPosition( (int)this.paperDollSlot );
		}
		else if( bInventoryButton )
		{
			theGame.SetFocusToInventoryPanel();
		}
		
		if( theGame.bDebugUIFrames )
			theGame.AddStringToLog("^oMOverStart: " + strFrameID ); 

	}
	
	public override void OnMouseOverEnd()
	{
		base.OnMouseOverEnd();

		OnMouseOverEnd2023();
	}

	private void OnMouseOverEnd2023()
	{
		// A pickup starts only when the mouse leaves the frame it was pressed on, the frame holds
		// something and nothing is already held. This is what turns press-and-move-out into a
		// drag.
		if( theInput.mouseDownFrameID != strFrameID)
			return;
					
		if( containedHotbarable == null)
			return;

		if( theGame.theInput.mouseHeldHotbarable != null)
			return;

		if( bIsPaperDollFrame)
		{
			containedHotbarable.OnPickedupByMouseFromPaperDoll( this );
		return;
		}

		if( bInventoryButton)
		{
			containedHotbarable.OnPickedupByMouseFromInventoryList( this );
		return;
		}

		if( iHotbarSlot > -1)
		{
			containedHotbarable.OnPickedupByMouseFromHotbarSlot( this );
		return;
		}

		containedHotbarable.OnPickedupByMouseFromOtherDragAndDropSpot( this );
	}
	
	public override void OnClick( int iButton )
	{
		if( theGame.bDebugUIFrames )
			theGame.AddStringToLog("^oPowerbar Click!: " + strFrameID ); 
			
		if( containedHotbarable==null)
			return;

		// The hotbar handler runs first; the consumable and power steps below run in addition to
		// it.
		theInput.HandleActivationOfHotbarable( containedHotbarable , this);
		
		if( bHotbarButtonContainsItem )
		if( string.IsNullOrEmpty( strHeldArchetypeOrID ) == false )
		{
			// Using a held item is refused with the failure sound while targeting or while
			// choosing an inventory item.
			if( theGame.bTargetingMode || theGame.bSelectInventoryItemForEffectMode )
			{
				dmAudio.PlayUIFX("ui_failure");
				return;
			}
				
			dmItem itemBeingConsumed = theGame.dungeonMans.GetItemInInventoryOfThisArchetype( strHeldArchetypeOrID ); 
			
			// iNumHeldItems is the count cached by the last SetContainedHotbarable; the refresh
			// after use may swap in another pile.
			if( itemBeingConsumed != null)
			if( iNumHeldItems > 0)
			{
			dmConsumable potion = itemBeingConsumed as dmConsumable;
			if ( potion != null)
				{
					theGame.dungeonMans.UseConsumable( potion , theGame , false );
					UpdateHotbarButtonHeldItemQuantity();
					theGame.FillAndSortCurrentInventoryTab();
				}
			}
		}
		
		// Only button 0 tries the held archetype as a hero power. If that succeeds in power-select
		// mode, it also closes the skills menu.
		if( iButton == 0 )
		{
			
			if( string.IsNullOrEmpty( strHeldArchetypeOrID ) == false)
			if( theGame.TryUsingHeroPower( strHeldArchetypeOrID ) )
			if( theGame.bSelectPowerMode )
			{
				dmSkillsAndPowersMenu2023.CloseMenu();
				return;
			}
		}
	}
	
	public int UpdateHotbarButtonHeldItemQuantity() 
	{
		
		// Returns 0 before a hero exists or when the frame is empty.
		if( theGame.bGameNotLoadedYet || theGame.dungeonMans == null )
			return 0;

		if( containedHotbarable == null )
			return 0;
		
		// This local shadows the containedItem field; only the hotbarable payload is consulted
		// here.
		dmItem containedItem = containedHotbarable as dmItem;
		
		// An emptied bulk stack is replaced by another pile of the same archetype from the hero's
		// inventory, if one exists. Otherwise the empty stack stays, and its quantity is returned.
		if( containedItem != null)
			if( containedItem.IsBulkItem() )
			if( containedItem.GetBulkCount() <= 0 )
			{
				// Did the player have another pile of that thing in their backpack?
				dmItem newPileOfThing = theGame.dungeonMans.GetItemInInventoryOfThisArchetype( containedItem.ArchetypeName );
				if( newPileOfThing != null )
				{
					SetContainedHotbarable( newPileOfThing );
				}
			}
				
		return 	containedHotbarable.GetHotbarDisplayQuantity();
	}
	
	private void SwapItemDND()
	{
		dmUtilities.AddStringToLog("^1Old SwapDND called^7 it's fine don't worry.");
	}
	
	public void SetContainedHotbarable( IHotbarable h)
	{
		this.containedHotbarable = h;
		// A null payload or a negative quantity stores 0.
		iNumHeldItems = System.Math.Max( (h==null) ? 0: h.GetHotbarDisplayQuantity(), 0);
		
		var tippable = h as ITooltippable;
		// A null or non-tippable payload leaves the earlier tooltip payload in place.
		if( tippable != null)
		{
		SetTooltipPayload( tippable );	
		}
	}
}


public class ui_scrollButton : ui_mouseFrame
{
	public Rectangle mouseoverRect;
	public Rectangle mousedownRect;
	
	public delegate bool UiFrameScrollButtonDown( ui_mouseFrame frame );
	public UiFrameScrollButtonDown onPulse;
	
	public double dStartHeldDownTimer;  // the amount of time ot 'buffer' before the next pulse starts.
	public double dPulseHeldDownTimer;  // the amount of time between subsequent pulses.
	
	bool bHeldDown = false;
	bool bInPulseMode = false;
	/// <summary>
	/// Starts true, so GetDrawingRect returns mouseoverRect before any hover event arrives.
	/// </summary>
	bool bMousedOver = true;
	
	public Texture2D drawTex;
	
	public override void Update( float fFrameTime )
	{
		base.Update( fFrameTime );

		// Timing: a press pulses at once, pulses resume after 0.5 of held time, and then repeat
		// every 0.08. Example: held for 0.66, it pulses at 0, 0.5, 0.58 and 0.66.
		if( bInPulseMode )
		{
			dPulseHeldDownTimer -= fFrameTime;
			if( dPulseHeldDownTimer <= 0f )
			{
				onPulse(this);
				dPulseHeldDownTimer = 0.08;
			}
		} 
		else if (bHeldDown)
		{
			dStartHeldDownTimer -= fFrameTime;
			
			if( dStartHeldDownTimer <= 0f)
			{
				onPulse(this);
				dPulseHeldDownTimer = 0.08;
				bInPulseMode = true;
			}
		}
	}
	
	public Rectangle GetDrawingRect()
	{
		// Held takes precedence over hovered; neither gives an empty rectangle.
		if( bHeldDown )	
			return	mousedownRect;
		
		if( bMousedOver )
			return mouseoverRect;
			
		return new Rectangle(0,0,0,0);
	}
	
	public override void OnMouseOverStart()
	{
		base.OnMouseOverStart();
		bMousedOver = true;
	}
	
	public override void OnMouseOverEnd()
	{
		base.OnMouseOverEnd();
		bMousedOver = false;
		// Leaving the button stops the repeat even while the mouse button is still down.
		bInPulseMode = false;
		bHeldDown = false;
	}
	
	public override void OnMouseDown( int iButton )
	{
		base.OnMouseDown( iButton );

		bHeldDown = true;
		dStartHeldDownTimer = 0.50;
		dPulseHeldDownTimer = 0.08f;
		
		// onPulse is called without a null check here and in Update, so it must be assigned before
		// the button can be pressed.
		onPulse(this);
	}
	
	public override void OnMouseUp(int iButton )
	{
		base.OnMouseUp( iButton );
		
		bHeldDown = false;
		bInPulseMode = false;
	}
}
}
