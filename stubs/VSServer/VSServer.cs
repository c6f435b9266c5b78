// Stand-in for the versus-mode game server: see README.md
//
// Listens on 127.0.0.1:<port> (argument, default 47800). Each client's first line is
//   JOIN <name> <arena>
// and every later line it sends is relayed, unchanged, to the other clients of the same arena.
// One UTF-8 text line per message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace VSServer
{
	class Player
	{
		public string Name;
		public string Arena;
		public StreamWriter Writer;
	}

	static class Program
	{
		static readonly object playersLock = new object();
		static readonly List<Player> players = new List<Player>();

		static int Main(string[] args)
		{
			int port = 47800;
			if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
			{
				Console.Error.WriteLine("usage: VSServer [port]   (default 47800)");
				return 1;
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("VSServer listening on 127.0.0.1:" + port);

			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(() => ServeClient(client));
				t.IsBackground = true;
				t.Start();
			}
		}

		static void ServeClient(TcpClient client)
		{
			Player me = null;
			try
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
				StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
				writer.NewLine = "\n";
				writer.AutoFlush = true;

				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (me == null)
					{
						string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length >= 3 && parts[0] == "JOIN")
						{
							me = new Player { Name = parts[1], Arena = parts[2], Writer = writer };
							lock (playersLock)
							{
								players.Add(me);
							}
							Console.WriteLine(me.Name + " joined arena " + me.Arena);
						}
						continue;
					}
					Relay(me, line);
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (me != null)
				{
					lock (playersLock)
					{
						players.Remove(me);
					}
					Console.WriteLine(me.Name + " left arena " + me.Arena);
				}
				client.Close();
			}
		}

		static void Relay(Player from, string line)
		{
			lock (playersLock)
			{
				foreach (Player p in players)
				{
					if (p == from || p.Arena != from.Arena)
						continue;
					try
					{
						p.Writer.WriteLine(line);
					}
					catch (Exception)
					{
						// A broken client is removed by its own reading thread.
					}
				}
			}
			Console.WriteLine("[" + from.Arena + "] " + from.Name + ": " + line);
		}
	}
}
