using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;

namespace DungeonMans.VSMode
{
    /// <summary>
    /// Versus mode: players who join the same arena on the versus server send each other the
    /// monsters they kill in the endless dungeon. A killed monster is sent as one text line, and a
    /// monster received from another player appears at a free spot of the receiver's level.
    ///
    /// The connection is plain TCP with one UTF-8 text line per message:
    ///   JOIN &lt;name&gt; &lt;arena&gt;          first line after connecting, puts this player in an arena
    ///   MONSTER &lt;sender&gt; &lt;archetype&gt;  a monster killed by sender, relayed to the arena's others
    /// The server relays every line after JOIN to the other players of the same arena. Any other
    /// received line is shown in the message log.
    ///
    /// The network runs on a background thread that queues received lines; ProcessMessages and
    /// SpawnAllVSMonsters read that queue on the game thread.
    /// </summary>
    public static class dmVSMode
    {
        public const string DefaultServerAddress = "127.0.0.1";
        public const int DefaultServerPort = 47800;

        public static string PlayerName { get; private set; } = "";
        public static string ArenaName { get; private set; } = "";
        public static string ServerAddress { get; private set; } = DefaultServerAddress;
        public static int ServerPort { get; private set; } = DefaultServerPort;

        // On once both a name and an arena are set (from settings.ini or the VS menu's Join).
        public static bool IsEnabled { get { return bEnabled; } }
        static volatile bool bEnabled;

        #region Connection

        static readonly object connectionLock = new object();
        static Thread connectionThread;
        static TcpClient client;
        static StreamWriter serverWriter;
        // Raised on every change of name, arena or server, so a running connection thread knows
        // it must drop its connection and join again with the new values.
        static volatile int iConnectionGeneration;
        static volatile string strConnectionStatus = "Not connected";

        static readonly ConcurrentQueue<string> incomingLines = new ConcurrentQueue<string>();
        static readonly ConcurrentQueue<string> statusNotes = new ConcurrentQueue<string>();

        class PendingVSMonster
        {
            public string strSender;
            public string strArchetype;
        }
        static readonly List<PendingVSMonster> pendingMonsters = new List<PendingVSMonster>();

        public static void SetName(string strName)
        {
            PlayerName = CleanToken(strName);
            OnJoinDataChanged();
        }

        public static void SetArena(string strArena)
        {
            ArenaName = CleanToken(strArena);
            OnJoinDataChanged();
        }

        public static void SetServer(string strAddress)
        {
            strAddress = strAddress == null ? "" : strAddress.Trim();
            ServerAddress = strAddress != "" ? strAddress : DefaultServerAddress;
            OnJoinDataChanged();
        }

        public static void SetPort(string strPort)
        {
            int port;
            if (!int.TryParse(strPort == null ? "" : strPort.Trim(), out port) || port <= 0 || port > 65535)
            {
                port = DefaultServerPort;
            }
            ServerPort = port;
            OnJoinDataChanged();
        }

        /// <summary>
        /// Writes one line to the server as it is (console "sendmsgtoserver"). The line is dropped
        /// when there is no connection yet.
        /// </summary>
        public static void SendMessageToServer(string strMessage)
        {
            if (!bEnabled)
            {
                dmUtilities.theGame.AddStringToConsole("Versus mode is off: join an arena in the VS menu first.");
                return;
            }
            EnsureConnection();

            string line = (strMessage ?? "").Replace("\r", " ").Replace("\n", " ");
            bool bSent = false;
            lock (connectionLock)
            {
                if (serverWriter != null)
                {
                    try
                    {
                        serverWriter.WriteLine(line);
                        bSent = true;
                    }
                    catch (Exception e)
                    {
                        strConnectionStatus = "Lost connection: " + e.Message;
                        CloseConnection();
                    }
                }
            }
            if (!bSent)
            {
                dmUtilities.theGame.AddStringToConsole("Versus: not connected to " + ServerAddress + ":" + ServerPort + ", message not sent.");
            }
        }

