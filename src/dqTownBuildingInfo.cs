using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    //we really need an extra class for dragon quest:
    //	  when we pre-build the areas for templates, track what types of buildings we've specified
    //		track what the maximum distance is from the road to the building edge
    //	  i want to leave enough space so we can slide buildings around a little
    public class dmTownBuildingInfo : dmCryptAreaInfo
    {
        /// <summary>
        /// The type comes from the second char of the area data as a single digit, so values above
        /// 9 can't be encoded.
        /// </summary>
        public int buildingType;				    //type = 0 is normal building, type = 1 is church, 2 = cave, 8+ = roadblock
        public int width;//note that as of 8/9/10, we no longer use width and height.  However, templates loaded before then don't support town string layout,
        public int height;//  so width & height are required to spin up a town, but after 8/9/10 we use the size specified in the town_string

        //parse our areadata from a char[] (as passed in from template loading code)
        public override void ParseAreaData(char[] data)
        {
            base.ParseAreaData(data);
            
            //parse out the building type from our data
            buildingType = data[1] - '0';
        }
    }

    public class dmTownLayoutInfo : dmCryptAreaInfo
    {
        //parse our areadata from a char[] (as passed in from template loading code)
        public override void ParseAreaData(char[] data)
        {
            // These layouts keep the raw char array without copying it, and don't call the base
            // parse.
            areaData = data;
        }
    }

    public class dmRoadblockLayoutInfo : dmCryptAreaInfo
    {
        //parse our areadata from a char[] (as passed in from template loading code)
        public override void ParseAreaData(char[] data)
        {
            areaData = data;
        }
    }

    public class dmTowerLayoutInfo : dmCryptAreaInfo
    {
        //parse our areadata from a char[] (as passed in from template loading code)
        public override void ParseAreaData(char[] data)
        {
            areaData = data;
        }
    }

    /// <summary>
    /// this class, dmTownData, will be subclassed from dmDungeonData.  that way, we can specify all the properties
    /// needed to build a town from this .xml archetype data.  it will describe all the sublayouts available (which must 
    /// be in a .str), and how they connect.   it can also describe the minimum width of gaps between streets and such.
    /// </summary>
    public class dmTownData : dmDungeonData
    {
        public string townDimensions; //if we intend to read in this area from a .str file, this string sets what size area it is (redundant, but a sanity check)
		
		public dmTownData(){}

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref strKey, ref strValue))
            {
                strKey = strKey.ToLowerInvariant();

                // The value is lowercased so later checks don't depend on how the def file
                // capitalised it.
                if (strKey == "towndimensions") { townDimensions = strValue.ToLowerInvariant(); }
                
                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            dmTownData _data = (dmTownData)_arc;

            // The field is copied before the base init, matching the order the other classes use.
            townDimensions = _data.townDimensions;
            base.InitFromArchetype(_arc);
        }


    }
}
