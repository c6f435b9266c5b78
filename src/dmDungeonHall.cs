namespace DungeonMans
{
    public class dmDungeonHall : dmObject
    {
        public dmDungeonHall() : base()
        {
        }
        public LocValue NWCorner;						// North West corner of the hall.
        public LocValue SECorner;						// South East corner of the hall.
    }
}