        /// <summary>
        /// Sends a monster the hero killed in the endless dungeon to the other players of the
        /// arena.
        /// </summary>
        public static void SendMonsterMessage(string strArchetype)
        {
            if (!bEnabled || !dmFiniteDungeon.bInfiniteDungeonMode || string.IsNullOrEmpty(strArchetype))
                return;

            SendMessageToServer("MONSTER " + PlayerName + " " + CleanToken(strArchetype));
        }

        /// <summary>
        /// Game thread: takes the lines the connection thread received. Monsters wait in a list
        /// for SpawnAllVSMonsters, anything else goes to the message log.
        /// </summary>
        public static void ProcessMessages()
        {
            EnsureConnection();

            dmGame theGame = dmUtilities.theGame;
            string note;
            while (statusNotes.TryDequeue(out note))
            {
                theGame.AddStringToLog(note);
            }

            string line;
            while (incomingLines.TryDequeue(out line))
            {
                string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3 && parts[0] == "MONSTER")
                {
                    PendingVSMonster pending = new PendingVSMonster();
                    pending.strSender = parts[1];
                    pending.strArchetype = parts[2].ToLowerInvariant();
                    pendingMonsters.Add(pending);
                }
                else
                {
                    theGame.AddStringToLog("^5[Versus]^7 " + line);
                }
            }
        }

        /// <summary>
        /// Game thread: every monster another player sent appears at a free spot of the current
        /// level and hunts the hero. Monsters wait while the hero is not in the endless dungeon.
        /// </summary>
        public static void SpawnAllVSMonsters()
        {
            if (pendingMonsters.Count == 0 || !dmFiniteDungeon.bInfiniteDungeonMode)
                return;

            dmGame theGame = dmUtilities.theGame;
            dmDungeonLevel level = theGame.theCurrentLevel as dmDungeonLevel;
            if (level == null)
                return;

            List<PendingVSMonster> stillWaiting = new List<PendingVSMonster>();
            foreach (PendingVSMonster pending in pendingMonsters)
            {
                if (!(theGame.GetActorArchetype(pending.strArchetype) is dmMonster))
                {
                    theGame.AddStringToConsole("Versus: " + pending.strSender + " sent '" + pending.strArchetype + "', which is no monster here.");
                    continue;
                }

                LocValue spawnLoc = level.GetFreeSpaceInLevel();
                if (!spawnLoc.IsValid())
                {
                    stillWaiting.Add(pending);
                    continue;
                }

                dmMonster mon = (dmMonster)level.SpawnCreature(spawnLoc, pending.strArchetype, -1);

                // A sent monster is not sent on again when this player kills it.
                mon.SetScriptVar_String("vsmode_no_replicate", "true");

                if (level.myGDE != null)
                {
                    level.myGDE.AddPerksToSpawnedCreature(mon);
                    mon.ScaleMonsterToThreatLevel(level.DetermineThreatFromLocation(spawnLoc), level.myGDE.bDungeonHasBeenModdedByAdventureMap);
                }
                else
                    mon.ScaleMonsterToThreatLevel(level.DetermineThreatFromLocation(spawnLoc), false);

                mon.bActivated = true;
                mon.iCurrentAP = 0;
                mon.goalObject = theGame.dungeonMans;

                theGame.AddStringToLog("^1" + pending.strSender + " sends " + mon.Name + " after you!^7");
            }
            pendingMonsters.Clear();
            pendingMonsters.AddRange(stillWaiting);
        }

        static void OnJoinDataChanged()
        {
            bEnabled = PlayerName != "" && ArenaName != "";
            iConnectionGeneration++;
            lock (connectionLock)
            {
                CloseConnection();
            }
            if (!bEnabled)
            {
                strConnectionStatus = "Not connected";
            }
        }

