namespace DungeonMans
{
	/// <summary>
	/// Something the power tooltip can describe: a sprite, a title, main and flavor text, the
	/// power it stands for and why the hero can't use it right now (empty when it can).
	/// </summary>
	public interface ITooltippable
	{
		dmSprite GetTooltipSprite();
		string GetTooltipTitle();
		string GetTooltipMainText();
		string GetTooltipFlavorText();
		dmSpecialPower GetSpecialPowerFromData();
		string GetErrorStringForUseByHero();
	}
}
