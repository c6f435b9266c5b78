namespace DungeonMans
{
	/// <summary>
	/// One line of an encounter def: the monster archetype and how many of it, as written in the
	/// def (a number or a dice string).
	/// </summary>
	public class dmEncounterElement
	{
		public string monster;
		public string quantity;
	}
}
