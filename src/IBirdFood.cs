namespace DungeonMans
{
	/// <summary>
	/// Something a pet bird can be fed: a bird egg or a monster steak. Each tells how it shifts the
	/// bird's stat axes, which power gene it carries and how many champion points it gives.
	/// </summary>
	public interface IBirdFood
	{
		int GetAdjustmentForBirdStat(EBirdStatAxis axis);
		string GetPowerGene();
		int GetChampionPoints();
	}
}
