#if TOOL
using System.Windows.Forms;
#endif

namespace DungeonMans
{
	public class dmChickenChromaficationDevice : dmUsableActor
	{
		public override void PostLoadCleanup(dmGame theGame)
		{
			base.PostLoadCleanup(theGame);
			sprite.PlayAnim(strIdleAnimation, theGame.theRenderer);
		}



		public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
		{
			if(encroacher == theGame.dungeonMans)
			{

				dmPetChromificationPanel.OnDeviceUsedByPlayer();

			}
			return false;
		}
	}
}
