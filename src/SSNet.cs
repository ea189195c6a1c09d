using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// Client of the game's server. Each API method posts a JSON body to
/// &lt;ServerURL&gt;/&lt;category&gt;/&lt;verb&gt; and reads back { "code": 0, "result": ..., side data }.
/// The flags (TimeOut, IsApiExceptHandling, IgnoreFailed) are read when a request is made, since
/// callers put them back right after the call. Without IsApiExceptHandling (or IgnoreFailed) a
/// failure is handled here: a retry-or-quit popup, with IsErrorPaused held until it is answered,
/// and the callback is not called until a retry succeeds.
/// </summary>
public class SSNet
{
	public enum SERVER_STATE
	{
		Unknwon,
		Online,
		Maintenance,
		TimeOut,
		Updated,
		Error,
	}

	/// <summary>Server codes the client checks by name.</summary>
	public enum Result
	{
		/// <summary>
		/// Compared with CallData.Code after a failed call; 0 is success, so these codes only come
		/// with IsErrorAPI.
		/// </summary>
		LEAGUE_IS_NOT_SETTING = -5001,
		LEAGUE_IS_NOT_IN = -5002,
	}

	public class CallData
	{
		public bool IsSucceed { get; set; }
		/// <summary>
		/// The server answered with a nonzero code; any side data in that answer has still been
		/// read.
		/// </summary>
		public bool IsErrorAPI { get; set; }
		public bool IsErrorHTTP { get; set; }
		/// <summary>
		/// A timed-out call sets neither IsErrorAPI nor IsErrorHTTP, so with IsApiExceptHandling
		/// alone it still goes to the retry popup; only IgnoreFailed hands it to the callback.
		/// </summary>
		public bool IsTimeOut { get; set; }
		public bool IsError { get { return !IsSucceed; } }
		/// <summary>
		/// Also 0 after a timeout or an unreadable answer, so test IsSucceed, not Code, for
		/// success.
		/// </summary>
		public int Code { get; set; }
		/// <summary>The answer's text; always JSON with a "code" key, failures included.</summary>
		public string Response { get; set; }
		public JToken Result { get; set; }
	}

	/// <summary>
	/// Serialized field by field by JToken.FromObject, so these field names are the JSON keys sent
	/// in card/multiEquip.
	/// </summary>
	public class MultiEquipInterface
	{
		public string equipCardUUID;
		public string equippedCardUUID;
	}

	public delegate void OnCallback(CallData c);

	/// <summary>
	/// Holds the flags as they were at Send. A retry reuses this object, so it keeps them even
	/// after the statics have been put back.
	/// </summary>
	private class Request
	{
		public string path;
		public JObject body;
		public OnCallback callback;
		public float timeOut;
		public bool isApiExceptHandling;
		public bool ignoreFailed;
	}

	/// <summary>Where the server is: the GAME_SERVER_URL setting, else this machine.</summary>
	public static string ServerURL
	{
		get
		{
			string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
			return string.IsNullOrEmpty(url) ? "http://127.0.0.1:18080" : url.TrimEnd('/');
		}
	}

	public const float DefaultTimeOut = 15f;

	public static float TimeOut { get; set; }
	public static bool IsApiExceptHandling { get; set; }
	public static bool IgnoreFailed { get; set; }
	public static bool IsErrorPaused { get; private set; }
	public static bool IsLogin { get; private set; }
	public static bool IsConnected { get; private set; }
	public static bool IsServerChecked { get; set; }
	public static bool IsServerValid { get; set; }
	public static SERVER_STATE ServerState { get; set; }
	public static int ServerStateErrCode { get; set; }
	public static bool IsLeagueGiftSender { get; set; }
	public static bool IsLeagueOverwhelm { get; set; }

	/// <summary>
	/// Answers only append to this list; Open and Close empty it.
	/// </summary>
	public static List<string> NewMessagesUUIDs = new List<string>();
	public static List<ReceivedBenefit> MissionRewardList;
	public static List<string> LeagueOverwhelmList;
	public static List<LeagueGiftSender> LeagueGiftSenderList;
	public static List<LeagueGiftSender.NewType> LeagueGiftSenderList_NewType;

	private static string SessionID;
	private static JToken NextChallengeMission;

	//--------------------------------------------------------------------------------
	// Open / Close
	//--------------------------------------------------------------------------------
	public static void Open()
	{
		// Resets the request flags to their defaults; the login state and the session stay as they
		// were.
		TimeOut = DefaultTimeOut;
		IsApiExceptHandling = false;
		IgnoreFailed = false;
		IsErrorPaused = false;
		IsConnected = true;
		NewMessagesUUIDs.Clear();
	}

