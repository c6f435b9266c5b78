/*
 * Tracks game progress and turns it into platform achievements. The static constructor first
 * registers every achievement. That builds the ID-to-Steam-record map that
 * dmSteamAchievementSystem.UnlockAchievement and ShowChievoProgress look up, and only then is the
 * Steam system created. Update runs the Academy and no-death checks, lets the Steam system push
 * any pending stats, then copies its pending-store flag back into m_bStoreStats.
 * CheckOnLoadAchievements and CheckMasteryPointAchievements are event-driven checks. Every grant
 * goes through GrantAchievement, whose true result gates the one-time hero sprite unlocks.
 */
using System;
using System.Collections.Generic;

namespace DungeonMans
{
    public static class dmChievo
    {
        /// <summary>
        /// Filled once by PopulateAchievementInfoList, in registration order, with the friendly
        /// name, ID and scope of each achievement.
        /// </summary>
        public static List<AchievementInfo> achievementInfoList = new List<AchievementInfo>();
        public static Dictionary<string, int> achievementValueDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Maps each registered AchievementEnum to its Steam record. CreateAchievementInfo adds
        /// entries with Dictionary.Add, so registering the same ID twice throws during static
        /// initialization. Looking up an ID that was never registered yields null.
        /// </summary>
        public static Dictionary<AchievementEnum, SteamAchievement_t> gameToSteamAchievementTranslatorDictionary = new Dictionary<AchievementEnum, SteamAchievement_t>();

        public static Dictionary<string, string> gameToGalaxyAchievementTranslatorDictionary = new Dictionary<string, string>();
        public static dmSteamAchievementSystem steamChievoSystem = null;

        /// <summary>
        /// Highest Proof count seen so far, from the Academy in UpdateAcademyAchievements or from
        /// the stored MaxProofs stat in OnUserStatsReceived. Both writers only ever raise it, and
        /// dmSteamAchievementSystem.Update writes it to that stat whenever stats are stored.
        /// </summary>
        public static int m_iMaxProofsAtAcademy = 0;                        // Evil global variable to track haw many Proofs of Stremr have ever been accumulated in any Academy.
        /// <summary>
        /// Pending-store flag shared with dmSteamAchievementSystem. UnlockAchievement and the Steam
        /// system's constructor set it, and the Steam system's Update reads it. dmChievo.Update
        /// then overwrites it with whether a store is still pending.
        /// </summary>
        public static bool m_bStoreStats = false;

        /// <summary>
        /// Order matters: the Steam system's UnlockAchievement reads the translator dictionary, so
        /// every achievement must be registered before the system is created and used.
        /// </summary>
        static dmChievo()
        {
            PopulateAchievementInfoList                   ();
            steamChievoSystem       = new dmSteamAchievementSystem  ();
        }

        public static void Update()
        {
            // Academy checks run first so that any grant they make sets m_bStoreStats before the
            // Steam system reads that flag below.
            UpdateAcademyAchievements();
            
            // Requires the final boss killed at least once with no hero deaths recorded. The
            // sprite unlock runs only on the call where the grant first succeeds: && stops
            // evaluation, and GrantAchievement returns false once the ID is already achieved.
            if( ( dmGazetteer.numberOfHeroDeaths == 0 ) && ( dmGazetteer.iNumTimesDreadCyriroKilled > 0 ) && GrantAchievement( AchievementEnum.IRONMANS ) )
            {
                dmUtilities.theGame.AddUnlockedHeroSprite( "headmaster" );
            }

            steamChievoSystem.Update();

            // Copying the Steam system's flag back means a failed StoreStats, which leaves the
            // flag true, is retried on the next Update, while a success clears it.
            m_bStoreStats = steamChievoSystem.ShouldStoreStats();
        }