        // Starts the connection thread if versus mode is on and none is running. The thread
        // itself connects, joins and reconnects, so the game thread never waits on the network.
        static void EnsureConnection()
        {
            if (!bEnabled)
                return;
            if (connectionThread != null && connectionThread.IsAlive)
                return;

            connectionThread = new Thread(ConnectionLoop);
            connectionThread.IsBackground = true;
            connectionThread.Name = "VSMode connection";
            connectionThread.Start();
        }

        static void ConnectionLoop()
        {
            while (bEnabled)
            {
                int myGeneration = iConnectionGeneration;
                string host = ServerAddress;
                int port = ServerPort;
                string joinLine = "JOIN " + PlayerName + " " + ArenaName;
                string arena = ArenaName;
                TcpClient myClient = null;
                try
                {
                    strConnectionStatus = "Connecting to " + host + ":" + port + "...";
                    myClient = new TcpClient();
                    myClient.Connect(host, port);
                    NetworkStream stream = myClient.GetStream();
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
                    writer.NewLine = "\n";
                    writer.AutoFlush = true;

                    lock (connectionLock)
                    {
                        if (myGeneration != iConnectionGeneration || !bEnabled)
                        {
                            myClient.Close();
                            continue;
                        }
                        writer.WriteLine(joinLine);
                        client = myClient;
                        serverWriter = writer;
                    }
                    strConnectionStatus = "Connected to " + host + ":" + port + ", arena " + arena;
                    statusNotes.Enqueue("^5[Versus]^7 Joined arena " + arena + " on " + host + ":" + port + ".");

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim() != "")
                            incomingLines.Enqueue(line.Trim());
                    }
                    strConnectionStatus = "Server closed the connection";
                }
                catch (Exception e)
                {
                    if (myGeneration == iConnectionGeneration)
                        strConnectionStatus = "Not connected to " + host + ":" + port + ": " + e.Message;
                }
                finally
                {
                    lock (connectionLock)
                    {
                        if (client == myClient)
                            CloseConnection();
                    }
                    if (myClient != null)
                        myClient.Close();
                }

