/*
 * Builds a temple boss arena on a dungeon level. The whole level is filled with wall first, then
 * floor is carved around the fixed tile (50,50): a central square, four corridors, a ring and four
 * corner rooms. Spike traps, flame pillars, the boss and four statues are then placed on that
 * floor. The boss must exist before the statues are spawned, because each statue copies
 * bossCreature. Saving is left to the base class, so after a load PostLoadCleanup looks the boss
 * up again from bossID and reapplies the no-wandering-monsters rule.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace DungeonMans
{
    public class dmRoom_TempleBossArena : dmRoom_BossArena
    {
		#region virtualFunctions
		
	    /// <summary>
	    /// base.init runs first, so the flags set here take precedence over anything it assigns.
	    /// </summary>
	    protected override void init()
	    {
		    base.init();
		    this.bRoomHasAmbientLight = true;
		    this.bHasPurpose = true;
		    this.bForbidStairs = true;
		    strClassNameForSaving = "dmRoom_TempleBossArena";
		    bArenaNeedsToLockDoors = true;
		    defaultBossArchetype = "scrobold_berserker";
	    }
		
	    public override TrackListing GetBossTrack()
	    {
		    return TrackListing.boss_02;
	    }
	
	    public override void CreateSpecialRoomType(int iWorldSizeX, int iWorldSizeY, dmDungeonLevel owningLevel)
	    {

		    // Every tile becomes wall first, so only the tiles carved below are walkable.
		    for (int dex = 0; dex < owningLevel.worldTileData.Length; dex++) {
			    owningLevel.ChangeTileToArchetype(dex, TerrainType.TT_WALL);
		    }
		    // Every offset below is relative to this centre, and the layout spans 39 to 61 on each
		    // axis.
		    LocValue cCenter = new LocValue (50,50);		
		    // A 7x7 floor square covering 47..53 on both axes.
		    for (int x = cCenter.X - 3; x <= cCenter.X + 3; x++) {
			    for (int y = cCenter.Y - 3; y <= cCenter.Y + 3; y++){
				    owningLevel.ChangeTileToArchetype(x,y,TerrainType.TT_FLOOR);
			    }
		    }
		    // Four corridors five tiles wide (offsets -2..2) run outward at offsets 4 through 8.
		    // For example, the north arm covers x 48..52 and y 42..46; for the east and west arms,
		    // x is used as the y coordinate.
		    for (int x = cCenter.X - 2; x <= cCenter.X + 2; x++) {
			    for (int j = 4; j <= 8; j++) {
				    owningLevel.ChangeTileToArchetype(x, cCenter.Y + j, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(x, cCenter.Y - j, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(cCenter.X - j, x, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(cCenter.X + j, x, TerrainType.TT_FLOOR);
			    }
		    }
		    // Offsets 7 and 8 on each side, each 17 tiles long (-8..8), join into a square ring
		    // two tiles thick that spans 42..58 and crosses the corridor ends.
		    for (int x = cCenter.X - 8; x <= cCenter.X + 8; x++) {
			    for (int i = 7; i <= 8; i++) {
				    owningLevel.ChangeTileToArchetype(x, cCenter.Y + i, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(x, cCenter.Y - i, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(cCenter.X - i, x, TerrainType.TT_FLOOR);
				    owningLevel.ChangeTileToArchetype(cCenter.X + i, x, TerrainType.TT_FLOOR);
			    }		
		    }

			// The boss stands six tiles west of centre, at (44,50) in the west corridor. It is
			// created here, before the statue loop below reads bossCreature.
			GenerateBoss (owningLevel, new LocValue (cCenter.X - 6, cCenter.Y));
			
		    //generate the 4 edge rectangles
		    Rectangle tempRect = new Rectangle (cCenter.X - 11, cCenter.Y - 11, 5, 5);
		    // The first 5x5 room covers 39..43 on both axes, so it overlaps the ring's north-west
		    // corner at 42..43.
		    TurnRectangleToFloor (tempRect, owningLevel);
		    // Rectangle is a struct, so editing X and Y moves the same box in turn to north-east
		    // (57,39), south-east (57,57) and south-west (39,57); each call receives its own copy.
		    tempRect.X = cCenter.X + 7;
		    TurnRectangleToFloor (tempRect, owningLevel);
		    tempRect.Y = cCenter.Y + 7;
		    TurnRectangleToFloor (tempRect, owningLevel);
		    tempRect.X = cCenter.X - 11;
		    TurnRectangleToFloor (tempRect, owningLevel);
			
			//trap spawning
		    bool onOrOff = true;
		    // Traps sit at offsets 3 and 4 from the centre, across the five-tile corridor width:
		    // offset 3 is the edge of the central square and offset 4 is the first corridor row.
		    // onOrOff flips at the start of each x and between the traps of one j, which mixes the
		    // starting states.
		    for (int x = cCenter.X - 2; x <= cCenter.X + 2; x ++) {
			    onOrOff = !onOrOff;
			    for (int j = 3; j <= 4; j ++) {
				    dmOscillatingTrap myPeg = (dmOscillatingTrap) owningLevel.SpawnActorProp (x, cCenter.Y - j, "trap_oscillating_spike_1rd");
				    myPeg.ForceTrapState(onOrOff,1);
				    onOrOff = !onOrOff;
				    myPeg = (dmOscillatingTrap) owningLevel.SpawnActorProp (x, cCenter.Y + j, "trap_oscillating_spike_1rd");
				    myPeg.ForceTrapState(onOrOff,1);
				    onOrOff = !onOrOff;
				    // For the east and west traps, x serves as the y coordinate, mirroring the
				    // north and south placement.
				    myPeg = (dmOscillatingTrap) owningLevel.SpawnActorProp (cCenter.X + j, x, "trap_oscillating_spike_1rd");
				    myPeg.ForceTrapState(onOrOff,1);
				    onOrOff = !onOrOff;
				    myPeg = (dmOscillatingTrap) owningLevel.SpawnActorProp (cCenter.X - j, x, "trap_oscillating_spike_1rd");
				    myPeg.ForceTrapState(onOrOff,1);
			    }
		    }
            // A second group fills the 2x2 blocks where the ring's bands cross (offsets 7..8 on
            // both axes). It continues from whatever onOrOff value the first group left.
            for (int x = 7; x <= 8; x++)
            {
                for (int j = 7; j <= 8; j++)
                {
                    dmOscillatingTrap myPeg = (dmOscillatingTrap)owningLevel.SpawnActorProp(cCenter.X - x, cCenter.Y - j, "trap_oscillating_spike_1rd");
                    myPeg.ForceTrapState(onOrOff, 1);
                    onOrOff = !onOrOff;
                    myPeg = (dmOscillatingTrap)owningLevel.SpawnActorProp(cCenter.X + x, cCenter.Y - j, "trap_oscillating_spike_1rd");
                    myPeg.ForceTrapState(onOrOff, 1);
                    onOrOff = !onOrOff;
                    myPeg = (dmOscillatingTrap)owningLevel.SpawnActorProp(cCenter.X - x, cCenter.Y + j, "trap_oscillating_spike_1rd");
                    myPeg.ForceTrapState(onOrOff, 1);
                    onOrOff = !onOrOff;
                    myPeg = (dmOscillatingTrap)owningLevel.SpawnActorProp(cCenter.X + x, cCenter.Y + j, "trap_oscillating_spike_1rd");
                    myPeg.ForceTrapState(onOrOff, 1);
                }
                onOrOff = !onOrOff;
            }

		    // Both loops jump from -11 straight to 11 in one step of 22, so statues land only at
		    // (39,39), (61,39), (39,61) and (61,61), the outer corners of the corner rooms.
		    for (int i = -11; i <= 11; i += 22) {
			    for (int j = -11; j <= 11; j += 22) {
				    dmTempleBossStatueMonster status = (dmTempleBossStatueMonster) owningLevel.SpawnActorProp(cCenter.X + i, cCenter.Y + j, "obstacle_temple_boss_statue");
				    // Each statue keeps a reference to the boss created by GenerateBoss above.
				    status.attachedBoss = this.bossCreature;
			    }
		    }
		
		    // The announce trigger spans 0..100 on both axes, which covers every carved tile of
		    // the arena.
		    this.rectBossAnnounceTrigger = new Rectangle(0,0,100,100);

		    dmGateway returnPostGate = (dmGateway)owningLevel.SpawnActorProp (13, 12, "post_boss_portal");
		    returnPostGate.bSendToOverworld = true;

		    // PostLoadCleanup sets this same rule again after a load.
		    owningLevel.WanderingMonsterRules = (EWanderingMonsterRules.never_wandering_monsters_dont_change_this);
	    }
		
		#endregion
		
		#region privateFunctions
		
	    /// <summary>
	    /// Spawns the boss at bossloc and gives it the battle status effect. After
	    /// OnFirstActivation it clears each power's cooldown, then promotes the boss to ultra
	    /// champion and to boss monster. It names it on the level's myGDE, places it on its tile
	    /// and records its id.
	    /// </summary>
	    protected override void GenerateBoss(dmDungeonLevel owningLevel, LocValue bossloc)
		{
			dmGame theGame = dmUtilities.theGame;
			this.bossSpawnLocation = bossloc;
			this.bossCreature = (dmMonster) owningLevel.SpawnCreature(bossloc,
				"boss_temple_dungeon", -1);
			this.bossCreature.AddNewStatusEffect("temple_boss_battle_effect", this.bossCreature);
			this.bossCreature.OnFirstActivation(theGame);
			// This runs after OnFirstActivation, so every special power starts with zero rounds to
			// wait.
			foreach(dmSpecialPower sp in this.bossCreature.specialPowers)
			{
				sp.iCooldownRounds = 0;
			}


			// For example, a dungeonMans.iLevel of 5 promotes the boss at level 6.
			int levelOfBoss = theGame.dungeonMans.iLevel + 1;
		    bossCreature.PromoteToUltraChampion(theGame, false, levelOfBoss, owningLevel);
			
		    owningLevel.myGDE.strNameOfDungeonBoss = "Temple Traplord";
		    owningLevel.myGDE.strArchetypeOfDungeonBoss = "boss_temple_dungeon";
			bossCreature.PromoteToBossMonster (owningLevel, 0);
			bossCreature.iBossTreasureRank = 1;
			owningLevel.AddObjectToTile(this.bossCreature,
				 this.bossCreature.Location.X , this.bossCreature.Location.Y);
			
			// bossID is the link that survives a save; PostLoadCleanup turns it back into
			// bossCreature.
			bossID = bossCreature.m_id;

		}
		
	    /// <summary>
	    /// Right and Bottom are exclusive, so a 5x5 rect at (39,39) fills 39..43 on each axis. A
	    /// flame pillar then goes at the centre tile (41,41).
	    /// </summary>
	    private void TurnRectangleToFloor (Rectangle rect, dmDungeonLevel owningLevel)
	    {
		    for (int x = rect.X; x < rect.Right; x ++) {
			    for (int y = rect.Y; y < rect.Bottom; y ++) {
				    owningLevel.ChangeTileToArchetype(x, y, TerrainType.TT_FLOOR);
			    }
		    }
		    owningLevel.SpawnActorProp (rect.X + 2, rect.Y + 2, "trap_rotating_flame_pillar");
	    }
		
		#endregion
		
		#region readWrite
		
		/// <summary>
		/// This room writes no fields of its own; serialization is the base class's alone.
		/// </summary>
		public override void WriteToBinaryFile (ref BinaryWriter w)
		{
			base.WriteToBinaryFile (ref w);
		}
		
		public override void ReadFromBinaryFile (ref BinaryReader r, dmGame theGame, dmDungeonLevel owningLevel, int roomID)
		{
			base.ReadFromBinaryFile (ref r, theGame, owningLevel, roomID);
		}
		
	    public override void PostLoadCleanup (dmDungeonLevel owningLevel)
	    {
		    base.PostLoadCleanup (owningLevel);
		    // An id of 0 means no boss was recorded, and bossCreature is left as it is.
		    if (bossID != 0) {
			    this.bossCreature =  (dmMonster) dmUtilities.GetGameActorByID(bossID);
		    }
		    owningLevel.WanderingMonsterRules = (EWanderingMonsterRules.never_wandering_monsters_dont_change_this);
	    }
		#endregion
    }
}