        /// <summary>
        /// Each call to CreateAchievementInfo also adds the achievement's Steam record. An ID left
        /// out here has no record, so ShowChievoProgress ignores it.
        /// </summary>
        private static void PopulateAchievementInfoList()
        {
            achievementInfoList.Add( CreateAchievementInfo( "Smart Mans",
                                                            "Turned down an invitation to a Super Awesome Monster Party",
                                                            AchievementEnum.DECLINE_MONSTER_PARTY, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Proof Of Stremf",
                                                            "Turn in your first Proof of Stremf",
                                                            AchievementEnum.PROOFS_STOCKPILE_ONE, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Proof Positive",
                                                            "Turn in 50 Proofs of Stremf to the same Academy",
                                                            AchievementEnum.PROOFS_STOCKPILE_FIFTY, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Proof Eternal",
                                                            "Turn in 500 Proofs of Stremf to the same Academy and unlock the Battlemaster sprite",
                                                            AchievementEnum.PROOFS_STOCKPILE_FIVE_HUNDRED, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Throw Down",
                                                            "Use Xespera's Challenge on your first turn in a Super Awesome Monster Party",
                                                            AchievementEnum.PARTY_STARTED_RIGHT, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "YOU Give The Orders Here!",
                                                            "Defeat a Dance Commander",
                                                            AchievementEnum.DEFEAT_DANCE_COMMANDER, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Going Ham",
                                                            "Recover from critical health with a bite of Flavorful Pre-Baconized Bacon",
                                                            AchievementEnum.GOING_HAM, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Academy: Alchemist",
                                                            "Fully evolve the Academy Alchemy Lab and unlock the Grand Chemistress sprite.",
                                                            AchievementEnum.COMPLETE_ALCHEMY_LAB, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Academy: Librarian",
                                                            "Fully evolve the Academy Library and unlock the High Libromancer Straum sprite",
                                                            AchievementEnum.COMPLETE_LIBRARY, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Down In The Dungeon Just Mostly And Me",
                                                            "Kill 30 enemies within the lifespan of a single Mostly",
                                                            AchievementEnum.MOSTLY_KILL_COUNT, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Reason's Foothold In A Land of Beasts",
                                                            "Upgrade the Academy Alchemy Lab and Library at least once, unlock the Museum, and turn in a Proof of Stremf",
                                                            AchievementEnum.OPEN_ALL_ACADEMY, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "The Iron Will of a Dungeonmans",
                                                            "Create a brand new Academy and defeat the final boss with your first graduate. No deaths!",
                                                            AchievementEnum.IRONMANS, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Oh, You Mean THAT Dread Spire?",
                                                            "Discover the secret location of the Dread Spire",
                                                            AchievementEnum.REVEAL_SPIRE, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "A Legend is You",
                                                            "Defeat Final Cyriro and complete the Dungeonmans campaign",
                                                            AchievementEnum.CLEAR_GAME, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Master and Scromander",
                                                            "Called forth your tiny crimson vassals to die in battle",
                                                            AchievementEnum.MASTER_AND_SCROMANDER, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Bringer of the End",
                                                            "Careful, o Dungeonmans...",
                                                            AchievementEnum.VEDAR_GAL_GET, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "The True Dungeonmans Starts Here",
                                                            "Unlocked Amaranth Pandemonium. Have fun!",
                                                            AchievementEnum.OPEN_PANDEMONIUM, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Damn Son, Where'd You Find This?",
                                                            "Pick up a Legendary item",
                                                            AchievementEnum.LEGENDARY_GET, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "A Learned Mans",
                                                            "Learn 20 points worth of masteries on a single hero, including the 5 you started with",
                                                            AchievementEnum.MASTERY_POINTS_20, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "Renaisance Mans",
                                                            "Learn 20 points worth of masteries on a single hero",
                                                            AchievementEnum.MASTERY_POINTS_30, AchievementScope.global ) );

            achievementInfoList.Add( CreateAchievementInfo( "True Smarty Mans",
                                                            "Learn 20 points worth of masteries on a single hero",
                                                            AchievementEnum.MASTERY_POINTS_40, AchievementScope.global ) );
        }

