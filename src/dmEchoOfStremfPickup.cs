#if TOOL
using System.Windows.Forms;
#endif
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DungeonMans
{
	public class dmEchoOfStremfPickup : dmUpdateActor
	{
		private dmEmitter myEmitter;
		/// <summary>
		/// This flag makes sure that by some weird chance the echo essence isn't gathered multiple times per turn
		/// </summary>
		private bool bGatherAttemptedThisTurn;

		public bool bMarkedForExplosion;

		public void OnCreate()
		{
			dmEmitter newEmitter = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_echo_essence");
			
			newEmitter.Location = this.Location;
			newEmitter.anchorActor = this;
			newEmitter.vAnchorOffset = new Microsoft.Xna.Framework.Vector2( -0.5f, -0.5f );
			myEmitter = newEmitter;
		}
		
		public override bool StandingOn(dmActor stander, dmGame theGame, Vector2 vMoveDirection)
		{
			if(bGatherAttemptedThisTurn)
			{
				return true;
			}
			bGatherAttemptedThisTurn = true;

			if(stander as dmHero != null)
			{
				dmItem item = theGame.SpawnItemFromArchetype("scroll_echo_essence", -1);
				// give this item to the character
                ((dmHero)stander).GiveItemToCharacter(item, 1);

				RemoveMeFromGame(theGame);
			}

			return true;
		}

		public override void Update(dmGame theGame)
		{
			iVerticalOffsetFromBottomOfSprite = -22 + (int)(6.0 * Math.Sin(theGame.dTotalGameSeconds * 6.28f * 0.25) );
			base.Update(theGame);
		}

		public override void EndOfTurnRecovery()
		{
			base.EndOfTurnRecovery();
			bGatherAttemptedThisTurn = false;
		}

		public override void RemoveMeFromGame(dmGame theGame)
		{
			if(myEmitter != null)
			{
				myEmitter.RemoveMeFromGame(theGame);
			}
			base.RemoveMeFromGame(theGame);
		}

		
	}
}
