#if WINDOWS || XBOX
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using System.Windows.Forms;
using Steamworks;
using System.IO;
using System.Net;
using System.Threading;

namespace DungeonMans
{
    public class dmRay : dmObject
    {
        public List<int> tilesInRay;
        public int iMaxBounces;
        public string strRayHandle;

        public int rayBlockingInfo;
        private LocValue rayOrigin;
        private LocValue rayDest;

        public override void InitFromArchetype(dmObject _arc)
        {
            base.InitFromArchetype(_arc);
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            base.BuildFromEntityDef(def);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmRay");
 
            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmRay")
            {
                reader.Read();

                    reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public Vector2[] targetingDrawPoints;
        private int targetingDrawIndex;
        private int targetingDrawMax;
        public List<dmVertex_QuadBeam> quadTargetingBeams;

        public void CopyFrom(dmRay other)
        {
            tilesInRay = new List<int>();
            dmUtilities.AddAllItemsFrom<int>(tilesInRay, other.tilesInRay);
            iMaxBounces = other.iMaxBounces;
            rayOrigin = other.rayOrigin;
            rayDest = other.rayDest;
            targetingDrawIndex = other.targetingDrawIndex;
            targetingDrawMax = other.targetingDrawMax;
            targetingDrawPoints = new Vector2[targetingDrawMax];
            for (int pointCopyIndex = 0; pointCopyIndex < other.targetingDrawMax; pointCopyIndex++)
                targetingDrawPoints[pointCopyIndex] = other.targetingDrawPoints[pointCopyIndex];

            rayBlockingInfo = other.rayBlockingInfo;
        }

        public List<int> CalculateTilesInRay(LocValue origin, LocValue dest, int maxDistance, int _iMaxBounces, bool bOnlyStopForWalls = false, bool drawGuideTarget = false, List<List<int>> optional_listsOfTilesSortedByBounce = null)
        {
            if (origin == rayOrigin && dest == rayDest)
                return tilesInRay;

            rayOrigin = origin;
            rayDest = dest;

            dmGame theGame = dmUtilities.theGame;
            wgWorldData currentLevel = theGame.theCurrentLevel;
            List<int> rayTiles = new List<int>();

            // clear quads, initialize
            if(quadTargetingBeams != null)
            {
                foreach (var qb in quadTargetingBeams)
                {
                    qb.lifespan = qb.maxLifespan;
                    qb.RemoveMeFromGame(theGame);
                }
            }
            quadTargetingBeams = new List<dmVertex_QuadBeam>();

            if(origin == dest)
            {
                rayTiles.Add(currentLevel.GetTile(origin).iTileID);
                tilesInRay = new List<int>();
                dmUtilities.AddAllItemsFrom<int>(tilesInRay, rayTiles);
                if (optional_listsOfTilesSortedByBounce != null)
                    optional_listsOfTilesSortedByBounce.Add(rayTiles);

                return rayTiles;
            }
           
            targetingDrawMax = _iMaxBounces + 2;
            targetingDrawPoints = new Vector2[targetingDrawMax];
            targetingDrawIndex = 1;
            int iBounceCount = 0;
            Vector2 rayDir = (Vector2)(dest - origin);
            rayDir.Normalize();

            Vector2 blockedLoc = new Vector2(0, 0);
            Vector2 lastGoodLoc = new Vector2(0, 0);
            Vector2 fOrigin = (Vector2)origin;
            fOrigin.X += 0.5f;
            fOrigin.Y += 0.5f;

            targetingDrawPoints[0] = fOrigin;
            bool bInfiniteRange = false;
            if (maxDistance < 0)
                bInfiniteRange = true;

            while (iBounceCount <= _iMaxBounces && (bInfiniteRange || maxDistance > 0))
            {
                List<int> tilesIdThisBounce = GetTilesInRay(fOrigin, rayDir, maxDistance, ref blockedLoc, ref lastGoodLoc);

                // first, subtract the number of tiles this bounce for this ray's max distance.
                maxDistance -= tilesIdThisBounce.Count;

                // Then, push the last good location to the targeting points so we can draw it or initialize ourselves.
                targetingDrawPoints[targetingDrawIndex] = lastGoodLoc;
                ++targetingDrawIndex;

                if (blockedLoc != Vector2.Zero)
                {
                    fOrigin = lastGoodLoc;

                    WorldTile checkTile = currentLevel.GetTile((LocValue)lastGoodLoc);
                    if (checkTile != null)
                    {
                        WorldTile xChangedTile = currentLevel.GetTile((int)(lastGoodLoc.X + (rayDir.X > 0 ? 0.2f : -0.2f)), (int)lastGoodLoc.Y);
                        WorldTile yChangedTile = currentLevel.GetTile((int)lastGoodLoc.X, (int)(lastGoodLoc.Y + (rayDir.Y > 0 ? 0.2f : -0.2f)));

                        bool xBlocked = IsBlocked(xChangedTile, bOnlyStopForWalls);
                        bool yBlocked = IsBlocked(yChangedTile, bOnlyStopForWalls);

                        // pick reflection axis based on which direction is blocked.
                        if (xBlocked == yBlocked)
                            rayDir *= 1.0f;
                        else if (xBlocked)
                            rayDir.X *= -1;
                        else
                            rayDir.Y *= -1;
                    }
                }

               
                dmUtilities.AddAllItemsFrom<int>(rayTiles, tilesIdThisBounce);

                if (optional_listsOfTilesSortedByBounce != null)
                    optional_listsOfTilesSortedByBounce.Add(tilesIdThisBounce);

                iBounceCount++; 
            }

            if(drawGuideTarget)
            {
                for (int i = 0; i < targetingDrawMax - 1; i++)
                {
                    if (targetingDrawPoints[i + 1] == Vector2.Zero)
                        break;

                    dmVertex_QuadBeam target = theGame.theRenderer.CreateVFXBeam(targetingDrawPoints[i], targetingDrawPoints[i + 1], 500f, 4, Color.Red, false);
                    target.SetSpecialUpdateType(8, 20, QuadBeamUpdateType.pulse, 0.75f);
                    quadTargetingBeams.Add(target);
                }
            }

            tilesInRay = rayTiles;

            return rayTiles;
        }

        // Returns the list of beam locations for the next space on the beam path, so an ability can create whatever effects it wants at each beam part.
        public List<Vector2> CreateQuadsAlongRay(int iMinWidthPX, int iMaxWidthPX, float fLifetime, float fFadeAfter, QuadBeamUpdateType _type, float fPulseTime, Color color, Vector2 vWorldSpaceOffset, bool bBindToThisRay = false, bool bSuspendGame = false)
        {
            if (targetingDrawPoints == null)
                return null;

            dmGame theGame = dmUtilities.theGame;
            List<Vector2> retList = new List<Vector2>();
            retList.Add(targetingDrawPoints[0]);

            for (int i = 0; i < targetingDrawMax - 1; i++)
            {
                if (targetingDrawPoints[i + 1] == Vector2.Zero)
                    break;

                retList.Add(targetingDrawPoints[i + 1]);
                dmVertex_QuadBeam target = theGame.theRenderer.CreateVFXBeam(targetingDrawPoints[i] + vWorldSpaceOffset, targetingDrawPoints[i + 1] + vWorldSpaceOffset, fLifetime, iMinWidthPX, color, bSuspendGame);
                target.fadeAfter = fFadeAfter;
                if(_type != QuadBeamUpdateType.none)
                    target.SetSpecialUpdateType(iMinWidthPX, iMaxWidthPX, _type, fPulseTime);

                if (bBindToThisRay)
                    quadTargetingBeams.Add(target);
            }

            return retList;
        }

        private bool IsBlocked(WorldTile checkTile, bool bOnlyStopForWalls)
        {
            if (checkTile == null)
                return true;

            if (checkTile.IsWall())
                return true;

            if(bOnlyStopForWalls)
                return false;

            else
            {
                foreach(dmActor obj in checkTile.ContainedObjects())
                {
                    if (obj.bBlockLOS || obj.bBlockTileEntry)
                        return true;
                }
            }
            return false;
        }

        private List<int> GetTilesInRay(Vector2 fOriginFloat, Vector2 rayDir, int maxDistance, ref Vector2 blockedLoc, ref Vector2 lastGoodLoc)
        {
            dmGame theGame = dmUtilities.theGame;
            wgWorldData currentLevel = theGame.theCurrentLevel;
            List<int> tilesOfThisPart = new List<int>();

            LocValue origin = (LocValue)(fOriginFloat);
            Vector2 rayPosition = fOriginFloat;

            bool done = false;
            WorldTile originTile = currentLevel.GetTile(origin);
            WorldTile checkTile;

            // Some parameters for this function's flow control

            // Bool for if we went infinite distance, so we just work until we're done.
            bool bInfiniteDistance = false;
            if (maxDistance < 0)
                bInfiniteDistance = true;

            while (!done && (bInfiniteDistance || tilesOfThisPart.Count < maxDistance))
            {
                checkTile = currentLevel.GetTile(origin);

                // First step is the out of bounds or wall check. We do this first before any updating so that we are in sync with the tile map. 
                // Then things like items and pits will not be considered clipped because we want to be non-walkable for tile entry.
                if (checkTile == null || checkTile.bClipped || checkTile.IsWall())
                {
                    done = true;
                    blockedLoc = rayPosition;
                }

                // after that, if there's something blocking in the space we're going, we don't check beyond that.
                if (!done && checkTile != originTile)
                {
                    foreach (var obj in checkTile.ContainedObjects())
                    {
                        if (obj is dmCreature)
                        {
                            if ((rayBlockingInfo & 2) > 0)
                            {
                                done = true;
                                blockedLoc = rayPosition;
                            }
                        }
                        else
                        {
                            if (obj.bBlockTileEntry && ((rayBlockingInfo & 4) > 0))
                            {
                                done = true;
                                blockedLoc = rayPosition;
                            }
                        }
                    }
                }

                if (!done)
                {
                    // if we're not blocked, we know that the last place in the ray we went was good
                    lastGoodLoc = rayPosition;

                    if (!tilesOfThisPart.Contains(checkTile.iTileID))
                        tilesOfThisPart.Add(checkTile.iTileID);

                    rayPosition += (rayDir * 0.2f);

                    // this final catch will guarantee that we have advanced to a new tile location, rather than going within the same tile twice.
                    while ((int)rayPosition.X == origin.X && (int)rayPosition.Y == origin.Y)
                    {
                        lastGoodLoc = rayPosition;
                        rayPosition += (rayDir * 0.2f);
                    }

                    origin = (LocValue)rayPosition;

                    if (bInfiniteDistance && theGame.targetingIcon != null && origin == theGame.targetingIcon.Location)
                    {
                        bInfiniteDistance = false;
                        break;
                    }
                }
            }

            return tilesOfThisPart;
        }

        // deletes quads from game
        public void ClearTargetingQuads()
        {
            if (quadTargetingBeams != null)
            {
                foreach (var qb in quadTargetingBeams)
                {
                    qb.lifespan = qb.maxLifespan;
                    qb.RemoveMeFromGame(dmUtilities.theGame);
                }
            }
        }

        public void ClearCache()
        {
            rayOrigin = new LocValue(-1, -1);
            rayDest = new LocValue(-1, -1);
        }

        public dmRay()
        {

        }


    }

    public class dmSetBonus : dmObject
    {
        public eItemSet mySet;

        public string strSetName;
        public int iMaxPieces;
        public string twoPcEffect;
        public string threePcEffect;
        public string fourPcEffect;
        public string str2PieceDesc;
        public string str4PieceDesc;
        public string str3PieceDesc;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key;
            string value;
            key = null;
            value = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();

                switch (key)
                {
                    case "setname":
                        {
                            strSetName = value;
                            break;
                        }
                    case "desc_2":
                        {
                            str2PieceDesc = value;
                            break;
                        }
                    case "desc_3":
                        {
                            str3PieceDesc = value;
                            break;
                        }
                    case "desc_4":
                        {
                            str4PieceDesc = value;
                            break;
                        }
                    case "pieces":
                        {
                            iMaxPieces = dmUtilities.GetIntValue(value);
                            break;
                        }
                    case "effect_2":
                        {
                            twoPcEffect = value;
                            break;
                        }
                    case "effect_3":
                        {
                            threePcEffect = value;
                            break;
                        }
                    case "effect_4":
                        {
                            fourPcEffect = value;
                            break;
                        }
                    case "set":
                        {
                            mySet = (eItemSet)Enum.Parse(typeof(eItemSet), value.ToLowerInvariant());
                            break;
                        }
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmSetBonus arc = (dmSetBonus)_arc;

            mySet = arc.mySet;
            strSetName = arc.strSetName;
            iMaxPieces = arc.iMaxPieces;
            twoPcEffect = arc.twoPcEffect;
            threePcEffect = arc.threePcEffect;
            fourPcEffect = arc.fourPcEffect;
            str2PieceDesc = arc.str2PieceDesc;
            str4PieceDesc = arc.str4PieceDesc;
            str3PieceDesc = arc.str3PieceDesc;

            base.InitFromArchetype(_arc);
        }
    }

    public class dmTriggerVolume : dmUpdateActor
    {
        public bool bActive;
        public bool bHasTriggerCount;
        public int iTriggerCount;
        public Rectangle triggerArea;

        private List<dmActor> actorsToTrigger;
        private List<int> id_actorsToTrigger;

        public dmTriggerVolume()
        {
            actorsToTrigger = new List<dmActor>();
        }

        public override void Update(dmGame theGame)
        {
            base.Update(theGame);

            if (!bActive)
                return;

            if (triggerArea == null)
                return;

            // Since we're a simple update object, we'll check through all active update objects for the player.
            foreach (dmUpdateActor actor in theGame.allUpdateActors)
            {
                if (actor is dmHero)
                {
                    Point checkPoint = new Point(actor.Location.X, actor.Location.Y);
                    if (triggerArea.Contains(checkPoint))
                    {

                    }
                }
            }
        }

        public void CreateTriggerArea(Rectangle rect, int iMaxTriggerCount)
        {
            triggerArea = rect;
            if (iMaxTriggerCount > 0)
            {
                bHasTriggerCount = true;
                iTriggerCount = iMaxTriggerCount;
            }
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmTriggerVolume");

            writer.WriteElementString("connected_actors", actorsToTrigger.Count.ToString());
            if (actorsToTrigger.Count > 0)
            {
                foreach (dmActor actor in actorsToTrigger)
                {
                    writer.WriteElementString("id_" + actor.m_id.ToString(), actor.m_id.ToString());
                }
            }

            writer.WriteEndElement();

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            id_actorsToTrigger = new List<int>();

            if (reader.NodeType == XmlNodeType.Element && reader.Name == "dmTriggerVolume")
            {
                reader.Read();

                int iTriggerCount = reader.ReadElementContentAsInt();
                for (int i = 0; i < iTriggerCount; i++)
                {
                    id_actorsToTrigger.Add(reader.ReadElementContentAsInt());
                }

                reader.ReadEndElement();
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public override void PostLoadCleanup(dmGame theGame)
        {
            base.PostLoadCleanup(theGame);

            foreach (int id in id_actorsToTrigger)
            {
                actorsToTrigger.Add(dmUtilities.GetGameActorByID(id));
            }
        }

        public void AddActorToTrigger(dmActor a)
        {
            actorsToTrigger.Add(a);
        }
    }

    public class dmZirconShill : dmConsumable
    {
        static bool bGoalHasBeenMet = false;

        public static int iFundedAmount = 0;
        public static int iFundedGoal = 0;
        public static int iFundedMultiplier = 0;
        public static DateTime lastCheckTime;

        public static Thread CheckKSThread;
        public static ETangledeepFundingState fundingState = ETangledeepFundingState.unknown;

        

        public static bool KSGoalHasBeenMet()
        {
            return bGoalHasBeenMet;
        }

        public override int GetSellToVendorPrice()
        {
            if (itemType == "book")
                return 38;
            return base.GetSellToVendorPrice();
        }

        public static void StartCheckKSThread()
        {
            if (CheckKSThread == null ||
                CheckKSThread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                CheckKSThread = new Thread(ExecuteCheckKS);
                CheckKSThread.Start();
            }
        }

        public static void ExecuteCheckKS()
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create("https://www.kickstarter.com/projects/search.json?search=&term=tangledeep");
                using (StreamReader encodedReader = new StreamReader(req.GetResponse().GetResponseStream()))
                {
                    string decodedString = encodedReader.ReadToEnd();
                    SimpleJSON.JSONNode decoded = SimpleJSON.JSON.Parse(decodedString);
                    SimpleJSON.JSONNode project = decoded["projects"][0];
                    iFundedGoal = (int)project["goal"].AsFloat;
                    iFundedAmount = (int)project["pledged"].AsFloat;
                    if(iFundedAmount >= iFundedGoal)
                    {
                        fundingState = ETangledeepFundingState.funded_woot;
                        iFundedMultiplier = iFundedAmount / iFundedGoal;
                    }
                    else
                    {
                        fundingState = ETangledeepFundingState.not_yet;
                    }
                    lastCheckTime = DateTime.Now;
                }
            }
            catch
            {
                if(fundingState == ETangledeepFundingState.unknown)
                    lastCheckTime = lastCheckTime + TimeSpan.FromSeconds(30); // try again shorter interval if unknown
                else
                    lastCheckTime = lastCheckTime + TimeSpan.FromSeconds(120);
            }

        }

        public static bool ShouldCheckKickstarterStatus()
        {
            if (!dmUtilities.theGame.option_AllowZirconShill)
                return false;

            return (DateTime.Now - lastCheckTime).TotalSeconds >= 300;
        }

        public static void ShowZirconShillDialog()
        {
            if(!dmUtilities.theGame.option_AllowZirconShill)
            {
                PurgeAllShilling();
                return;
            }

            dmDialogBox diagBox = new dmDialogBox();
            var sb = new StringBuilder();
            sb.Append(GetKSIntroString());
            sb.Append(GetFundingStatusString());

            diagBox.bUseInstigatorSpriteList = true;
            diagBox.instigatorSprites.Add(dmUtilities.theGame.theRenderer.GetSpriteByName("scorpion_compy_sprite"));
            diagBox.iNumResponses = 3;

            switch (fundingState)
            {
                case ETangledeepFundingState.unknown:
                    break;

                case ETangledeepFundingState.not_yet:
                    diagBox.dialogResponses[0] = "Good luck, Tangledeep!";
                    sb.Append(" \n\n When Tangledeep is funded, this item can be redeemed for some loot to help you adventure.");
                    break;

                case ETangledeepFundingState.funded_woot:
                    diagBox.dialogResponses[0] = "Awesome, let's see some loots!";
                    if(iFundedMultiplier > 1)
                    {
                        sb.Append(" \n \n ^l" + iFundedMultiplier.ToString() + "x Funding Loot Bonus!^7");
                    }
                    break;
            }

            diagBox.dialogResponses[1] = "Open a browser, take me to that Kickstarter!";
            diagBox.dialogResponses[2] = "^1I don't want these advertisements in my game.^7";

            diagBox.strDialogText = sb.ToString();

            dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.ZIRCON_ShillDialog;
            dmUtilities.theGame.SpawnDialog(diagBox, 0f);


        }

        public static string GetKSIntroString()
        {
            var sb = new StringBuilder();
            sb.Append("Pat Example (aka Quillbeat), Dungeonmans Audio Director, Composer, and dear friend of mine, is finally developing a game of his own! I'm so proud. \n \n ");
            sb.Append("^pTa^+ng^+le^-de^-ep^7 is a charming, super-polished dungeon crawler / roguelike RPG inspired by the very best games from the SNES golden age! The sprites actually move! \n \n ");
            sb.Append("There's a Kickstarter for the game live right now, with a build you can download and play today. ");
            return sb.ToString();
        }

        public static string GetFundingStatusString()
        {
            switch (fundingState)
            {
                case ETangledeepFundingState.unknown: break;
                case ETangledeepFundingState.not_yet:
                    return "Currently Tangledeep's funding level is ^2$" + iFundedAmount.ToString() + "^7 pledged towards a goal of ^2$" + iFundedGoal.ToString() + "^7. ";
                case ETangledeepFundingState.funded_woot:
                    return "Tangledeep is ^lFUNDED^7 with ^2$" + iFundedAmount.ToString() + "^7 pledged towards a goal of ^2$" + iFundedGoal.ToString() + "^7! ";
            }
            return "";
        }

        public static void PurgeAllShilling()
        {
            dmUtilities.theGame.option_AllowZirconShill = false;
            foreach(var obj in dmUtilities.theGame.allObjects)
            {
                {
                    if (obj is dmZirconShill)
                        obj.RemoveMeFromGame(dmUtilities.theGame);
                }

                if(obj is dmTreasure)
                {
                    var trash = obj as dmTreasure;
                    if (trash.containedItem is dmZirconShill)
                        trash.RemoveMeFromGame(dmUtilities.theGame);
                }
            }

            dmUtilities.theGame.WriteSettingsToDisk();
        }

        public override string GetSubDescription()
        {

            if(ShouldCheckKickstarterStatus())
            {
                StartCheckKSThread();
            }
            

            var sb = new StringBuilder();

            sb.Append(GetKSIntroString());


            switch(fundingState)
            {
                case ETangledeepFundingState.unknown:
                    sb.Append("Use this item to open a dialog with more information.");
                    break;

                case ETangledeepFundingState.funded_woot:
                    sb.Append(GetFundingStatusString());
                    sb.Append("Use this item to grab some ^3celebratory rewards.^7");
                    break;

                case ETangledeepFundingState.not_yet:
                    sb.Append(GetFundingStatusString());
                    sb.Append("Once the Kickstarter is fully funded, ^3This item can be cashed in for rewards!^7 Use the item to open a dialog with more information.");
                    break;

            }



            strSubDescription = sb.ToString();

            return base.GetSubDescription();
        }

    }
    public static class dmFiniteDungeon
    {
        public static bool bInfiniteDungeonMode;

        public static int iDungeonFloor = 0;
        public static string strCurrentRandomDungeonMusic;
        public static string strLastRandomDungeonMusic;
        public static bool bMusicNeedsToChange = false;

        public static string strCurrentFloorType;

        public static string AdvanceDungeonFloorAndGetType()
        {
            iDungeonFloor++;

            switch(iDungeonFloor % 6)
            {
                // level 0: Outsider's Lab rest floor
                case 0:
                    strCurrentFloorType = "academy_pitstop_data";
                    bMusicNeedsToChange = true;
                    strCurrentRandomDungeonMusic = "academy";
                    break;

                case 1:
                    SetNewRandomDungeonMusic(false);
                    strCurrentFloorType = GetRandomRegularDungeonFloorType();
                    break;

                // level 5: boss level
                case 5:
                    SetNewRandomDungeonMusic(true);
                    strCurrentFloorType = GetRandomBossFloorType(); 
                    break;

                default:
                    strCurrentFloorType = GetRandomRegularDungeonFloorType();
                    break;
            }

            return strCurrentFloorType;
        }

        private static string GetRandomRegularDungeonFloorType()
        {
            return dmUtilities.RollOnTable("finite_dungeon_random_floor", 0);
        }

        private static string GetRandomBossFloorType()
        {
            return dmUtilities.RollOnTable("finite_dungeon_boss_floor", 0);
        }

        private static string SetNewRandomDungeonMusic(bool bIsBossLevel)
        {
            strCurrentRandomDungeonMusic = strLastRandomDungeonMusic;

            while(strCurrentRandomDungeonMusic == strLastRandomDungeonMusic)
            {
                if(!bIsBossLevel)
                    strCurrentRandomDungeonMusic = dmUtilities.RollOnTable("finite_dungeon_random_music", 0);
                else
                    strCurrentRandomDungeonMusic = dmUtilities.RollOnTable("finite_dungeon_boss_music", 0);
            }

            strLastRandomDungeonMusic = strCurrentRandomDungeonMusic;
            bMusicNeedsToChange = true;

            return strCurrentRandomDungeonMusic;
        }

        public static int GetFloorNumForCurrentDungeonType()
        {
            if (strCurrentFloorType.Contains("swamp"))
                return dmUtilities.RollDice("1d2+1");
            else if (strCurrentFloorType.Contains("warrens"))
                return 2;
            else
                return 2;            
        }

        public static void SetStartingFloorForHeroOfLevel(int iLevel)
        {
            iDungeonFloor = ((iLevel - 1) * 2);

            if (iDungeonFloor < 0)
                iDungeonFloor = 0;
        }

        #region Unleashed Stat Calcs

        // Because later levels have a repeating structure, we can model the threat and unleashed equivalents off that.
        public static void GetThreatAndUnleashedRankForCurrentFloor(out int iThreatLevel, out int iUnleashedRank)
        {
            // values initialized to feed into unleashed scaling calcs later
            iUnleashedRank = 0;

            // level 0 / 1: Outsider's Lab / First Area "rest floor" handling
            if(iDungeonFloor <= 1)
            {
                iThreatLevel = 1;
                return;
            }

            // remaining levels are repeating 6-level units
            iThreatLevel = 2 + ((iDungeonFloor) / 6) * 2;

            if (iDungeonFloor % 6 > 1)
                iThreatLevel += 1;

            if (iThreatLevel >= 15)
            {
                iThreatLevel = 15;
                iUnleashedRank = (iDungeonFloor - 13) / 2;
            }
        }

        public static float GetSpecialPowerDamageModBasedOnRank(int iRank)
        {
            return 1.0f + iRank * (iRank - 1) * 0.02f;
        }

        public static int GetWeaponSpellpowerFromRank(int iRank, ItemInformation itemType, int iItemStars)
        {
            float fSpowerModDueToStars = (-0.02f + (iItemStars * 0.02f));
            int iSpowerForItemRank =  iRank * iRank + (int)(iRank * iRank * fSpowerModDueToStars);

            return iSpowerForItemRank;
        }

        public static float GetElementalDamageModifierForWeaponsFromRank(int iRank)
        {
            return 1.0f + iRank * (iRank - 1) * 0.02f; ;
        }

        public static int GetDefeatArmorFromRank(int iRank, int iItemStars)
        {
            // +5 to +15% bonus for item category - scales with stars
            float fBonusFromStars = iItemStars * 0.02f;

            return (int)(dmUtilities.RollDice(dmUtilities.GenerateUnleashedDamageString(iRank, ItemInformation.II_1H), WeightDamageRoll.avg_roll) * (0.05f + fBonusFromStars + (float)dmUtilities.RandomDouble() * 0.02f));
        }

        public static int GetAssumedUnleashedHealthBonusFromArmorForRank(int iUnleashedRank)
        {
            return (iUnleashedRank*(iUnleashedRank * 3 + (50) )) + 200;
        }

        public static int GetAssumedPlayerTotalHealthAtUnleashedRank(int iUnleashedRank)
        {
            return GetAssumedUnleashedHealthBonusFromArmorForRank(iUnleashedRank) + (1000 + 10 * iUnleashedRank);
        }

        public static string GetHealthPerTurnForGloriousHealingPotionAtRank(int iUnleashedRank)
        {
            int iChanceBasisHealth = GetAssumedPlayerTotalHealthAtUnleashedRank(iUnleashedRank) / 8;

            return "1d" + ((int)(iChanceBasisHealth * 0.2f)).ToString() + "+" + ((int)(iChanceBasisHealth * 0.9f)).ToString();
        }
#endregion

    }

    public class dmLevelGenerationModifer : dmGeneratorData
    {
        public List<string> perksToApplyToAllMonsters;
        public Dictionary<string, string> specialEncounterTables;
        public float fHealthModifier;

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string key;
            string value;
            key = null;
            value = null;
            def.ResetCounter();

            while (def.GetKeyAndValue(ref key, ref value))
            {
                key = key.ToLowerInvariant();
                switch (key)
                {
                    case "name":
                        {
                            strName = value.ToLowerInvariant();
                            break;
                        }
                }

                def.Advance();
            }

            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmGeneratorData _arc)
        {
            base.InitFromArchetype(_arc);
        }
    }