        /// <summary>
        /// Adds the Steam record for id to the translator dictionary as a side effect before
        /// returning the game-side info. The description is kept only on the Steam record.
        /// </summary>
        private static AchievementInfo CreateAchievementInfo( string strFriendlyName, string strDescription, AchievementEnum id, AchievementScope scope )
        {
            SteamAchievement_t steam = new SteamAchievement_t( id, strFriendlyName, strDescription ); // Friendly name used for debugging, currently.

            gameToSteamAchievementTranslatorDictionary.Add( id, steam );

            return new AchievementInfo()
            {
                strFriendlyName = strFriendlyName,
                id              = id,
                scope           = scope
            };
        }

        /// <summary>
        /// Delegates to the Steam system. True means this call flipped the achievement from not
        /// achieved to achieved; false means it was already marked. Callers use true to run
        /// one-time rewards.
        /// </summary>
        public static bool GrantAchievement( AchievementEnum chievoID )
        {
            bool bReturnValue = steamChievoSystem.UnlockAchievement( chievoID );

            return bReturnValue;
        }

        public static void CheckOnLoadAchievements()
        {
            // Called when hero loads in.
            dmHero hero = dmUtilities.theGame.dungeonMans;

            // Without a loaded hero there is nothing to check.
            if( hero != null )
            {
                // Either condition earns the same achievement: holding at least one
                // weapon_vedar_gal, or the finite dungeon portal flag being set.
                if( ( hero.GetItemQuantity( "weapon_vedar_gal" ) > 0 ) || dmGazetteer.bFiniteDungeonPortalCreated )
                {
                    GrantAchievement( AchievementEnum.VEDAR_GAL_GET );
                }

                CheckMasteryPointAchievements(hero);
            }
        }

        /// <summary>
        /// Thresholds are cumulative and checked independently. With 35 points spent, the 20 and 30
        /// achievements are granted and the 40 one is not. Repeated calls are harmless because
        /// already achieved IDs just return false.
        /// </summary>
        public static void CheckMasteryPointAchievements(dmHero hero)
        {
            int iMasteryPointCount = hero.GetTotalMasteryPointsSpent();

            if(iMasteryPointCount >= 20)
            {
                GrantAchievement(AchievementEnum.MASTERY_POINTS_20);
            }
            if( iMasteryPointCount >= 30 )
            {
                GrantAchievement( AchievementEnum.MASTERY_POINTS_30 );
            }
            if( iMasteryPointCount >= 40 )
            {
                GrantAchievement( AchievementEnum.MASTERY_POINTS_40 );
            }
        }