	public static void Close()
	{
		// Leaves TimeOut, the other request flags and IsConnected as they are; Open resets those.
		IsLogin = false;
		SessionID = null;
		IsErrorPaused = false;
		NewMessagesUUIDs.Clear();
		MissionRewardList = null;
		LeagueOverwhelmList = null;
		LeagueGiftSenderList = null;
		LeagueGiftSenderList_NewType = null;
		IsLeagueGiftSender = false;
		IsLeagueOverwhelm = false;
	}

	/// <summary>Opens every account and item table from the login answer, in the order they need.</summary>
	public static void EndLogin(JToken token)
	{
		UserAccount.Open(token);
		CardAccount.Open(token);
		GameAccount.Open(token);
		MusicAccount.Open(token);
		StoreAccount.Open(token);
		MessageAccount.Open(token);
		// The league table gets only its own sub-object; the others are passed the whole answer.
		LeagueAccount.Open(token["leagueAccount"]);
		CardItem.OpenAccount();
		GroupItem.OpenAsset();
		GroupItem.OpenAccount();
		MusicItem.OpenAsset();
		MusicItem.OpenAccount();

		JToken ticket = token["playTicket"];
		SSC.MaxTicketCount = ticket["max"].Value<int>();
		SSC.MaxGiftTicketCount = ticket["maxGift"].Value<int>();
		SSC.TicketChargeTerm = ticket["chargeTermSec"].Value<int>();
		SSC.LastChargeTimeStampSec = GameAccount.Instance.lastCharge;
		// lastCharge counts seconds since the Unix epoch in UTC, so 600 is ten minutes past it;
		// the time is then shown as local time.
		SSC.LastChargeTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(GameAccount.Instance.lastCharge).ToLocalTime();

		// Set last, so that if any Open or ticket read above throws, IsLogin stays false and
		// requests keep the old session.
		SessionID = GameAccount.Instance.sessionID;
		IsLogin = true;
	}

	/// <summary>Takes the mission the last Game_complete handed out, once its rewards have been read.</summary>
	public static void UpdateMissionAndProvideList()
	{
		// Without a GameAccount the pending mission is dropped, not kept for later.
		if(null != NextChallengeMission && null != GameAccount.Instance)
		{
			// An answer with an explicit null challengeMission clears the mission here. An answer
			// without the key never sets NextChallengeMission.
			GameAccount.Instance.challengeMission = NextChallengeMission.Type == JTokenType.Null
				? null : NextChallengeMission.ToObject<GameAccount.ChallengeMission>();
		}
		NextChallengeMission = null;
		MissionRewardList = null;
	}

	//--------------------------------------------------------------------------------
	// requests
	//--------------------------------------------------------------------------------
	private static void Send(string path, JObject body, OnCallback callback)
	{
		Request req = new Request();
		req.path = path;
		// A null body becomes an empty object, so SendTask can always add the common fields.
		req.body = body ?? new JObject();
		req.callback = callback;
		req.timeOut = TimeOut;
		req.isApiExceptHandling = IsApiExceptHandling;
		req.ignoreFailed = IgnoreFailed;
		CoroutineTaskManager.AddTask(SendTask(req));
	}

	private static IEnumerator SendTask(Request req)
	{
		// Cloned so each attempt adds the session and versions current at that moment without
		// changing req.body, which a retry sends again.
		JObject body = (JObject)req.body.DeepClone();
		body["session"] = SessionID;
		body["clientVersion"] = VersionData.ClientVersion;
		body["apiVersion"] = VersionData.ApiVersion;
		body["assetVersion"] = VersionData.AssetVersion;
		body["store"] = VersionData.StoreTypeName;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		WWW www = new WWW(ServerURL + "/" + req.path, Encoding.UTF8.GetBytes(body.ToString()), headers);

		// A TimeOut of 0 or less waits with no limit. With 15 at Time.time 100, the wait gives up
		// at 115 while the request is still running. Time.time is scaled time, so with
		// Time.timeScale at 0 the limit never comes.
		float limit = Time.time + req.timeOut;
		while(!www.isDone && (req.timeOut <= 0f || Time.time < limit))
		{
			yield return null;
		}

		CallData c = Read(www);
		www.Dispose();
		// A timeout leaves IsConnected as it was; only an unreadable or codeless answer clears it.
		IsConnected = !c.IsErrorHTTP;

		// An API error reaches the callback only with isApiExceptHandling; a timeout or an HTTP
		// error reaches it only with ignoreFailed.
		if(c.IsSucceed || req.ignoreFailed || (c.IsErrorAPI && req.isApiExceptHandling))
		{
			if(null != req.callback) req.callback(c);
			yield break;
		}

		// own handling: retry or quit
		IsErrorPaused = true;
		// The callback is held back. OK sends the same request again, and any other button quits.
		// A failed retry opens this popup again.
		OpenNetworkFailedPopup(c.Code, delegate(Popup p, Popup.Result btn)
		{
			IsErrorPaused = false;
			if(btn.isOk)
			{
				CoroutineTaskManager.AddTask(SendTask(req));
			}
			else
			{
				Startup.QuitManaged();
			}
		});
	}