                // Waits before the next try unless the join data changed meanwhile.
                for (int i = 0; i < 30 && bEnabled && myGeneration == iConnectionGeneration; i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        // Caller holds connectionLock.
        static void CloseConnection()
        {
            if (client != null)
            {
                try { client.Close(); } catch (Exception) { }
            }
            client = null;
            serverWriter = null;
        }

        // Names, arenas and archetypes travel as single words of a text line.
        static string CleanToken(string str)
        {
            if (str == null)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (char c in str.Trim())
            {
                sb.Append(char.IsWhiteSpace(c) ? '_' : c);
            }
            return sb.ToString();
        }

        #endregion

        #region VS menu

        const int kRowName = 0;
        const int kRowArena = 1;
        const int kRowJoin = 2;
        const int kRowClose = 3;
        const int kNumRows = 4;
        const int kMaxFieldLength = 20;

        static int iSelectedRow;
        static int iEditingRow = -1;
        static string strMenuName = "";
        static string strMenuArena = "";
        static string strEditBackup = "";

        public static void OpenVSMenu()
        {
            dmGame theGame = dmUtilities.theGame;
            // Opened from the console, which would otherwise keep taking the keys.
            theGame.bConsoleMode = false;

            strMenuName = PlayerName != "" ? PlayerName : CleanToken(theGame.strPlayerName);
            strMenuArena = ArenaName != "" ? ArenaName : "arena";
            iSelectedRow = bEnabled ? kRowClose : kRowName;
            iEditingRow = -1;

            theGame.bVSMenuMode = true;
            dmAudio.PlayUIFX("open_dialog");
        }

        public static void HandleInput(List<ActionButton> actions)
        {
            dmGame theGame = dmUtilities.theGame;
            bool bConfirm = actions.Contains(ActionButton.Select) || actions.Contains(ActionButton.Enter);

            if (iEditingRow >= 0)
            {
                HandleFieldEditing(theGame, actions, bConfirm);
                return;
            }

            if (actions.Contains(ActionButton.Close))
            {
                CloseVSMenu(theGame);
                return;
            }

            if (actions.Contains(ActionButton.Up))
            {
                iSelectedRow = (iSelectedRow + kNumRows - 1) % kNumRows;
            }
            else if (actions.Contains(ActionButton.Down))
            {
                iSelectedRow = (iSelectedRow + 1) % kNumRows;
            }

            if (!bConfirm)
                return;

            switch (iSelectedRow)
            {
                case kRowName:
                case kRowArena:
                    iEditingRow = iSelectedRow;
                    strEditBackup = iSelectedRow == kRowName ? strMenuName : strMenuArena;
                    break;
                case kRowJoin:
                    if (bEnabled)
                    {
                        SetArena("");
                    }
                    else if (strMenuName != "" && strMenuArena != "")
                    {
                        SetName(strMenuName);
                        SetArena(strMenuArena);
                        EnsureConnection();
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_failure");
                        return;
                    }
                    // Remembers the arena for the next start (settings keep it while joined).
                    theGame.WriteSettingsToDisk();
                    dmAudio.PlayUIFX("ui_confirm");
                    break;
                case kRowClose:
                    CloseVSMenu(theGame);
                    break;
            }
        }

        static void HandleFieldEditing(dmGame theGame, List<ActionButton> actions, bool bConfirm)
        {
            int row = iEditingRow;
            string text = row == kRowName ? strMenuName : strMenuArena;

            if (actions.Contains(ActionButton.Close))
            {
                text = strEditBackup;
                iEditingRow = -1;
            }
            else if (bConfirm)
            {
                iEditingRow = -1;
            }
            else
            {
                if (actions.Contains(ActionButton.Backspace) && text.Length > 0)
                {
                    text = text.Substring(0, text.Length - 1);
                }
                char c = theGame.theInput.GetSingleCharacter();
                if (text.Length < kMaxFieldLength && (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.'))
                {
                    text += c.ToString();
                }
            }

            if (row == kRowName)
                strMenuName = text;
            else
                strMenuArena = text;
        }

        static void CloseVSMenu(dmGame theGame)
        {
            theGame.bVSMenuMode = false;
            iEditingRow = -1;
            dmAudio.PlayUIFX("ui_back_02");
        }

        public static void Draw(wg2DRenderer tr)
        {
            int width = 800;
            int height = 352;
            tr.BeginCentredDarkBox(width, height, out int x, out int y);

            tr.SetActiveFont(tr.fontNyala30);
            tr.DrawStringCentered("Versus Mode", new Vector2(x + width / 2, y + 24), Color.White);
            tr.SetActiveFont(tr.fontNyala18);

            int rowX = x + 48;
            int rowY = y + 88;
            string cursor = ((DateTime.Now.Millisecond / 500) == 0) ? "_" : " ";
            for (int row = 0; row < kNumRows; row++)
            {
                string text = "";
                switch (row)
                {
                    case kRowName:
                        text = "Name:  " + strMenuName + (iEditingRow == kRowName ? cursor : "");
                        break;
                    case kRowArena:
                        text = "Arena: " + strMenuArena + (iEditingRow == kRowArena ? cursor : "");
                        break;
                    case kRowJoin:
                        text = bEnabled ? "Leave arena " + ArenaName : "Join arena";
                        break;
                    case kRowClose:
                        text = "Close";
                        break;
                }
                bool bSelected = row == iSelectedRow;
                tr.DrawString((bSelected ? "> " : "  ") + text, new Vector2(rowX, rowY + row * 36), bSelected ? Color.Yellow : Color.White);
            }

            tr.DrawLine(x + 32, y + height - 100, x + width - 32, y + height - 100, 2, Color.Gray);
            tr.DrawString("Server: " + ServerAddress + ":" + ServerPort + "  (vs_server / vs_port in settings.ini)", new Vector2(rowX, y + height - 88), Color.Gray);
            tr.DrawString(bEnabled ? strConnectionStatus : "Not in an arena", new Vector2(rowX, y + height - 60), Color.Gray);

            tr.EndSpriteBatch();
        }

        #endregion
    }
}