        /// <summary>
        /// Scores four Academy areas into iAcademyStatus: Proofs turned in, Library, Alchemy Lab
        /// and Museum. Per-area achievements and sprite unlocks are granted along the way, and
        /// OPEN_ALL_ACADEMY is granted once all four count.
        /// </summary>
        public static void UpdateAcademyAchievements()
        {
            // Do not track achievements when loading or main menuing.
            if( !dmUtilities.theGame.bGameNotLoadedYet && !dmUtilities.theGame.bShowMainMenu )
            {
                AcademyProgressData academyProgress = dmGazetteer.academyProgress;
                int                 iAcademyStatus  = 0;                                // (Used for Academy badge) Combined status of Academy rooms(Library,Alchemy Lab,Museum)

                // Track maximums for Proofs of Stremr.
                int proofsUnlocks = dmGazetteer.academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF );
                if( proofsUnlocks > 0)
                {
                    iAcademyStatus++;
                }

                // Display Achievement progress, and show achievement within last update.
                if ( proofsUnlocks > m_iMaxProofsAtAcademy )
                {
                    GrantAchievement( AchievementEnum.PROOFS_STOCKPILE_ONE );

                    // Set when this rise starts from zero or crosses 50 or 500, and in those cases
                    // the progress indicator is skipped. Example: best 49, now 50 crosses 50 and
                    // shows nothing; best 48, now 49 shows progress 49 of 50.
                    bool bAchievementJustGranted = false;

                    if( m_iMaxProofsAtAcademy == 0 ) // Non-zero proof achievement maximal countup just achieved.
                    {
                        bAchievementJustGranted = true;
                    }

                    if( ( m_iMaxProofsAtAcademy < 50 ) && ( proofsUnlocks >= 50 ) ) // Now has 50 proofs, after having less.
                    {
                        bAchievementJustGranted = true;
                    }

                    if( ( m_iMaxProofsAtAcademy < 500 ) && ( proofsUnlocks >= 500 ) ) // Now has 500 proofs, after having less.
                    {
                        bAchievementJustGranted = true;
                    }

                    if ( !bAchievementJustGranted )
                    {
                        // From 500 Proofs on, neither branch applies, so no progress is shown.
                        if( proofsUnlocks < 50 )
                        {
                            ShowChievoProgress( AchievementEnum.PROOFS_STOCKPILE_FIFTY, (uint)proofsUnlocks, 50 );
                        }
                        else if( proofsUnlocks < 500 )
                        {
                            ShowChievoProgress( AchievementEnum.PROOFS_STOCKPILE_FIVE_HUNDRED, (uint)proofsUnlocks, 500 );
                        }
                    }

                    // Recording the new best here keeps this block from running again for the same
                    // count.
                    m_iMaxProofsAtAcademy = proofsUnlocks;
                }

                // Track achievement for Library
                int libraryRank = academyProgress.GetLibraryRank();
                if( libraryRank > 0)
                {
                    iAcademyStatus++;
                }

                // A rank of 4 or more completes the Library. The libromancer sprite is added only
                // on the call where the grant first succeeds.
                if( libraryRank >= 4 )
                {
                    if( GrantAchievement( AchievementEnum.COMPLETE_LIBRARY ) )
                    {
                        dmUtilities.theGame.AddUnlockedHeroSprite( "libromancer" );
                    }
                }

                // Track achievement for Alchemy Lab
                int alchemistUnlockCount = academyProgress.GetUnlockCount( AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST );
                if( alchemistUnlockCount > 0)
                {
                    iAcademyStatus++;
                }

                // Three or more Alchemist unlocks complete the lab. The chemistress sprite is
                // added only on the first successful grant.
                if( alchemistUnlockCount >= 3 )
                {
                    if( GrantAchievement( AchievementEnum.COMPLETE_ALCHEMY_LAB ) )
                    {
                        dmUtilities.theGame.AddUnlockedHeroSprite( "chemistress" );
                    }
                }

                // Track achievement for Museum
                if( dmGazetteer.IsMuseumUnlocked() )
                {
                    iAcademyStatus++;
                }

                // Track "full Academy badge" - Everything is opened, upgraded, and you have turned in a Proof at least once.
                if( iAcademyStatus >= 4 )
                {
                    // iAcademyStatus gains at most one point per area, so it reaches 4 only when
                    // all areas count. Example: proofs 1, library rank 1, alchemist 1 and the
                    // Museum unlocked give 4.
                    GrantAchievement( AchievementEnum.OPEN_ALL_ACADEMY );
                }
            }
        }
        /// <summary>
        /// ResetAllStats(true) clears stats and achievements on Steam. RequestCurrentStats then
        /// asks for fresh values, which arrive through OnUserStatsReceived. Any exception is
        /// discarded.
        /// </summary>
        public static void ResetAchievements()                              // Debug functionality to nuke all achievements.
        {
            try
            {
                Steamworks.SteamUserStats.ResetAllStats( true );
                Steamworks.SteamUserStats.RequestCurrentStats();
            }
            catch( Exception )
            {

            }
        }

        /// <summary>
        /// Passes the enum name as the Steam achievement name, together with current and max. An
        /// unregistered ID gives a null record and nothing happens; exceptions from the Steam call
        /// are discarded.
        /// </summary>
        public static void ShowChievoProgress( AchievementEnum chievoID, uint current, uint max )
        {
            SteamAchievement_t steamChievo;
            gameToSteamAchievementTranslatorDictionary.TryGetValue( chievoID, out steamChievo );

            if( steamChievo != null )
            {
                try
                {
                    Steamworks.SteamUserStats.IndicateAchievementProgress( steamChievo.m_eAchievementID.ToString(), current, max );
                }
                catch( Exception )
                {

                }
            }
        }
    }
}