	private static CallData Read(WWW www)
	{
		CallData c = new CallData();
		// Not done here means SendTask stopped waiting at the time limit.
		if(!www.isDone)
		{
			c.IsTimeOut = true;
			c.Response = "{\"code\":0}";
			return c;
		}
		JObject answer = null;
		try
		{
			answer = JObject.Parse(www.text);
		}
		catch(Exception)
		{
		}
		// The text alone decides, not the HTTP status. Any JSON with a code is taken as the
		// server's answer; anything else, an empty body included, counts as an HTTP error.
		if(null == answer || null == answer["code"])
		{
			c.IsErrorHTTP = true;
			c.Response = "{\"code\":0}";
			return c;
		}
		c.Response = www.text;
		c.Code = answer["code"].Value<int>();
		c.Result = answer["result"];
		c.IsSucceed = 0 == c.Code;
		c.IsErrorAPI = !c.IsSucceed;
		// Side data is read for API errors as well as successes, but not after a timeout or an
		// HTTP error.
		ReadSideData(answer);
		return c;
	}

	/// <summary>Data that rides along with any answer.</summary>
	private static void ReadSideData(JObject answer)
	{
		JToken t;
		if(null != (t = answer["newMessages"]))
		{
			// Appended, so UUIDs from several answers pile up, and a repeated one is added again.
			foreach(JToken uuid in t) NewMessagesUUIDs.Add(uuid.Value<string>());
		}
		if(null != (t = answer["missionRewards"]))
		{
			// Replaced, not merged; the list is kept until UpdateMissionAndProvideList or Close.
			MissionRewardList = new List<ReceivedBenefit>(ReceivedBenefit.Build(t).Values);
		}
		// Property rather than the indexer, so that a key holding null counts as present and can
		// clear the mission later.
		if(null != answer.Property("challengeMission"))
		{
			NextChallengeMission = answer["challengeMission"];
		}
		if(null != (t = answer["leagueOverwhelm"]))
		{
			LeagueOverwhelmList = t.ToObject<List<string>>();
			// An empty list clears the flag; an answer without the key leaves both as they were.
			IsLeagueOverwhelm = 0 < LeagueOverwhelmList.Count;
		}
		if(null != (t = answer["leagueGiftSenders"]))
		{
			// Only the NewType list is filled from answers; LeagueGiftSenderList is not touched
			// here.
			LeagueGiftSenderList_NewType = t.ToObject<List<LeagueGiftSender.NewType>>();
			IsLeagueGiftSender = 0 < LeagueGiftSenderList_NewType.Count;
		}
	}

	/// <summary>
	/// Takes key and value pairs: Body("a", 1, "b", null) gives {"a":1,"b":null}. An odd count
	/// throws on the missing value, and each key must be a string.
	/// </summary>
	private static JObject Body(params object[] keyValues)
	{
		JObject o = new JObject();
		for(int i = 0; i < keyValues.Length; i += 2)
		{
			o[(string)keyValues[i]] = null == keyValues[i + 1] ? JValue.CreateNull() : JToken.FromObject(keyValues[i + 1]);
		}
		return o;
	}

	//--------------------------------------------------------------------------------
	// System
	//--------------------------------------------------------------------------------
	public static void System_getTimestamp(OnCallback cb) { Send("system/getTimestamp", null, cb); }
	public static void System_updateCheck(OnCallback cb) { Send("system/updateCheck", null, cb); }

