/*
 * Bridges dmChievo to the Steam user-stats API. The constructor registers three Steam callbacks
 * and sets dmChievo.m_bStoreStats, so the first Update pushes stats. UnlockAchievement marks an
 * achievement both locally and on Steam and raises that shared flag. Update, called from
 * dmChievo.Update, writes the MaxProofs stat and calls StoreStats while the flag is set, keeping
 * it set until a store succeeds. Stats received from Steam can only raise
 * dmChievo.m_iMaxProofsAtAcademy.
 */
using System;

namespace DungeonMans
{
    public class dmSteamAchievementSystem
    {
        /// <summary>
        /// Compared with the game ID carried by incoming callbacks, so results for any other ID are
        /// ignored.
        /// </summary>
        private          ulong  m_SteamGameID = 288120;

        private Steamworks.CGameID m_GameId;

        /// <summary>
        /// Local copy of the pending-store flag, which ShouldStoreStats reports back to
        /// dmChievo.Update.
        /// </summary>
        private bool m_bStoreStats = false;

        /// <summary>
        /// Held in fields so the callback registrations stay referenced for the lifetime of this
        /// object.
        /// </summary>
        protected Steamworks.Callback<Steamworks.UserStatsReceived_t>  m_UserStatsReceived;
        protected Steamworks.Callback<Steamworks.UserStatsStored_t   >      m_UserStatsStored;
        protected Steamworks.Callback<Steamworks.UserAchievementStored_t> m_UserAchievementStored;

        public dmSteamAchievementSystem()
        {
            m_UserStatsReceived    = Steamworks.Callback<Steamworks.UserStatsReceived_t >.Create( new Steamworks.Callback<Steamworks.UserStatsReceived_t >.DispatchDelegate( OnUserStatsReceived     ) );
            m_UserStatsStored      = Steamworks.Callback<Steamworks.UserStatsStored_t   >.Create( new Steamworks.Callback<Steamworks.UserStatsStored_t >.DispatchDelegate( OnUserStatsStored       ) );
            m_UserAchievementStored= Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create( new Steamworks.Callback<Steamworks.UserAchievementStored_t>.DispatchDelegate( OnAchievementStored    ) );

            // Any exception here leaves m_GameId at its default value.
            try
            {
                m_GameId             = new Steamworks.CGameID( Steamworks.SteamUtils.GetAppID() );
            }
            catch( Exception )
            {
                
            }

            dmChievo.m_bStoreStats = true;
        }

        public void Update()
        {
            m_bStoreStats = dmChievo.m_bStoreStats;
            if( m_bStoreStats )
            {
                try
                {
                    Steamworks.SteamUserStats.SetStat( "MaxProofs", dmChievo.m_iMaxProofsAtAcademy );
                    bool bResult    = Steamworks.SteamUserStats.StoreStats();
                    // When StoreStats returns false the flag stays set, so the next Update tries
                    // again; a thrown exception does the same.
                    m_bStoreStats   = !bResult;
                }
                catch(Exception)
                {
                    m_bStoreStats = true;
                }
            }
        }

        public bool UnlockAchievement( AchievementEnum chievoID)
        {
            SteamAchievement_t steamChievo;
            dmChievo.gameToSteamAchievementTranslatorDictionary.TryGetValue( chievoID, out steamChievo );

            // The local m_bAchieved flag makes unlocking one-shot: the Steam call and the true
            // result happen only on the first unlock of an ID.
            if( !steamChievo.m_bAchieved )
            {
                steamChievo.m_bAchieved = true;

                try
                {
                    Steamworks.SteamUserStats.SetAchievement( steamChievo.m_eAchievementID.ToString() );
                }
                catch(Exception)
                {

                }
                dmChievo.m_bStoreStats = true;
                return true;
            }

            return false;
        }

        private void OnUserStatsReceived( Steamworks.UserStatsReceived_t pCallback )
        {
            // Only a successful result for this game is used. The stored MaxProofs replaces the
            // local best only when it is not lower.
            if( ( m_SteamGameID == pCallback.m_nGameID ) && ( Steamworks.EResult.k_EResultOK == pCallback.m_eResult ) )
            {
                int proofsStat;
                Steamworks.SteamUserStats.GetStat( "MaxProofs", out proofsStat );

                if( proofsStat >= dmChievo.m_iMaxProofsAtAcademy )
                {
                    dmChievo.m_iMaxProofsAtAcademy = proofsStat;
                }
            }
        }

        private void OnUserStatsStored( Steamworks.UserStatsStored_t pCallback )
        {
            // On an InvalidParam store result, a synthetic successful receive event makes
            // OnUserStatsReceived re-read MaxProofs.
            if( ( m_SteamGameID == pCallback.m_nGameID ) && ( pCallback.m_eResult != Steamworks.EResult.k_EResultOK) && ( pCallback.m_eResult == Steamworks.EResult.k_EResultInvalidParam) )
            {
                Steamworks.UserStatsReceived_t stats = default( Steamworks.UserStatsReceived_t );

                stats.m_eResult   = Steamworks.EResult.k_EResultOK ;
                stats.m_nGameID   = m_SteamGameID                  ;

                this.OnUserStatsReceived( stats );
            }
        }

        private void OnAchievementStored( Steamworks.UserAchievementStored_t pCallback )
        {
        }

        public bool ShouldStoreStats()
        {
            return m_bStoreStats;
        }
    }
}
