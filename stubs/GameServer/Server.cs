// Stand-in for the game's server. Not the real one: a plain HTTP listener on loopback that keeps
// accounts, cards, balances, records, messages and leagues in memory and answers each call of the
// client (SSNet) from the request and that state, in the shapes the client parses:
// POST /<category>/<verb> with a JSON body, answered { "code": 0, "result": ..., side data }.
// It also serves the files under content/ (the master data, charts, sounds, images); a missing
// image is a blank PNG (85x120 for a small card picture) and a missing sound or video an empty (silent) file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class Server : IDisposable
	{
		public const int DefaultPort = 18080;
		public const int AssetVersion = 1;
		public const int MaxTicket = 5;
		public const int MaxGiftTicket = 10;
		public const int TicketChargeTermSec = 600;

		// error codes the client checks
		public const int ERROR_USER_INVALID_USER_ID = -3000;
		public const int ERROR_EMAIL_FORMAT_MISMATCHED = -3004;
		public const int ERROR_USER_ID_CONFLICTED = -3005;
		public const int ERROR_AUTHENTICATE_FAILED = -3013;
		public const int ERROR_TUTORIAL_ALREADY_COMPLETE = -3017;
		public const int ERROR_VALUE_MUST_BE_SPECIFIED = -3019;
		public const int ERROR_BAD_NICKNAME = -3022;
		public const int ERROR_NICKNAME_EXISTS = -3023;
		public const int ERROR_PASSWORD_TOO_SHORT = -3027;
		public const int ERROR_NOT_ENOUGH_MONEY = -4001;
		public const int ERROR_NO_TICKET = -4002;
		public const int ERROR_UNKNOWN_ITEM = -4003;
		public const int ERROR_BAD_RECEIPT = -4021;
		public const int ERROR_SESSION = -2001;
		public const int ERROR_UNKNOWN_API = -2002;
		public const int LEAGUE_IS_NOT_IN = -5002;

		/// <summary>A transparent PNG of the given size.</summary>
		private static byte[] BlankPng(int width, int height)
		{
			MemoryStream raw = new MemoryStream();
			using (System.IO.Compression.ZLibStream z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int y = 0; y < height; ++y) z.Write(row, 0, row.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			BigEndian(header, 0, width);
			BigEndian(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void BigEndian(byte[] b, int at, int value)
		{
			b[at] = (byte)(value >> 24); b[at + 1] = (byte)(value >> 16); b[at + 2] = (byte)(value >> 8); b[at + 3] = (byte)value;
		}

		private static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] head = new byte[8];
			BigEndian(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type).CopyTo(head, 4);
			png.Write(head, 0, 8);
			png.Write(data, 0, data.Length);
			uint crc = 0xffffffff;
			foreach (byte[] part in new byte[][] { Encoding.ASCII.GetBytes(type), data })
			{
				foreach (byte x in part)
				{
					crc ^= x;
					for (int k = 0; k < 8; ++k) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			byte[] tail = new byte[4];
			BigEndian(tail, 0, (int)~crc);
			png.Write(tail, 0, 4);
		}

		public static string DefaultContentDir
		{
			get { return Path.Combine(AppContext.BaseDirectory, "content"); }
		}

		public string BaseUrl { get; private set; }
		public int Port { get; private set; }
		public Action<string> OnLog;
		public readonly List<string> Log = new List<string>();

		private readonly HttpListener listener = new HttpListener();
		private readonly string contentDir;
		private readonly JObject master;
		private readonly Random random = new Random(1);
		private readonly object gate = new object();
		private readonly List<Account> accounts = new List<Account>();
		private readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		private long nextObjectID = 1000;
		private int minPassword, minNickname, maxNickname;

		private Server(int port, string contentDir)
		{
			this.contentDir = contentDir;
			master = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(contentDir, "Data/assetData.json")));
			minPassword = Config("MIN_PASSWORD_COUNT");
			minNickname = Config("MIN_NICKNAME_COUNT");
			maxNickname = Config("MAX_NICKNAME_COUNT");
			Port = port;
			BaseUrl = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(BaseUrl + "/");
		}

		/// <summary>Starts listening on loopback; port 0 takes a free one.</summary>
		public static Server Start(int port, string contentDir)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Server server = new Server(port, contentDir);
			server.listener.Start();
			new Thread(server.Serve) { IsBackground = true, Name = "game-server" }.Start();
			return server;
		}

		public void Dispose()
		{
			try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
		}

		private void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Write(string line)
		{
			lock (Log) Log.Add(line);
			Action<string> log = OnLog;
			if (log != null) log(line);
		}

		private void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/');
			byte[] body;
			string type = "application/json";
			int status = 200;
			try
			{
				if (context.Request.HttpMethod == "POST")
				{
					string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					JObject request = text.Length == 0 ? new JObject() : JObject.Parse(text);
					JObject answer;
					lock (gate) answer = Call(path, request);
					Write("api " + path + " -> " + answer["code"]);
					body = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
				}
				else
				{
					body = ContentFile(path, out type);
					Write("file " + path + (body == null ? " -> 404" : ""));
					if (body == null) { status = 404; body = new byte[0]; }
				}
			}
			catch (Exception e)
			{
				Write("error " + path + ": " + e.Message);
				status = 500;
				body = Encoding.UTF8.GetBytes(e.Message);
			}
			try
			{
				context.Response.StatusCode = status;
				context.Response.ContentType = type;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
			catch (Exception) { }
		}

		//--------------------------------------------------------------------------------
		// files
		//--------------------------------------------------------------------------------
		private byte[] ContentFile(string path, out string type)
		{
			type = "application/octet-stream";
			string full = Path.GetFullPath(Path.Combine(contentDir, Uri.UnescapeDataString(path)));
			if (!full.StartsWith(Path.GetFullPath(contentDir))) return null;
			if (System.IO.File.Exists(full))
			{
				if (full.EndsWith(".json"))
				{
					type = "application/json";
					return Encoding.UTF8.GetBytes(System.IO.File.ReadAllText(full).Replace("{SERVER}", BaseUrl));
				}
				return System.IO.File.ReadAllBytes(full);
			}
			// a small card picture is 85x120, the cell the loading scene copies it into
			if (path.EndsWith("_s.png")) { type = "image/png"; return BlankPng(85, 120); }
			if (path.EndsWith(".png")) { type = "image/png"; return BlankPng(1, 1); }
			if (path.EndsWith(".ogg") || path.EndsWith(".webm")) return new byte[0];
			return null;
		}

		//--------------------------------------------------------------------------------
		// master data
		//--------------------------------------------------------------------------------
		private IEnumerable<JObject> Table(string name)
		{
			return master[name].Children<JObject>();
		}

		private JObject Row(string table, string id)
		{
			return Table(table).FirstOrDefault(r => (string)r["id"] == id);
		}

		private int Config(string id)
		{
			return (int)Row("ConfigData", id)["integerValue"];
		}

		//--------------------------------------------------------------------------------
		// state
		//--------------------------------------------------------------------------------
		private class Account
		{
			public string userID, password, email, provider;
			public JObject user, cards, game, music, store, messages, league;
			public readonly List<string> giftSenders = new List<string>();
			public readonly List<string> newMessages = new List<string>();
			public string gameSessionID;
			public readonly List<string> openTransactions = new List<string>();
		}

		public string NewUuid()
		{
			return Guid.NewGuid().ToString("N");
		}

		private JObject Owned(string uuid)
		{
			JObject o = new JObject();
			o["objectID"] = ++nextObjectID;
			o["uuid"] = uuid ?? NewUuid();
			return o;
		}

		private static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		private Account Create(string nickname)
		{
			Account a = new Account();
			a.userID = NewUuid();
			a.password = NewUuid().Substring(0, 12);
			a.provider = "TEMP";
			a.user = Owned(null);
			a.user["nickname"] = nickname;
			a.user["isoCode"] = "US";
			a.user["profileImage"] = "";
			a.user["facebookID"] = null;
			a.user["isTutorialComplete"] = false;
			a.user["nicknameChanger"] = 1;
			a.user["authProvider"] = new JObject();
			SetAuth(a);
			a.cards = Owned(null);
			a.cards["maxCardCount"] = 50;
			a.cards["cardEntry"] = new JObject();
			a.cards["cardBonusEffect"] = new JObject();
			a.game = Owned(null);
			a.game["playMusicID"] = null;
			a.game["sessionID"] = null;
			a.game["lastCharge"] = Now();
			a.game["playTicket"] = MaxTicket;
			a.game["giftPoint"] = 0;
			a.game["challengeMission"] = NextMission();
			a.music = Owned(null);
			a.music["challengeMusicID"] = (string)a.game["challengeMission"]["musicDataID"];
			a.music["difficultTypeID"] = "EASY";
			a.music["musicRecords"] = new JObject();
			a.store = Owned(null);
			a.store["cash"] = 50;
			a.store["gold"] = 5000;
			a.store["maxCardExpandCount"] = 0;
			a.messages = Owned(null);
			a.messages["box"] = new JObject();
			a.league = Owned(null);
			a.league["leagueClass"] = (string)Table("LeagueType").First()["id"];
			a.league["leagueID"] = "league_" + ((string)a.league["leagueClass"]).ToLower() + "_1";
			a.league["isActive"] = true;
			a.league["isStandBy"] = false;
			a.league["playOffBenefit"] = new JObject();
			accounts.Add(a);
			return a;
		}

		private void SetAuth(Account a)
		{
			JObject auth = new JObject();
			auth["provider"] = a.provider;
			auth["userID"] = a.provider == "TEMP" ? a.userID : a.email;
			auth["email"] = a.email;
			JObject providers = new JObject();
			providers[a.provider] = auth;
			a.user["authProvider"] = providers;
		}

		private JObject NextMission()
		{
			JObject music = Table("MusicData").First(m => !(bool)m["isLocked"]);
			JObject mission = new JObject();
			mission["musicDataID"] = music["id"];
			mission["missionTypeID"] = "SCORE";
			mission["achieveReference"] = 10000;
			mission["providableTypeID"] = "MONEY_GOLD";
			mission["provideOptionTypes"] = "NORMAL";
			mission["benefitQuantity"] = 100;
			return mission;
		}

		//--------------------------------------------------------------------------------
		// cards
		//--------------------------------------------------------------------------------
		private JObject NewCard(string gotcha)
		{
			JObject[] cards = Table("CardData").ToArray();
			JObject data = cards[random.Next(cards.Length)];
			JObject rates = Row("CardGotchaData", gotcha) ?? Row("CardGotchaData", "CARD_NORMAL_GOTCHA");
			string grade = (string)rates["minGrade"];
			double roll = random.NextDouble(), sum = 0;
			foreach (string g in new string[] { "SM", "S", "A", "B", "C" })
			{
				sum += (double)rates[g];
				if (roll < sum) { grade = g; break; }
			}
			return CardOf(data, grade, 1);
		}

		private JObject CardOf(JObject data, string grade, int level)
		{
			JObject card = Owned(null);
			card["cardDataID"] = data["id"];
			card["artistDataID"] = data["artist"];
			card["teamDataID"] = data["team"];
			card["grade"] = grade;
			SetLevel(card, level);
			card["isEquip"] = false;
			card["createdAt"] = Now();
			return card;
		}

		private void SetLevel(JObject card, int level)
		{
			JObject balance = Row("CardBalanceData", (string)card["grade"] + "." + level);
			card["level"] = level;
			card["groupScore"] = (int)balance["groupScore"];
			card["energy"] = (int)balance["energy"];
			card["statSummary"] = (int)balance["groupScore"] + (int)balance["energy"];
		}

		private JObject Entry(Account a)
		{
			return (JObject)a.cards["cardEntry"];
		}

		/// <summary>The owned card with this uuid; null for none or no uuid.</summary>
		private JObject Card(Account a, string uuid)
		{
			return uuid == null ? null : (JObject)Entry(a)[uuid];
		}

		private JArray GiveCards(Account a, int count, string gotcha)
		{
			JArray given = new JArray();
			for (int i = 0; i < count; ++i)
			{
				JObject card = NewCard(gotcha);
				Entry(a)[(string)card["uuid"]] = card;
				given.Add(card);
			}
			return given;
		}

		/// <summary>Per team: the lowest grade when every slot is filled, and the theme shared by two or more equipped cards.</summary>
		private void UpdateBonus(Account a)
		{
			JObject bonus = new JObject();
			string[] order = Table("CardGradeType").OrderBy(g => (int)g["value"]).Select(g => (string)g["id"]).ToArray();
			foreach (JObject team in Table("TeamData"))
			{
				List<JObject> equipped = Entry(a).Properties().Select(p => (JObject)p.Value)
					.Where(c => (bool)c["isEquip"] && (string)c["teamDataID"] == (string)team["id"]).ToList();
				JObject effect = Owned(null);
				string total = equipped.Count == (int)team["memberNumber"]
					? equipped.Select(c => (string)c["grade"]).OrderBy(g => Array.IndexOf(order, g)).First() : null;
				effect["totalGrade"] = total;
				effect["cardGradeBonusDataID"] = total;
				var theme = equipped.GroupBy(c => (string)Row("CardData", (string)c["cardDataID"])["theme"])
					.OrderByDescending(g => g.Count()).FirstOrDefault();
				bool shared = theme != null && theme.Count() >= 2;
				effect["cardThemeDataID"] = shared ? theme.Key : null;
				effect["cardThemeLevel"] = shared ? theme.Count() - 1 : 0;
				bonus[(string)team["id"]] = effect;
			}
			a.cards["cardBonusEffect"] = bonus;
		}

		/// <summary>Equips, for each artist, the owned card with the best stats.</summary>
		private void AutoEquip(Account a)
		{
			foreach (var artist in Entry(a).Properties().Select(p => (JObject)p.Value).GroupBy(c => (string)c["artistDataID"]))
			{
				JObject best = artist.OrderByDescending(c => (int)c["statSummary"]).First();
				foreach (JObject c in artist) c["isEquip"] = c == best;
			}
			UpdateBonus(a);
		}

		//--------------------------------------------------------------------------------
		// benefits
		//--------------------------------------------------------------------------------
		/// <summary>Credits one providable item and describes it as the client's ReceivedBenefit map entry.</summary>
		private void Provide(Account a, JObject map, string itemType, string options, int quantity)
		{
			Provide(a, map, itemType, options, quantity, true);
		}

		/// <param name="mailWhenFull">cards that do not fit the inventory go to the mailbox as a
		/// sealed pack, as an inventory-full message</param>
		private void Provide(Account a, JObject map, string itemType, string options, int quantity, bool mailWhenFull)
		{
			JObject entry = new JObject();
			entry["provideOptionTypes"] = options;
			entry["quantity"] = quantity;
			entry["context"] = null;
			switch (itemType)
			{
				case "MONEY_CASH": a.store["cash"] = (int)a.store["cash"] + quantity; break;
				case "MONEY_GOLD": a.store["gold"] = (int)a.store["gold"] + quantity; break;
				case "GAME_PLAY_TICKET": a.game["playTicket"] = (int)a.game["playTicket"] + quantity; break;
				case "USER_NICKNAME_CHANGER": a.user["nicknameChanger"] = (int)a.user["nicknameChanger"] + quantity; break;
				case "CARD_INVEN_EXPAND": a.cards["maxCardCount"] = (int)a.cards["maxCardCount"] + quantity; break;
				case "CARD":
					if (mailWhenFull && Entry(a).Count + quantity > (int)a.cards["maxCardCount"])
					{
						JObject message = Owned(null);
						message["subject"] = "@LocaleData:system_message_card_count_overflow_subject";
						message["description"] = "";
						JObject item = Owned(null);
						item["providableTypeID"] = itemType;
						item["provideOptionTypes"] = options;
						item["quantity"] = quantity;
						message["attachment"] = new JArray(item);
						((JObject)a.messages["box"])[(string)message["uuid"]] = message;
						a.newMessages.Add((string)message["uuid"]);
						break;
					}
					string gotcha = options.Split('|').FirstOrDefault(o => o.StartsWith("CARD_")) ?? "CARD_NORMAL_GOTCHA";
					entry["context"] = GiveCards(a, quantity, gotcha);
					break;
			}
			map[itemType] = entry;
		}

		private bool Pay(Account a, string paymentType, int price)
		{
			string key = paymentType == "CASH" ? "cash" : "gold";
			if ((int)a.store[key] < price) return false;
			a.store[key] = (int)a.store[key] - price;
			return true;
		}

		//--------------------------------------------------------------------------------
		// league
		//--------------------------------------------------------------------------------
		private List<Account> Members(Account a)
		{
			return accounts.Where(m => (string)m.league["leagueID"] == (string)a.league["leagueID"]).ToList();
		}

		private static long TotalScore(Account a)
		{
			return ((JObject)a.music["musicRecords"]).Properties().Sum(p => (long)(int)p.Value["weeklyHighscore"]);
		}

		private JObject RankingRow(Account m)
		{
			JObject row = new JObject();
			row["objectID"] = m.league["objectID"];
			row["uuid"] = m.user["uuid"];
			row["profileImage"] = m.user["profileImage"];
			row["nickname"] = m.user["nickname"];
			row["isoCode"] = m.user["isoCode"];
			row["totalScore"] = TotalScore(m);
			JObject leaders = new JObject(), scores = new JObject();
			foreach (JProperty p in ((JObject)m.music["musicRecords"]).Properties())
			{
				scores[p.Name] = p.Value["weeklyHighscore"];
				if (p.Value["leaderCard"].Type != JTokenType.Null) leaders[p.Name] = p.Value["leaderCard"];
			}
			row["leaderCardList"] = leaders;
			row["scores"] = scores;
			return row;
		}

		/// <summary>
		/// Ends the league season: each member of a league gets a play-off benefit by final rank
		/// (promoted from the top of the table, degraded from the bottom) and the weekly scores start
		/// again. The real server does this on its weekly schedule.
		/// </summary>
		public void EndSeason()
		{
			lock (gate)
			{
				foreach (var league in accounts.GroupBy(m => (string)m.league["leagueID"]).ToList())
				{
					List<Account> ranked = league.OrderByDescending(TotalScore).ToList();
					JObject playoff = Row("LeaguePlayoffData", (string)ranked[0].league["leagueClass"]);
					JObject[] classes = Table("LeagueType").OrderBy(t => (int)t["value"]).ToArray();
					JArray history = new JArray(ranked.Select(RankingRow));
					for (int i = 0; i < ranked.Count; ++i)
					{
						Account m = ranked[i];
						string now = (string)m.league["leagueClass"];
						int index = Array.FindIndex(classes, t => (string)t["id"] == now);
						string state = i < (int)playoff["promote"] && index + 1 < classes.Length ? "PROMOTE"
							: ranked.Count - i <= (int)playoff["degrade"] && index > 0 ? "DEGRADE" : "STAY";
						string future = state == "PROMOTE" ? (string)classes[index + 1]["id"] : state == "DEGRADE" ? (string)classes[index - 1]["id"] : now;
						int grade = Math.Min(3, i + 1);
						JObject reward = Row("LeagueBenefitData", now + "." + grade);
						JObject benefit = Owned(null);
						benefit["leagueID"] = m.league["leagueID"];
						benefit["leagueClass"] = now;
						benefit["futureLeagueClass"] = future;
						benefit["leagueStateTypeID"] = state;
						benefit["finalGrade"] = i + 1;
						benefit["itemType"] = reward["itemType"];
						benefit["provideOptionTypes"] = reward["provideOptionTypes"];
						benefit["quantity"] = reward["quantity"];
						benefit["createdAt"] = Now();
						JObject h = new JObject();
						h["leagueTypeValue"] = index;
						h["promote"] = playoff["promote"];
						h["degrade"] = playoff["degrade"];
						h["ranking"] = history;
						benefit["history"] = h;
						((JObject)m.league["playOffBenefit"])[(string)benefit["uuid"]] = benefit;
						m.league["leagueClass"] = future;
						m.league["leagueID"] = "league_" + future.ToLower() + "_1";
						foreach (JProperty p in ((JObject)m.music["musicRecords"]).Properties()) p.Value["weeklyHighscore"] = 0;
					}
				}
			}
		}

		/// <summary>A league member sends the player a gift ticket (another player's action on the real server).</summary>
		public void SendGiftTicket(string fromNickname, string toNickname)
		{
			lock (gate)
			{
				Account from = accounts.First(m => (string)m.user["nickname"] == fromNickname);
				Account to = accounts.First(m => (string)m.user["nickname"] == toNickname);
				to.giftSenders.Add((string)from.user["uuid"]);
			}
		}

		//--------------------------------------------------------------------------------
		// API
		//--------------------------------------------------------------------------------
		private static JObject Ok(JToken result)
		{
			JObject answer = new JObject();
			answer["code"] = 0;
			if (result != null) answer["result"] = result;
			return answer;
		}

		private static JObject Fail(int code)
		{
			JObject answer = new JObject();
			answer["code"] = code;
			return answer;
		}

		private JObject Envelope(Account a)
		{
			UpdateBonus(a);
			JObject e = new JObject();
			e["userAccount"] = a.user;
			e["cardAccount"] = a.cards;
			e["gameAccount"] = a.game;
			e["musicAccount"] = a.music;
			e["storeAccount"] = a.store;
			e["messageAccount"] = a.messages;
			e["leagueAccount"] = a.league;
			JObject ticket = new JObject();
			ticket["max"] = MaxTicket;
			ticket["maxGift"] = MaxGiftTicket;
			ticket["chargeTermSec"] = TicketChargeTermSec;
			e["playTicket"] = ticket;
			return e;
		}

		private int CheckNickname(string nickname)
		{
			if (string.IsNullOrEmpty(nickname)) return ERROR_VALUE_MUST_BE_SPECIFIED;
			if (nickname.Length < minNickname || nickname.Length > maxNickname || nickname.Contains(" ")) return ERROR_BAD_NICKNAME;
			foreach (JObject bad in Table("BadNicknameData"))
			{
				string keyword = (string)bad["keyword"];
				if ((bool)bad["strict"] ? nickname.ToLower() == keyword : nickname.ToLower().Contains(keyword)) return ERROR_BAD_NICKNAME;
			}
			if (accounts.Any(m => (string)m.user["nickname"] == nickname)) return ERROR_NICKNAME_EXISTS;
			return 0;
		}

		private int CheckEmail(string email, string password)
		{
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return ERROR_VALUE_MUST_BE_SPECIFIED;
			if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return ERROR_EMAIL_FORMAT_MISMATCHED;
			if (password.Length < minPassword) return ERROR_PASSWORD_TOO_SHORT;
			if (accounts.Any(m => m.email == email)) return ERROR_USER_ID_CONFLICTED;
			return 0;
		}

		private JObject Call(string path, JObject q)
		{
			if (path == "system/getTimestamp") return Ok(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
			if (path == "system/updateCheck")
			{
				if ((int?)q["assetVersion"] >= AssetVersion) return Ok(null);
				JObject update = new JObject();
				update["version"] = AssetVersion;
				update["url"] = BaseUrl + "/Data/assetData.json";
				return Ok(update);
			}
			if (path == "user/create")
			{
				string nickname = (string)q["nickname"];
				int code = CheckNickname(nickname);
				if (code != 0) return Fail(code);
				Account a = Create(nickname);
				JObject auth = new JObject();
				auth["provider"] = "TEMP";
				auth["userID"] = a.userID;
				auth["email"] = null;
				auth["password"] = a.password;
				return Ok(auth);
			}
			if (path == "user/login")
			{
				string provider = (string)q["provider"], id = (string)q["userID"], password = (string)q["password"];
				if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password)) return Fail(ERROR_VALUE_MUST_BE_SPECIFIED);
				Account a = accounts.FirstOrDefault(m => provider == "TEMP" ? m.userID == id && m.provider == "TEMP" : m.email == id);
				if (a == null) return Fail(ERROR_USER_INVALID_USER_ID);
				if (a.password != password) return Fail(ERROR_AUTHENTICATE_FAILED);
				foreach (string old in sessions.Where(p => p.Value == a).Select(p => p.Key).ToList()) sessions.Remove(old);
				string session = NewUuid();
				sessions[session] = a;
				a.game["sessionID"] = session;
				return Ok(Envelope(a));
			}

			Account me;
			string sessionID = (string)q["session"];
			if (sessionID == null || !sessions.TryGetValue(sessionID, out me)) return Fail(ERROR_SESSION);
			JObject answer = Call(me, path, q);
			if (me.newMessages.Count > 0 && (int)answer["code"] == 0)
			{
				answer["newMessages"] = new JArray(me.newMessages);
				me.newMessages.Clear();
			}
			return answer;
		}

		private JObject Call(Account a, string path, JObject q)
		{
			switch (path)
			{
			//---------------------------------------------------------------- user
			case "user/putAuthVendor":
			{
				string email = (string)q["email"], password = (string)q["password"];
				int code = CheckEmail(email, password);
				if (code != 0) return Fail(code);
				a.email = email;
				a.password = password;
				a.provider = "SSNET";
				SetAuth(a);
				JObject reward = new JObject();
				Provide(a, reward, "CARD", "CARD_PREMIUM_GOTCHA", 5);
				return Ok(reward);
			}
			case "user/changeEmail":
			{
				if (a.password != (string)q["password"]) return Fail(ERROR_USER_INVALID_USER_ID);
				int code = CheckEmail((string)q["email"], (string)q["password"]);
				if (code != 0) return Fail(code);
				a.email = (string)q["email"];
				SetAuth(a);
				return Ok(null);
			}
			case "user/changePassword":
			{
				string next = (string)q["newPassword"];
				if (string.IsNullOrEmpty(next)) return Fail(ERROR_VALUE_MUST_BE_SPECIFIED);
				if (a.password != (string)q["password"]) return Fail(ERROR_USER_INVALID_USER_ID);
				if (next.Length < minPassword) return Fail(ERROR_PASSWORD_TOO_SHORT);
				a.password = next;
				return Ok(null);
			}
			case "user/leave":
				if (a.password != (string)q["password"]) return Fail(ERROR_USER_INVALID_USER_ID);
				accounts.Remove(a);
				sessions.Remove((string)q["session"]);
				return Ok(null);
			case "user/changeNickname":
			{
				string nickname = (string)q["nickname"];
				int code = CheckNickname(nickname);
				if (code != 0) return Fail(code);
				if ((int)a.user["nicknameChanger"] <= 0) return Fail(ERROR_NOT_ENOUGH_MONEY);
				a.user["nickname"] = nickname;
				a.user["nicknameChanger"] = (int)a.user["nicknameChanger"] - 1;
				return Ok(null);
			}
			case "user/changeProfileImageWithURL":
				a.user["profileImage"] = (string)q["url"];
				return Ok(null);
			case "user/changeIsoCode":
				a.user["isoCode"] = (string)q["isoCode"] ?? "";
				return Ok(null);
			case "user/tutorialComplete":
			{
				if ((bool)a.user["isTutorialComplete"]) return Fail(ERROR_TUTORIAL_ALREADY_COMPLETE);
				a.user["isTutorialComplete"] = true;
				JObject reward = new JObject();
				Provide(a, reward, "CARD", "CARD_NORMAL_GOTCHA", 30);
				return Ok(reward);
			}
			//---------------------------------------------------------------- card
			case "card/sell":
			{
				JObject card = Card(a, (string)q["uuid"]);
				if (card == null) return Fail(ERROR_UNKNOWN_ITEM);
				a.store["gold"] = (int)a.store["gold"] + (int)Row("CardGradeType", (string)card["grade"])["sellPrice"];
				Entry(a).Remove((string)q["uuid"]);
				UpdateBonus(a);
				return Ok(null);
			}
			case "card/equip":
			case "card/dequip":
			{
				JObject card = Card(a, (string)q["uuid"]);
				if (card == null) return Fail(ERROR_UNKNOWN_ITEM);
				JObject replaced = Card(a, (string)q["replacedUuid"]);
				if (replaced != null) replaced["isEquip"] = false;
				card["isEquip"] = path == "card/equip";
				UpdateBonus(a);
				return Ok(null);
			}
			case "card/autoEquip":
				AutoEquip(a);
				return Ok(null);
			case "card/multiEquip":
				foreach (JObject pair in q["list"].Children<JObject>())
				{
					JObject card = Card(a, (string)pair["equipCardUUID"]);
					JObject replaced = Card(a, (string)pair["equippedCardUUID"]);
					if (replaced != null) replaced["isEquip"] = false;
					if (card != null) card["isEquip"] = true;
				}
				UpdateBonus(a);
				return Ok(null);
			case "card/intensify":
			{
				JObject card = Card(a, (string)q["uuid"]);
				List<JObject> materials = q["materials"].Values<string>().Select(uuid => Card(a, uuid)).ToList();
				if (card == null || materials.Contains(null)) return Fail(ERROR_UNKNOWN_ITEM);
				// each step costs what the client charges for it: the material's grade and level in the
				// card's row before the steps (MaterialCardInfo.SetProbability), 0 outside C/B/A/S 1 to 5
				JObject prices = Row("CardIntensifyData", (string)card["grade"] + "." + card["level"]);
				if (!Pay(a, "GOLD", materials.Sum(m => (int?)prices[(string)m["grade"] + m["level"] + "Price"] ?? 0))) return Fail(ERROR_NOT_ENOUGH_MONEY);
				JArray context = new JArray();
				foreach (JObject material in materials)
				{
					int level = (int)card["level"];
					JObject rates = Row("CardIntensifyData", (string)card["grade"] + "." + level);
					double rate = (double)rates[(string)material["grade"] == "SM" ? "S5" : (string)material["grade"] + material["level"]];
					bool success = level < 5 && random.NextDouble() < rate;
					if (success) SetLevel(card, level + 1);
					context.Add(success);
					Entry(a).Remove((string)material["uuid"]);
				}
				UpdateBonus(a);
				JObject result = new JObject();
				result["card"] = card;
				result["context"] = context;
				return Ok(result);
			}
			//---------------------------------------------------------------- music and game
			case "music/getRank":
			{
				string music = (string)q["musicID"];
				List<Account> played = accounts.Where(m => ((JObject)m.music["musicRecords"])[music] != null)
					.OrderBy(m => (int)m.music["musicRecords"][music]["highscore"]).ToList();
				JArray list = new JArray();
				foreach (Account m in played)
				{
					JObject row = new JObject();
					row["nickname"] = m.user["nickname"];
					row["profileImage"] = m.user["profileImage"];
					row["isoCode"] = m.user["isoCode"];
					JToken leader = m.music["musicRecords"][music]["leaderCard"];
					row["leaderCard"] = leader.Type == JTokenType.Null ? JObject.FromObject(new { uuid = "" }) : leader;
					row["score"] = (long)(int)m.music["musicRecords"][music]["highscore"];
					list.Add(row);
				}
				JObject result = new JObject();
				result["myRank"] = played.Contains(a) ? played.Count - played.IndexOf(a) : 0;
				result["totalMember"] = played.Count;
				result["rankList"] = list;
				return Ok(result);
			}
			case "music/select":
				a.game["playMusicID"] = q["musicID"];
				a.music["difficultTypeID"] = q["difficultTypeID"];
				return Ok(null);
			case "game/play":
			{
				if ((int)a.game["playTicket"] <= 0) return Fail(ERROR_NO_TICKET);
				if ((int)a.game["playTicket"] == MaxTicket) a.game["lastCharge"] = Now();
				a.game["playTicket"] = (int)a.game["playTicket"] - 1;
				a.gameSessionID = NewUuid();
				JObject result = new JObject();
				result["gameSessionID"] = a.gameSessionID;
				return Ok(result);
			}
			case "game/over":
				a.gameSessionID = null;
				return Ok(null);
			case "game/complete":
				return Complete(a, q);
			//---------------------------------------------------------------- league
			case "league/getRank":
			{
				if (!(bool)a.league["isActive"]) return Fail(LEAGUE_IS_NOT_IN);
				JObject result = new JObject();
				result["leagueID"] = a.league["leagueID"];
				result["updatedAt"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
				result["ranking"] = new JArray(Members(a).Select(RankingRow));
				JObject answer = Ok(result);
				if (a.giftSenders.Count > 0)
				{
					answer["leagueGiftSenders"] = new JArray(a.giftSenders.Select(s => JObject.FromObject(new { sender = s, leagueID = (string)a.league["leagueID"] })));
				}
				return answer;
			}
			case "league/getMySummary":
				return Ok(a.league);
			case "league/takePlayOffBenefit":
			{
				JObject benefits = (JObject)a.league["playOffBenefit"];
				JObject benefit = (JObject)benefits[(string)q["uuid"]];
				if (benefit == null) return Fail(ERROR_UNKNOWN_ITEM);
				benefits.Remove((string)q["uuid"]);
				JObject reward = new JObject();
				Provide(a, reward, (string)benefit["itemType"], (string)benefit["provideOptionTypes"], (int)benefit["quantity"]);
				return Ok(reward);
			}
			case "league/takeLeagueGiftAll":
			{
				int room = Math.Max(0, MaxGiftTicket - (int)a.game["playTicket"]);
				a.game["playTicket"] = (int)a.game["playTicket"] + Math.Min(room, a.giftSenders.Count);
				a.giftSenders.Clear();
				return Ok(null);
			}
			//---------------------------------------------------------------- message
			case "message/session":
				return Ok(a.messages);
			case "message/takeAttachmentAll":
			{
				JArray result = new JArray();
				foreach (JProperty message in ((JObject)a.messages["box"]).Properties())
				{
					JObject reward = new JObject();
					foreach (JObject item in message.Value["attachment"].Children<JObject>())
					{
						Provide(a, reward, (string)item["providableTypeID"], (string)item["provideOptionTypes"], (int)item["quantity"], false);
					}
					result.Add(reward);
				}
				a.messages["box"] = new JObject();
				return Ok(result);
			}
			//---------------------------------------------------------------- store
			case "store/buyCashBegin":
			{
				if (Row("CashStoreData", (string)q["id"]) == null) return Fail(ERROR_UNKNOWN_ITEM);
				string transaction = NewUuid() + ":" + (string)q["id"];
				a.openTransactions.Add(transaction);
				JObject result = new JObject();
				result["transactionID"] = transaction;
				return Ok(result);
			}
			case "store/buyCashCommit":
			{
				// The stand-in has no store to ask: a receipt is Base64 text naming the open
				// transaction it paid for (a retried purchase names the one it was begun under).
				string paid;
				try { paid = Encoding.UTF8.GetString(Convert.FromBase64String((string)q["receipt"] ?? "")); }
				catch (FormatException) { return Fail(ERROR_BAD_RECEIPT); }
				if (!a.openTransactions.Contains(paid) || !a.openTransactions.Contains((string)q["transactionID"] ?? "")) return Fail(ERROR_BAD_RECEIPT);
				JObject row = Row("CashStoreData", paid.Substring(paid.IndexOf(':') + 1));
				a.store["cash"] = (int)a.store["cash"] + (int)row["quantity"] + (int)row["bonusQuantity"];
				a.openTransactions.Remove(paid);
				a.openTransactions.Remove((string)q["transactionID"]);
				return Ok(null);
			}
			case "store/buyCashClose":
				a.openTransactions.Remove((string)q["transactionID"] ?? "");
				return Ok(null);
			case "store/buyGold": return Buy(a, "GoldStoreData", (string)q["id"]);
			case "store/buyPlayTicket": return Buy(a, "PlayTicketStoreData", (string)q["id"]);
			case "store/buyCardPack": return Buy(a, "CardStoreData", (string)q["id"]);
			case "store/buyCardInvenExpand":
			{
				JObject answer = Buy(a, "CardInvenExpandStoreData", (string)q["id"]);
				if ((int)answer["code"] == 0) a.store["maxCardExpandCount"] = (int)a.store["maxCardExpandCount"] + 1;
				return answer;
			}
			case "store/buyNicknameChanger": return Buy(a, "NicknameChangerStoreData", (string)q["id"]);
			}
			return Fail(ERROR_UNKNOWN_API);
		}

		private JObject Buy(Account a, string table, string id)
		{
			JObject row = Row(table, id);
			if (row == null) return Fail(ERROR_UNKNOWN_ITEM);
			int price = (int)(float)row["price"];
			if (table == "CardInvenExpandStoreData")
			{
				price = (int)(price * Math.Pow((double)row["priceRate"], (int)a.store["maxCardExpandCount"]));
			}
			if (!Pay(a, (string)row["paymentType"], price)) return Fail(ERROR_NOT_ENOUGH_MONEY);
			JObject reward = new JObject();
			Provide(a, reward, (string)row["itemType"], (string)row["provideOptionTypes"], (int)row["quantity"] + (int)row["bonusQuantity"]);
			return Ok(table == "CardStoreData" ? reward : null);
		}

		private JObject Complete(Account a, JObject q)
		{
			if (a.gameSessionID == null || a.gameSessionID != (string)q["gameSessionID"]) return Fail(ERROR_SESSION);
			a.gameSessionID = null;
			string music = (string)a.game["playMusicID"];
			int score = (int)q["totalScore"];
			JObject records = (JObject)a.music["musicRecords"];
			JObject record = (JObject)records[music];
			if (record == null)
			{
				record = Owned(null);
				record["highscore"] = 0;
				record["weeklyHighscore"] = 0;
				record["leaderCard"] = null;
				record["easyScoreTypeValue"] = null;
				record["normalScoreTypeValue"] = null;
				record["hardScoreTypeValue"] = null;
				records[music] = record;
			}
			List<Account> before = Members(a).Where(m => m != a && TotalScore(m) >= TotalScore(a)).ToList();
			JObject leader = Card(a, (string)q["leaderCardUUID"]);
			if (score > (int)record["highscore"])
			{
				record["highscore"] = score;
				record["leaderCard"] = leader;
			}
			if (score > (int)record["weeklyHighscore"]) record["weeklyHighscore"] = score;
			// the star of the difficulty played, from the share of missed notes as the client works it
			// out (SSC.CalcMusicStarCountByMissRate); a better one already recorded stays
			JObject balance = Row("MusicBalanceData", (string)Row("MusicData", music)["balance"]);
			int miss = (int)q["miss"], good = (int)q["good"], perfect = (int)q["perfect"], superPerfect = (int)q["superPerfect"];
			float missPercent = miss * 100f / (miss + good + perfect + superPerfect);
			int stars = (int)balance["threeStarMaxMiss"] >= missPercent ? 3 : (int)balance["twoStarMaxMiss"] >= missPercent ? 2 : (int)balance["oneStarMaxMiss"] >= missPercent ? 1 : 0;
			JObject difficult = Row("DifficultType", (string)a.music["difficultTypeID"]);
			string field = ((string)difficult["id"]).ToLowerInvariant() + "ScoreTypeValue";
			int star = (int)difficult["value"] * 3 + stars - 1;
			if (stars > 0 && (record[field].Type == JTokenType.Null || (int)record[field] < star)) record[field] = star;
			// the rating the result pays in gold, as IngameScene works it out: score / RP_BONUS_REVISION +
			// RP_BONUS + the difficulty's bonus × the judgement score of the most frequent hit (ties to the higher)
			string judged = perfect > superPerfect ? (good > perfect ? "GOOD" : "PERFECT") : good > superPerfect ? "GOOD" : "SPERFECT";
			float rating = score / (int)Row("InGameConfigData", "RP_BONUS_REVISION")["integerValue"] + (int)Row("InGameConfigData", "RP_BONUS")["integerValue"]
				+ (int)Row("InGameConfigData", "RP_BONUS_" + (string)difficult["id"])["integerValue"] * (float)Row("InGameConfigData", "JUDGEMENT_SCORE_" + judged)["doubleValue"];
			a.store["gold"] = (int)a.store["gold"] + (int)rating;

			JObject answer = Ok(null);
			JObject mission = (JObject)a.game["challengeMission"];
			if ((bool)q["isMissionCompleted"] && mission != null && (string)mission["musicDataID"] == music && score >= (int)mission["achieveReference"])
			{
				JObject reward = new JObject();
				Provide(a, reward, (string)mission["providableTypeID"], (string)mission["provideOptionTypes"], (int)mission["benefitQuantity"]);
				answer["missionRewards"] = reward;
				a.game["challengeMission"] = NextMission();
				answer["challengeMission"] = a.game["challengeMission"];
			}
			long total = TotalScore(a);
			answer["leagueOverwhelm"] = new JArray(before.Where(m => TotalScore(m) < total).Select(m => ((long)m.league["objectID"]).ToString()));
			return answer;
		}
	}
}
