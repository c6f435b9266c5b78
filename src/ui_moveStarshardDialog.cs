/*
 * Modal dialog for moving a counted stack of one item between the hero and another actor. It has
 * two forms: the starshard orb form (AssignOrb) and the give-to-NPC form (InitForGiveItemsToNPC).
 * Each init method loads the item, snapshots both quantities and binds the left, right and commit
 * delegates, so one of them must run before Draw or HandleInput. Draw rebuilds the mouse frames
 * every frame, while HandleInput reads the executed actions. Both send arrow input through the
 * same bound delegates, and an optional confirm step sits between Enter/Close and the commit.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System;

namespace DungeonMans
{
	public class ui_moveStarShardDialog
	{
		private enum StarShardDialogState
		{
			moveshards,
			confirm
		}
		//---COMMON START
		dmGame theGame;
		dmStarshardOrb activeOrb;
		wg2DRenderer tr;
		dmSprite swordSprite;
		StarShardDialogState pstate;
        public int iShardsBeingHeld;
		public int	iMaxShards;
		/// <summary>
		/// Set to 16 when a move succeeds and reduced by one per Draw; it lifts the arrow text so
		/// it visibly bounces.
		/// </summary>
		int			iLeftBounce;
		int			iRightBounce;
		/// <summary>
		/// In the confirm state, 0 selects "Yes!" and 1 selects "Go back.".
		/// </summary>
		int			iSelectionIdx;
        public Rectangle rectMoveLeft;
        public Rectangle rectMoveRight;

		/// <summary>
		/// When true, Enter or Close opens the confirm step instead of committing at once.
		/// </summary>
		public bool bRequireConfirm;
		public Action actionOnConfirm;
		//---COMMON END

		//---EXCHANGE
		dmHero giverHero;
		dmActor takerActor;
		
		dmItem arcGiveItem;
		dmSprite exchangeItemSprite;
		/// <summary>
		/// Start values are snapshots taken at setup; current values change with every move and are
		/// written back only on commit.
		/// </summary>
		int giverStartQuantity;
		int giverCurrentQuantity;
		
		public int takerCurrentQuantity;
		public int takerStartQuantity;
		/// <summary>
		/// When true, the taker's count can never fall below takerStartQuantity, so items can only
		/// be given.
		/// </summary>
		public bool bNoTakeOnlyGive;

		/// <summary>
		/// Zero or less means there is no upper limit on the taker's count.
		/// </summary>
		public int maximumGiveAmount;

		//---

		public string infoString;
		Func<bool> funcLeftInput;
		Func<bool> funcRightInput;
		Func<bool> funcOnCommit;

		public ui_moveStarShardDialog()
		{
			theGame = dmUtilities.theGame;
		}


		/// <summary>
		/// The actor must be a dmStarshardOrb for the cast. bNoTakeOnlyGive is false here, so
		/// takerStartQuantity, which this path never sets, is never consulted.
		/// </summary>
		public void AssignOrb(dmActor orb)
		{
			activeOrb = (dmStarshardOrb)orb;
			swordSprite = theGame.theRenderer.GetSpriteByName("ui_sword");
			giverHero = theGame.dungeonMans;
			takerActor = orb;
			SetUpExchangeItem("academyitem_star_shard");
			maximumGiveAmount = activeOrb.GetMaxShards();
			takerCurrentQuantity = activeOrb.GetContainedShards();
			infoString = "Transfer ^oRadiant Starshards^7";


            funcLeftInput = new Func<bool>(DecreaseGiveCount);
			funcRightInput = new Func<bool>(IncreaseGiveCount);
			funcOnCommit = new Func<bool>(CommitShardExchange);

            bNoTakeOnlyGive = false;
        }

		/// <summary>
		/// By default bAllowTake is false, which blocks taking back beyond the starting amount.
		/// </summary>
		public void InitForGiveItemsToNPC(dmActor giveToNPC, string strItemArchetype, int startAmount, int maxAmount, bool bAllowTake = false)
		{
			theGame = dmUtilities.theGame;
			giverHero = theGame.dungeonMans;
			takerActor = giveToNPC;
			swordSprite = theGame.theRenderer.GetSpriteByName("ui_sword");

			SetUpExchangeItem(strItemArchetype);

			takerCurrentQuantity = startAmount;
			takerStartQuantity = takerCurrentQuantity;
			maximumGiveAmount = maxAmount;

			funcLeftInput = new Func<bool>(DecreaseGiveCount);
			funcRightInput = new Func<bool>(IncreaseGiveCount);
			funcOnCommit = new Func<bool>(CommitItemExchange);
			infoString = "How many?";
            bNoTakeOnlyGive = !bAllowTake;
        }

        /// <summary>
        /// Throws if the archetype is unknown; otherwise it records the hero's current stock as the
        /// giver's start and current count.
        /// </summary>
        void SetUpExchangeItem(string itemArc)
        {
            arcGiveItem = theGame.GetItemArchetype(itemArc);
			if(arcGiveItem==null)
            {
				throw new Exception("Tried to give " + itemArc + " to some NPC and that item isn't even real.");
            }

            exchangeItemSprite = theGame.theRenderer.GetSpriteByName(arcGiveItem.spriteName);
			giverStartQuantity = giverHero.GetItemQuantity(itemArc);
			giverCurrentQuantity = giverStartQuantity;
		}

		/// <summary>
		/// Moves one item from giver to taker. Example: giver 3, taker 5, max 6 becomes 2 and 6,
		/// and the next call returns false.
		/// </summary>
		public bool IncreaseGiveCount()
		{
			if (giverCurrentQuantity == 0)
			{
				return false;
			}
			if (takerCurrentQuantity >= maximumGiveAmount && maximumGiveAmount>0)
			{
				return false;
			}
			giverCurrentQuantity--;
			takerCurrentQuantity++;


			
			return true;
		}

		/// <summary>
		/// Moves one item back to the giver; refused at zero, or at the starting amount when taking
		/// is disallowed.
		/// </summary>
		public bool DecreaseGiveCount()
		{
			if (takerCurrentQuantity == 0)
			{
				return false;
			}
            if (bNoTakeOnlyGive && takerCurrentQuantity <= takerStartQuantity)
            {
                return false;
            }
			giverCurrentQuantity++;
			takerCurrentQuantity--;
			return true;
		}


		/// <summary>
		/// Writes the hero's new count, then reports the net change to both sides. Example: start
		/// 2, final 5 gives diff 3; with taking allowed, diff can be negative.
		/// </summary>
		public bool CommitItemExchange()
		{
			giverHero.SetItemQuantity(arcGiveItem.ArchetypeName, giverCurrentQuantity);
			theGame.TurnOffAllDialogModes();
			dmAudio.PlayFX("ui_confirm", 0f);
            int diff = takerCurrentQuantity - takerStartQuantity;
            giverHero.UI_FinishGivingItemsTo(takerActor, arcGiveItem.ArchetypeName, diff);
            takerActor.UI_ReceiveItemsFrom(giverHero, arcGiveItem.ArchetypeName, diff);
            arcGiveItem = null;
			pstate = StarShardDialogState.moveshards;
			return true;
		}

		/// <summary>
		/// Quantities are written only by the commit methods, so cancelling simply drops the
		/// pending counts.
		/// </summary>
		public void CancelItemExchange()
		{
            
            arcGiveItem = null;
			theGame.TurnOffAllDialogModes();
		}

		/// <summary>
		/// Frames are re-added on every draw, and each one's RemoveIfFalse ties its lifetime to
		/// bMoveShardsMode.
		/// </summary>
		public void Draw()
		{
			tr = theGame.theRenderer;
			dmUIMouseFrameManager mgr = theGame.theUIFrames;
			ui_mouseFrame tfexit;
			tfexit = mgr.AddFrame(0, 0, (int)tr.fWindowXSize, (int)tr.fWindowYSize, 0, "armory_backdrop");
			tfexit.RemoveIfFalse = delegate(ui_mouseFrame f) { return theGame.bMoveShardsMode; };

			tr.BeginSpriteBatch();
			tr.bForceDropShadows = true;
			tr.DimScreen();
			// A box of 16 by 8 tiles at 32 pixels is 512 by 256, centred; a 1280 by 720 window
			// puts its corner at (384, 232).
			int iBoxW = 16;
			int iBoxH = 8;
			int iIsoWidth = iBoxW * 32;
			int iIsoHeight = iBoxH * 32;

			Rectangle rectBigBox = new Rectangle((int)(tr.fWindowXSize *0.5f) - ((iIsoWidth)/2), (int)(tr.fWindowYSize * 0.5f) - (iIsoHeight / 2), iIsoWidth, iIsoHeight);

			tr.DrawParchmentBox(rectBigBox.Left, rectBigBox.Top, iBoxW, iBoxH);

			tr.SetActiveFont(tr.fontNyala24);
            tr.DrawSpriteToScreenCoordinates(giverHero.sprite, rectBigBox.Left + 16, rectBigBox.Top + 4, 80, 128, true);
			tr.DrawSpriteToScreenCoordinates(takerActor.sprite, rectBigBox.Right - 24-64, rectBigBox.Top + 4, takerActor.sprite.Width,takerActor.sprite.Height, false);
			tr.DrawStringCentered(infoString, new Vector2(rectBigBox.Center.X, rectBigBox.Top + 24), Color.White, -1);
			tr.DrawSpriteToScreenCoordinates(exchangeItemSprite, rectBigBox.Center.X - 32, rectBigBox.Top + 48, 64,64, false);

			

			tr.DrawDividingLineHorizontal(rectBigBox.Top + 128, rectBigBox.Left + 24, rectBigBox.Right - 24);
			int iBottomBoxTop = rectBigBox.Top + 130;

			tr.SetActiveFont(tr.fontNyala48);
			tr.DrawStringCentered(giverCurrentQuantity.ToString(), new Vector2(rectBigBox.Left + 46, iBottomBoxTop + 20), Color.White, -1);
            tr.DrawStringCentered(takerCurrentQuantity.ToString(), new Vector2(rectBigBox.Right - 64, iBottomBoxTop + 20), Color.White, -1);
            tr.DrawString("<-", new Vector2(rectBigBox.Left + 128, iBottomBoxTop +20 + iLeftBounce), Color.White);
			tr.DrawString("->", new Vector2(rectBigBox.Right - (32+96+34), iBottomBoxTop+20 + iRightBounce), Color.White);
			if(iLeftBounce > 0)
			{
				iLeftBounce--;
			}
			if (iRightBounce > 0)
			{
				iRightBounce--;
			}

			// Clicks in the left or right part of the lower panel, excluding 32 pixels either side
			// of centre, act as the arrow keys.
			rectMoveLeft = new Rectangle(rectBigBox.Left, iBottomBoxTop, (rectBigBox.Center.X - 32) - rectBigBox.Left,(rectBigBox.Bottom - iBottomBoxTop));
			rectMoveRight = new Rectangle((rectBigBox.Center.X + 32), iBottomBoxTop, rectBigBox.Right - (rectBigBox.Center.X + 32), (rectBigBox.Bottom - iBottomBoxTop));

			ui_mouseFrame moveLeftFrame = mgr.AddFrame(rectMoveLeft, 10, "shard_move_left", false);
			moveLeftFrame.RemoveIfFalse = delegate(ui_mouseFrame f) { return theGame.bMoveShardsMode; };
			moveLeftFrame.funcOnClick = delegate(ui_mouseFrame f, int b) { return OnClickLeftMoveBox(); };

			ui_mouseFrame moveRightFrame = mgr.AddFrame(rectMoveRight, 10, "shard_move_right", false);
			moveRightFrame.RemoveIfFalse = delegate (ui_mouseFrame f) { return theGame.bMoveShardsMode; };
			moveRightFrame.funcOnClick = delegate (ui_mouseFrame f, int b) { return OnClickRightMoveBox(); };

			tr.DrawBackButton(rectBigBox.Right - 32, rectBigBox.Top - 32, 11, delegate(ui_mouseFrame f) { return theGame.bMoveShardsMode; }, false);

			if (pstate == StarShardDialogState.confirm)
			{
				DrawConfirmDialog(tr);
			}




			tr.SetActiveFont(tr.fontNyala18);
			tr.EndSpriteBatch();
		}

		/// <summary>
		/// Plays a different sound for a refused move; the bounce starts only on success.
		/// </summary>
		bool OnClickLeftMoveBox()
		{
			if(funcLeftInput())
			{
				dmAudio.PlayUIFX("ui_decrease_02");
				iLeftBounce = 16;
				return true;
			}
			
			dmAudio.PlayUIFX("ui_back_02");

			return false;
			
		}

		bool OnClickRightMoveBox()
		{
			if (funcRightInput())
			{
				dmAudio.PlayUIFX("ui_increase_02");
				iRightBounce = 16;
				return true;
			}

			dmAudio.PlayUIFX("ui_back_02");

			return false;
			
		}


		/// <summary>
		/// The sine completes one cycle per game second, making the sword cursor sway 8 pixels
		/// beside the selected option at fixed screen coordinates.
		/// </summary>
		void DrawConfirmDialog(wg2DRenderer tr)
		{
			float fSin = (float)Math.Sin(theGame.dTotalGameSeconds * 6.28f);
			tr.currentLineDrawColor = Color.White;
			tr.DimScreen();
			Vector2 xy = new Vector2(444, 256);
			tr.DrawParchmentBox((int)xy.X,	(int)xy.Y, 20, 4);
			xy.Y += 16;
			xy.X += 20;
			tr.SetActiveFont(tr.fontNyala30);
			tr.DrawWordWrappedString("Confirm Transfer?", xy, 960, false);
			tr.SetActiveFont(tr.fontNyala30);
			xy.X += 100; xy.Y += 60;
			if (iSelectionIdx == 0)
			{
				tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(xy.X - 80 + (int)((fSin) * 8)), (int)xy.Y, 64, 20, false);
			}
			tr.DrawString("Yes!", xy, Color.White);
			xy.X += 300;
			if (iSelectionIdx == 1)
			{
				tr.DrawSpriteToScreenCoordinates(swordSprite, (int)(xy.X + 110 + (int)((fSin) * 8)), (int)xy.Y, 64, 20, true);
			}
			tr.DrawString("Go back.", xy, Color.White);
		}


		/// <summary>
		/// Ends the dialog by clearing bMoveShardsMode directly, unlike CommitItemExchange, which
		/// calls TurnOffAllDialogModes.
		/// </summary>
		public bool CommitShardExchange()
		{
            
            // Look on the hero and adjust the number of shards they are carrying

            theGame.dungeonMans.SetItemQuantity("academyitem_star_shard", giverCurrentQuantity);
            activeOrb.CommitNewShardValue(takerCurrentQuantity);
			dmAudio.PlayFX("ui_confirm", 0f);
			pstate = StarShardDialogState.moveshards;
			theGame.bMoveShardsMode = false;
			return true;
		}
		

		/// <summary>
		/// In the move state only one action is handled per call, with Right taking precedence over
		/// Left and both over Close/Enter.
		/// </summary>
		public void HandleInput()
		{


			List<ActionButton> inputlist = theGame.theInput.ExecutedActions;
			if (pstate == StarShardDialogState.moveshards)
			{

				if (inputlist.Contains(ActionButton.Right))
				{
					OnClickRightMoveBox();
				}
				else if (inputlist.Contains(ActionButton.Left))
				{
					OnClickLeftMoveBox();
				}
				else if (inputlist.Contains(ActionButton.Close) || inputlist.Contains(ActionButton.Enter))
				{
					if(bRequireConfirm)
					{
						// Confirmation opens with "Go back." selected, so a second Enter press
						// returns without committing.
						iSelectionIdx = 1;
						pstate = StarShardDialogState.confirm;
					}
					else
					{
						funcOnCommit();
					}
				}

				if (iSelectionIdx < 0)
				{
					iSelectionIdx = 0;
				}
				if (iSelectionIdx >= 4)
				{
					iSelectionIdx = 3;
				}
			}
			else if (pstate == StarShardDialogState.confirm)
			{
				if (inputlist.Contains(ActionButton.Left))
				{
					iSelectionIdx = 0;
				}
				else if (inputlist.Contains(ActionButton.Right))
				{
					iSelectionIdx = 1;
				}
				else if (inputlist.Contains(ActionButton.Close))
				{
					// Close leaves the confirm step without committing; the pending counts are
					// kept.
					pstate = StarShardDialogState.moveshards;
				}
				else if (inputlist.Contains(ActionButton.Enter))
				{
					if (iSelectionIdx == 0)
					{
						funcOnCommit();
					}
					else
					{
						pstate = StarShardDialogState.moveshards;
					}
				}
			}
		}
	}
}