	//--------------------------------------------------------------------------------
	// User
	//--------------------------------------------------------------------------------
	public static void User_login(string provider, string userID, string password, OnCallback cb)
	{
		Send("user/login", Body("provider", provider, "userID", userID, "password", password), cb);
	}
	public static void User_create(string nickname, OnCallback cb) { Send("user/create", Body("nickname", nickname), cb); }
	public static void User_putAuthVendor(string provider, string email, string password, OnCallback cb)
	{
		Send("user/putAuthVendor", Body("provider", provider, "email", email, "password", password), cb);
	}
	public static void User_changeEmail(string email, string password, OnCallback cb) { Send("user/changeEmail", Body("email", email, "password", password), cb); }
	public static void User_changePassword(string newPassword, string password, OnCallback cb) { Send("user/changePassword", Body("newPassword", newPassword, "password", password), cb); }
	public static void User_leave(string password, OnCallback cb) { Send("user/leave", Body("password", password), cb); }
	public static void User_changeNickname(string nickname, OnCallback cb) { Send("user/changeNickname", Body("nickname", nickname), cb); }
	public static void User_changeProfileImageWithURL(string url, OnCallback cb) { Send("user/changeProfileImageWithURL", Body("url", url), cb); }
	public static void User_changeIsoCode(string isoCode, OnCallback cb) { Send("user/changeIsoCode", Body("isoCode", isoCode), cb); }
	public static void User_tutorialComplete(OnCallback cb) { Send("user/tutorialComplete", null, cb); }

	//--------------------------------------------------------------------------------
	// Card
	//--------------------------------------------------------------------------------
	public static void Card_Sell(string uuid, OnCallback cb) { Send("card/sell", Body("uuid", uuid), cb); }
	public static void Card_equip(string uuid, string replacedUuid, OnCallback cb) { Send("card/equip", Body("uuid", uuid, "replacedUuid", replacedUuid), cb); }
	public static void Card_dequip(string uuid, OnCallback cb) { Send("card/dequip", Body("uuid", uuid), cb); }
	public static void Card_autoEquip(OnCallback cb) { Send("card/autoEquip", null, cb); }
	public static void Card_multiEquip(MultiEquipInterface[] list, OnCallback cb) { Send("card/multiEquip", Body("list", list), cb); }
	public static void Card_intensify(string uuid, string[] materials, OnCallback cb) { Send("card/intensify", Body("uuid", uuid, "materials", materials), cb); }

	//--------------------------------------------------------------------------------
	// Music / Game
	//--------------------------------------------------------------------------------
	public static void Music_getRank(string musicID, OnCallback cb) { Send("music/getRank", Body("musicID", musicID), cb); }
	public static void Music_select(string musicID, string difficultTypeID, OnCallback cb) { Send("music/select", Body("musicID", musicID, "difficultTypeID", difficultTypeID), cb); }
	public static void Game_play(OnCallback cb) { Send("game/play", null, cb); }
	public static void Game_over(string gameSessionID, OnCallback cb) { Send("game/over", Body("gameSessionID", gameSessionID), cb); }
	public static void Game_complete(string gameSessionID, string leaderCardUUID, int miss, int good, int perfect, int superPerfect, int totalScore, bool isMissionCompleted, OnCallback cb)
	{
		Send("game/complete", Body("gameSessionID", gameSessionID, "leaderCardUUID", leaderCardUUID, "miss", miss, "good", good,
			"perfect", perfect, "superPerfect", superPerfect, "totalScore", totalScore, "isMissionCompleted", isMissionCompleted), cb);
	}

	//--------------------------------------------------------------------------------
	// League / Message
	//--------------------------------------------------------------------------------
	public static void League_getRank(OnCallback cb) { Send("league/getRank", null, cb); }
	public static void League_getMySummary(OnCallback cb) { Send("league/getMySummary", null, cb); }
	public static void League_takePlayOffBenefit(string uuid, OnCallback cb) { Send("league/takePlayOffBenefit", Body("uuid", uuid), cb); }
	public static void League_takeLeagueGiftAll(OnCallback cb) { Send("league/takeLeagueGiftAll", null, cb); }
	public static void Message_getMySummary(OnCallback cb) { Send("message/session", null, cb); }
	public static void Message_takeAttachmentAll(OnCallback cb) { Send("message/takeAttachmentAll", null, cb); }

