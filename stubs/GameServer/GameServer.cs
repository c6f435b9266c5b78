// Stand-in for the game's feedback and options servers: see README.md
//
// Listens on http://127.0.0.1:<port>/ (first argument, default 47801) and keeps what it receives in
// a folder (second argument, default ./received). The game reaches it through the settings.ini key
// game_server (host:port). Pages, all POST:
//   /upload_feedback.php      multipart/form-data (WebClient.UploadFile): each file is kept as <name>_<n>
//   /upload_options.php       body = Pay2Lose options "modifier=value;..."; kept as this week's
//                             challenge (p2l_<week key>.txt); answers the week key
//   /request_p2l_options.php  body = week key "week_<w>_year_<y>"; answers the options kept for it,
//                             or nothing
//   /upload_gamedata.php      body = phone-home game data: kept as upload_gamedata_<n>
//   /upload_error.php         body = data error report: kept as upload_error_<n>
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace GameServer
{
	static class Program
	{
		static string folder;

		static int Main(string[] args)
		{
			int port = 47801;
			if (args.Length > 0 && (!int.TryParse(args[0], out port) || port <= 0 || port > 65535))
			{
				Console.Error.WriteLine("usage: GameServer [port] [folder]   (default 47801 ./received)");
				return 1;
			}
			folder = Path.GetFullPath(args.Length > 1 ? args[1] : "received");
			Directory.CreateDirectory(folder);

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/, keeping uploads in " + folder);

			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Serve(context);
				}
				catch (Exception x)
				{
					Console.WriteLine("error: " + x.Message);
					context.Response.StatusCode = 500;
				}
				context.Response.Close();
			}
		}

		static void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			byte[] body;
			using (MemoryStream ms = new MemoryStream())
			{
				request.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			string page = request.Url.AbsolutePath;
			Console.WriteLine(request.HttpMethod + " " + page + " (" + body.Length + " bytes)");

			byte[] answer;
			if (request.HttpMethod != "POST")
			{
				answer = null;
			}
			else if (page == "/upload_feedback.php")
			{
				answer = KeepFeedback(request.ContentType, body);
			}
			else if (page == "/upload_options.php")
			{
				string key = GetWeekAndYearStringFromTodaysDate();
				File.WriteAllBytes(Path.Combine(folder, "p2l_" + key + ".txt"), body);
				Console.WriteLine("  options kept for " + key);
				answer = Encoding.UTF8.GetBytes(key);
			}
			else if (page == "/request_p2l_options.php")
			{
				string key = Encoding.UTF8.GetString(body).Trim();
				string file = Path.Combine(folder, "p2l_" + key + ".txt");
				if (key.Length > 0 && key.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && File.Exists(file))
				{
					answer = File.ReadAllBytes(file);
				}
				else
				{
					answer = new byte[0];
				}
				Console.WriteLine("  options for " + key + ": " + Encoding.UTF8.GetString(answer));
			}
			else if (page == "/upload_gamedata.php" || page == "/upload_error.php")
			{
				Console.WriteLine("  kept as " + Keep(page.Substring(1, page.Length - 5), body));
				answer = Encoding.UTF8.GetBytes("OK");
			}
			else
			{
				answer = null;
			}

			if (answer == null)
			{
				context.Response.StatusCode = 404;
				return;
			}
			context.Response.ContentType = "text/plain";
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer, 0, answer.Length);
		}

		// Each file part of the form: its bytes go to <name>_<n> in the folder.
		static byte[] KeepFeedback(string contentType, byte[] body)
		{
			int b = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (b < 0)
			{
				return null;
			}
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"', ' '));
			int pos = IndexOf(body, delimiter, 0);
			int kept = 0;
			while (pos >= 0)
			{
				int headersStart = pos + delimiter.Length + 2;
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
				int next = IndexOf(body, delimiter, headersStart);
				if (headersEnd < 0 || next < 0)
				{
					break;
				}
				string headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
				int f = headers.IndexOf("filename=\"");
				if (f >= 0)
				{
					string name = headers.Substring(f + 10);
					name = Path.GetFileName(name.Substring(0, name.IndexOf('"')));
					int dataStart = headersEnd + 4;
					byte[] data = new byte[next - 2 - dataStart];
					Array.Copy(body, dataStart, data, 0, data.Length);
					Console.WriteLine("  kept as " + Keep(name.Length > 0 ? name : "upload", data));
					kept++;
				}
				pos = next;
			}
			return kept > 0 ? Encoding.UTF8.GetBytes("OK") : null;
		}

		static string Keep(string name, byte[] data)
		{
			int n = 1;
			while (File.Exists(Path.Combine(folder, name + "_" + n)))
			{
				n++;
			}
			string file = Path.Combine(folder, name + "_" + n);
			File.WriteAllBytes(file, data);
			return file;
		}

		static int IndexOf(byte[] haystack, byte[] needle, int start)
		{
			for (int i = Math.Max(0, start); i <= haystack.Length - needle.Length; i++)
			{
				int j = 0;
				while (j < needle.Length && haystack[i + j] == needle[j])
				{
					j++;
				}
				if (j == needle.Length)
				{
					return i;
				}
			}
			return -1;
		}

		// The same week key the game asks for (dmGame.GetWeekAndYearStringFromTodaysDate).
		static string GetWeekAndYearStringFromTodaysDate()
		{
			DateTime thedate = DateTime.Now;
			int weekNum = DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(thedate, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);
			if (weekNum == 52 && thedate.Month == 1)
			{
				thedate = new DateTime(thedate.Year - 1, thedate.Month, thedate.Day);
			}
			return "week_" + weekNum.ToString() + "_year_" + thedate.Year.ToString();
		}
	}
}
