using System;
using System.IO;
using UnityEngine;

/// <summary>Every test runs the engine stand-in headless, with its data under a fresh temp folder.</summary>
public static class TestEnv
{
	public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	static TestEnv()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
	}

	/// <summary>A fresh engine over an emptied data folder (no installed data, no saved account).</summary>
	public static void Start()
	{
		Host.Shutdown();
		// a fresh program: popups are allowed again whatever the last test left
		Popup.Active = true;
		typeof(Tutorial).GetProperty("IsOpen").SetValue(null, false);
		Engine.Reset();
		if(Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}

	/// <summary>The server stand-in in process on a free port, and the game started from scene 0 against it.</summary>
	public static GameServer.Server Boot()
	{
		Start();
		GameServer.Server server = GameServer.Server.Start(0, GameServer.Server.DefaultContentDir);
		Host.Boot(server.BaseUrl);
		return server;
	}

	/// <summary>Boots and waits for the title's Login / New Game choice.</summary>
	public static GameServer.Server BootToTitle()
	{
		GameServer.Server server = Boot();
		Xunit.Assert.True(StepUntil(() => Title != null && Title.State == TitleScene.STATE.Select, 20000));
		return server;
	}

	/// <summary>Another client's call to the server, to set up an account before the game starts.</summary>
	public static Newtonsoft.Json.Linq.JObject Api(GameServer.Server server, string path, object body)
	{
		using(System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(body);
			string answer = http.PostAsync(server.BaseUrl + "/" + path, new System.Net.Http.StringContent(json)).Result.Content.ReadAsStringAsync().Result;
			return Newtonsoft.Json.Linq.JObject.Parse(answer);
		}
	}

	/// <summary>The player's account as the server holds it: what the next login reads.</summary>
	public static Newtonsoft.Json.Linq.JToken ServerAccount(GameServer.Server server)
	{
		return Api(server, "user/login", new { provider = "TEMP", userID = UserAccount.UserId, password = UserAccount.Password })["result"];
	}

	/// <summary>A guest who has played the tutorial, made through the server; returns its session.</summary>
	public static string Guest(GameServer.Server server, string nickname, out string userID, out string password)
	{
		Newtonsoft.Json.Linq.JObject auth = (Newtonsoft.Json.Linq.JObject)Api(server, "user/create", new { nickname = nickname })["result"];
		userID = (string)auth["userID"];
		password = (string)auth["password"];
		string session = (string)Api(server, "user/login", new { provider = "TEMP", userID = userID, password = password })["result"]["gameAccount"]["sessionID"];
		Api(server, "user/tutorialComplete", new { session = session });
		return session;
	}

	/// <summary>Boots with a saved guest account and logs it in as the title's auto login does, up to the lobby.</summary>
	public static GameServer.Server BootGuestToLobby(string nickname)
	{
		GameServer.Server server = BootGuest(nickname, null);
		Xunit.Assert.True(StepUntil(LobbyReady, 12000));
		return server;
	}

	/// <summary>The same up to the auto login; prepare can change the server first.</summary>
	public static GameServer.Server BootGuest(string nickname, Action<GameServer.Server, string> prepare, bool toLobby = true)
	{
		GameServer.Server server = BootToTitle();
		string userID, password;
		string session = Guest(server, nickname, out userID, out password);
		if(prepare != null) prepare(server, session);
		PlayerPrefs.SetString("User_Auth_Type", "TEMP");
		UserAccount.UserId = userID;
		UserAccount.Password = password;
		Host.Click("AutoLogin", null);
		if(toLobby) Xunit.Assert.True(StepUntil(() => SceneLoader.LoadedLevelName == "LobbyScene", 12000));
		return server;
	}

	/// <summary>The lobby has loaded: no popup or loading indicator, and its ranking rows are filled.</summary>
	public static bool LobbyReady()
	{
		if(SceneLoader.LoadedLevelName != "LobbyScene" || Host.Scene == null || Popup.Focused != null || LoadingIndicator.IsActive) return false;
		LobbyScene lobby = Host.Scene.GetComponent<LobbyScene>();
		int n;
		return lobby != null && lobby.RankingListPanel.Items.Count > 0 && int.TryParse(lobby.RankingListPanel.Items[0].go.name, out n);
	}

	/// <summary>An account with an email login, made through the server, logged in from the title's Login.</summary>
	public static GameServer.Server BootRegularToLobby(string nickname, string email, string password)
	{
		GameServer.Server server = BootToTitle();
		string userID, guestPassword;
		string session = Guest(server, nickname, out userID, out guestPassword);
		Api(server, "user/putAuthVendor", new { session = session, provider = "SSNET", email = email, password = password });
		Host.Click("OnClickLogin", null);
		Xunit.Assert.True(StepUntil(() => Popup.Focused is LoginPopup && Popup.Focused.IsOpened));
		Host.Type(1, email);
		Host.Type(2, password);
		Host.Click("OnLogin", null);
		Xunit.Assert.True(StepUntil(() => SSNet.IsLogin && Popup.Focused != null && !(Popup.Focused is LoginPopup)));
		Wait(12);
		Host.Click("OnClick", "BtnOkBase");
		Xunit.Assert.True(StepUntil(LobbyReady, 12000));
		return server;
	}

	/// <summary>Lets frames pass, as a player takes a moment.</summary>
	public static void Wait(int frames)
	{
		StepUntil(() => false, frames);
	}

	/// <summary>Taps OK on the focused popup once it is on, and lets a moment pass.</summary>
	public static void Ok()
	{
		StepUntil(() => Popup.Focused == null || Popup.Focused.BtnOkEnable, 600);
		Host.Click("OnClick", "BtnOkBase");
		Wait(12);
	}

	/// <summary>An opened popup made from the named prefab has focus.</summary>
	public static bool Focused(string prefab)
	{
		return Popup.Focused != null && Popup.Focused.IsOpened && Popup.Focused.name.StartsWith(prefab);
	}

	/// <summary>The tab the focused shop shows.</summary>
	public static ShopPopup.Enum ShopTab
	{
		get { return (ShopPopup.Enum)typeof(ShopPopup).GetField("MenuState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Popup.Focused); }
	}

	/// <summary>No script has thrown since the start.</summary>
	public static void NoFault()
	{
		if(Engine.LastException != null) Xunit.Assert.Fail(Engine.LastException.ToString());
	}

	public static TitleScene Title
	{
		get { return Host.Scene == null ? null : Host.Scene.GetComponent<TitleScene>(); }
	}

	/// <summary>Steps frames until done() or the frame budget runs out; false on time-out.</summary>
	public static bool StepUntil(Func<bool> done, int frames = 6000)
	{
		for(int i = 0; i < frames; ++i)
		{
			if(done()) return true;
			Engine.Step();
			// game time runs ahead of the clock; while a request is out it runs slower, so the
			// client's time-outs (game time) stay longer than the server's answers (real time)
			System.Threading.Thread.Sleep(WWW.InFlight > 0 ? 4 : 1);
		}
		return done();
	}
}

[Xunit.CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}