	//--------------------------------------------------------------------------------
	// Store
	//--------------------------------------------------------------------------------
	public static void Store_buyCashBegin(string id, OnCallback cb) { Send("store/buyCashBegin", Body("id", id), cb); }
	public static void Store_buyCashCommit(string transactionID, string receipt, OnCallback cb) { Send("store/buyCashCommit", Body("transactionID", transactionID, "receipt", receipt), cb); }
	public static void Store_buyCashClose(string transactionID, OnCallback cb) { Send("store/buyCashClose", Body("transactionID", transactionID), cb); }
	public static void Store_buyGold(string id, OnCallback cb) { Send("store/buyGold", Body("id", id), cb); }
	public static void Store_buyPlayTicket(string id, OnCallback cb) { Send("store/buyPlayTicket", Body("id", id), cb); }
	public static void Store_buyCardPack(string id, OnCallback cb) { Send("store/buyCardPack", Body("id", id), cb); }
	public static void Store_buyCardInvenExpand(string id, OnCallback cb) { Send("store/buyCardInvenExpand", Body("id", id), cb); }
	public static void Store_buyNicknameChanger(string id, OnCallback cb) { Send("store/buyNicknameChanger", Body("id", id), cb); }

	//--------------------------------------------------------------------------------
	// popups
	//--------------------------------------------------------------------------------
	private static void Notice(string key, string suffix, Popup.OnResultCallback callback)
	{
		Popup.Params p = new Popup.Params();
		p.icon = LocaleData.Get(key + "_icon");
		p.title = LocaleData.Get(key + "_title");
		// The suffix follows the message directly. Failure popups put the code on its own line,
		// for example "\n(-5002)", and that code is 0 after a timeout or an unreadable answer.
		p.message = LocaleData.Get(key + "_msg") + suffix;
		p.btnOkText = LocaleData.Get(key + "_btn1");
		p.btnCancelText = LocaleData.Get(key + "_btn2");
		p.backBtnIsOk = false;
		// A null or empty btn2 text picks the one-button layout.
		Popup.Open(null == p.btnCancelText || 0 == p.btnCancelText.Length ? "Popup_Notice_1Btn" : "Popup_Notice_2Btn", p, callback);
	}

	private static Popup.OnResultCallback QuitAfter(Popup.OnResultCallback callback)
	{
		return delegate(Popup p, Popup.Result btn)
		{
			// The caller's callback runs first, and then the app quits whatever button was
			// pressed; a null callback is allowed.
			if(null != callback) callback(p, btn);
			Startup.QuitManaged();
		};
	}

	/// <summary>OK retries, the other button quits: the callback decides.</summary>
	public static void OpenNetworkFailedPopup(int code, Popup.OnResultCallback cb) { Notice("name_network_failed_pop", "\n(" + code + ")", cb); }
	/// <summary>
	/// Like the retry popup, but the app always quits after the callback.
	/// </summary>
	public static void OpenNetworkIrreducibleFailedPopup(int code, Popup.OnResultCallback cb) { Notice("name_network_irreducible_pop", "\n(" + code + ")", QuitAfter(cb)); }
	public static void OpenNetworkNotConnectedPopup(Popup.OnResultCallback cb) { Notice("name_network_not_connected_pop", "", cb); }
	public static void OpenNetworkNotConnectedIrreduciblePopup(Popup.OnResultCallback cb) { Notice("name_network_not_connected_pop", "", QuitAfter(cb)); }
	public static void OpenServerMainternancePopup(Popup.OnResultCallback cb) { Notice("name_server_maintenance_pop", "", QuitAfter(cb)); }
	public static void OpenClientUpdatedPopup() { Notice("name_client_updated_pop", "", QuitAfter(null)); }
	public static void OpenClientErrorPopup() { Notice("name_client_error_pop", "", QuitAfter(null)); }
	public static void OpenClientStorageErrorPopup() { Notice("name_client_storage_error_pop", "", QuitAfter(null)); }
	public static void OpenDownloadByDataSSNetWarningPopup(Popup.OnResultCallback cb) { Notice("name_download_by_data_pop", "", cb); }
	public static void OpenDownloadByDataSSNetWarningPopup_WithSetupWifi(Popup.OnResultCallback cb) { Notice("name_download_by_data_wifi_pop", "", cb); }
	public static void OpenNetworkIAPCriticalErrorPopup(Popup.OnResultCallback cb) { Notice("name_iap_critical_error_pop", "", cb); }

	public static void OpenDebugPopup(string title, string message, string where, Popup.OnResultCallback cb)
	{
		Popup.Params p = new Popup.Params();
		p.title = title;
		p.message = message + "\n" + where;
		p.btnOkText = "OK";
		// Always quits after the callback, like the irreducible popups.
		Popup.Open("Popup_Notice_1Btn", p, QuitAfter(cb));
	}
}
