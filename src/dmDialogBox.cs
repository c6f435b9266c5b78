/*
 * Holds one dialog: its text, its responses and optional per-response data, sprite lists, and the
 * actor the answer goes back to. A dialog is built with one of the constructors and ends through
 * ProcessDialogResponse or OnEscape, which both clear the game's currentDialogBox and dialog mode.
 * A chosen response goes to onReceiveInput if set, otherwise to the instigator, otherwise to the
 * hero. SetCorrectResponse must be called before the answer arrives for the answer to be scored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;

namespace DungeonMans
{
	public class dmDialogBox : dmObject
	{
		public dmActor dialogInstigator;
		public dmActor additionalActor;
		public string strDialogText;
		public string strName;
		public string[] dialogResponses;
		public string[] strAdditionalResponseData;
		public int iNumResponses;
		public bool bUseSmallBox;
		public bool bUseInventoryEquipmentDialogBox;
		public bool bItemShopTransactionDialogBox;
		public List<dmSprite> instigatorSprites;
		public List<dmSprite> responderSprites;
		public bool bUseInstigatorSpriteList;
		public bool bDontReverseSprite;
		public bool bUnpauseIfClosed;
		private bool bHandleCorrectResponse;
		private int iCorrectResponse;
        /// <summary>
        /// When set, this receives every answer in place of the instigator or the hero, and it
        /// receives -1 on escape.
        /// </summary>
        public Action<int, dmDialogBox> onReceiveInput;

		/// <summary>
		/// Creates five empty slots and zero responses; callers fill the slots and set
		/// iNumResponses themselves.
		/// </summary>
		public dmDialogBox()
		{
			this.dialogInstigator = null;
			this.strDialogText = null;
			this.dialogResponses = new string[5];
			this.strAdditionalResponseData = new string[5];
			this.iNumResponses = 0;
			this.instigatorSprites = new List<dmSprite>();
			this.responderSprites = new List<dmSprite>();
		}

		/// <summary>
		/// A message with a single "Ok." response.
		/// </summary>
		public dmDialogBox( dmActor instigator, string strMessage )
		{
			this.dialogInstigator = instigator;
			this.strDialogText = strMessage;
			this.strAdditionalResponseData = new string[1];
			this.dialogResponses = new string[1];
			this.dialogResponses[0] = "Ok.";
			this.iNumResponses = 1;
			this.instigatorSprites = new List<dmSprite>();
			this.responderSprites = new List<dmSprite>();
		}

		/// <summary>
		/// The response count is taken from the array length, and the data array is sized to match.
		/// </summary>
		public dmDialogBox( dmActor instigator, string strMessage, string[] strResponses )
		{
			this.dialogInstigator = instigator;
			this.strDialogText = strMessage;
			this.dialogResponses = strResponses;
			this.iNumResponses = this.dialogResponses.Length;
			this.strAdditionalResponseData = new string[this.iNumResponses];
			this.instigatorSprites = new List<dmSprite>();
			this.responderSprites = new List<dmSprite>();
		}

		public dmDialogBox( dmActor instigator, string strMessage, string[] strResponses, string[] strData )
		{
			this.dialogInstigator = instigator;
			this.strDialogText = strMessage;
			this.dialogResponses = strResponses;
			this.iNumResponses = this.dialogResponses.Length;
			this.strAdditionalResponseData = strData;
			this.instigatorSprites = new List<dmSprite>();
			this.responderSprites = new List<dmSprite>();
		}

		/// <summary>
		/// An answer at or above iNumResponses is ignored and leaves the dialog open. The game's
		/// dialog state is cleared before any handler runs, so a handler can open a new dialog
		/// without it being wiped.
		/// </summary>
		public void ProcessDialogResponse( int iResponseNum, dmGame theGame )
		{
			if ( iResponseNum >= this.iNumResponses )
			{
				return;
			}
			if ( this.bHandleCorrectResponse )
			{
				// Scoring happens once: the flag is cleared, so a later dialog isn't scored unless
				// SetCorrectResponse is called again.
				theGame.bLastDialogWasCorrect = ( iResponseNum == this.iCorrectResponse );
				this.bHandleCorrectResponse = false;
				dmAudio.PlayFX( ( iResponseNum == this.iCorrectResponse ) ? "correct_answer" : "wrong_answer", 0f );
			}
			theGame.currentDialogBox = null;
			theGame.bDialogBoxMode = false;
			if ( this.bUnpauseIfClosed )
			{
				dmUtilities.theGame.gamePhase = GameTurnPhase.RecoverAP;
			}
			if ( this.onReceiveInput != null )
			{
				// The callback ends the handling; neither the instigator nor the hero is told.
				this.onReceiveInput.Invoke( iResponseNum, this );
				return;
			}
			if ( this.dialogInstigator != null )
			{
                this.dialogInstigator.ProcessDialogResponse( iResponseNum, theGame, additionalActor );
			}
			else
			{
				if ( theGame.dungeonMans != null )
				{
					theGame.dungeonMans.ProcessDialogResponse( iResponseNum, theGame, additionalActor );
				}
			}
		}

		public void SetCorrectResponse( int iResponseNum )
		{
			this.iCorrectResponse = iResponseNum;
			this.bHandleCorrectResponse = true;
		}

		/// <summary>
		/// Sends -1 to the callback, then closes the game's dialog only if the callback hasn't
		/// replaced currentDialogBox with another dialog. On close, the hero's dialog reason is
		/// reset.
		/// </summary>
		public void OnEscape()
		{
			if ( this.bUnpauseIfClosed )
			{
				dmUtilities.theGame.gamePhase = GameTurnPhase.RecoverAP;
			}
			dmGame theGame = dmUtilities.theGame;
			dmDialogBox cur = theGame.currentDialogBox;
			if ( this.onReceiveInput != null )
			{
				this.onReceiveInput.Invoke( -1, this );
			}
			if ( cur == theGame.currentDialogBox )
			{
				theGame.currentDialogBox = null;
				theGame.bDialogBoxMode = false;
				if ( theGame.dungeonMans != null )
				{
					theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
				}
			}
		}

		/// <summary>
		/// Shrinks iNumResponses to the first null or empty response. Example: ["Yes", "", "No"]
		/// with a count of 3 gives 1.
		/// </summary>
		public void CleanUpResponses()
		{
			int i = 0;
			while ( i < this.dialogResponses.Length && i < this.iNumResponses )
			{
				if ( string.IsNullOrEmpty( this.dialogResponses[i] ) )
				{
					break;
				}
				i++;
			}
			this.iNumResponses = i;
		}
	}
}