    public class helpForm : Form
    {
        public dmGame theGame;

        private System.ComponentModel.IContainer components = null;
        private RichTextBox rtb_main;

        public helpForm()
        {
            InitializeComponent();
            
            if(File.Exists("Content/mansual.rtf"))
            {
                rtb_main.LoadFile("Content/mansual.rtf");
            }
        }

        private void helpForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            theGame.bHelpFormIsShown = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(helpForm));
            this.rtb_main = new RichTextBox();
            this.SuspendLayout();

            // rtb_main
            this.rtb_main.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.rtb_main.BackColor = System.Drawing.Color.Black;
            this.rtb_main.BorderStyle = BorderStyle.None;
            this.rtb_main.Cursor = Cursors.Default;
            this.rtb_main.Font = new System.Drawing.Font("Courier New", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtb_main.ForeColor = System.Drawing.Color.LightGray;
            this.rtb_main.Location = new System.Drawing.Point(12, 12);
            this.rtb_main.Margin = new Padding(16);
            this.rtb_main.Name = "rtb_main";
            this.rtb_main.ReadOnly = true;
            this.rtb_main.Size = new System.Drawing.Size(698, 678);
            this.rtb_main.TabIndex = 0;
            this.rtb_main.Text = "";

            // helpForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(722, 702);
            this.Controls.Add(this.rtb_main);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "helpForm";
            this.Text = "Mansual";
            this.FormClosed += new FormClosedEventHandler(this.helpForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
#endif
