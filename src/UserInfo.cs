/*
 * Drives the header panel that shows the player's profile and currencies from UserAccount and SSC.
 * Each Update method refreshes one widget, and UpdateProfileAll calls all of them. The click
 * handlers open the info and shop popups. PlayConsumeTicket chains two animation clips by polling
 * their state through Wait. Awake publishes Instance and Purge clears it, and the panel hides
 * itself in Start until Show is called.
 */
using UnityEngine;
using System;

public class UserInfo : MonoBehaviour
{
  public UIButton Button;

  // PlayerProfile
  public UITexture Face;
  public UICache Nation;
  public UILabel NickName;
  public UITexture League;
  public UITexture Emblem;
  public UICache RemainingTime;
  public UINumber TimeMinute;
  public UINumber TimeSecond;

  // PlayerMoney
  public UICache TicketBase;
  public UICache TicketMinus;
  public AnimationClip TickConsumeAnim1;
  public AnimationClip TickConsumeAnim2;
  public UILabel PlayTicket;
  public UILabel Gold;
  public UILabel Cash;

  public static UserInfo Instance { get; private set; }
  public static bool IsInited { get; private set; }

  /// <summary>
  /// These keep the results returned by the texture setters for the face and emblem.
  /// </summary>
  private WWWFile.Result SaveFace;
  private WWWFile.Result SaveEmblem;
  private UnityEngine.Object TicketBombResource;
  private UICache TicketBomb;

  public static void Purge()
  {
    Instance = null;
    IsInited = false;
  }

  private void Awake()
  {
    SaveFace = null;
    SaveEmblem = null;

    Instance = this;
    IsInited = true;
  }

  private void Start()
  {
    Hide();
  }

  public bool IsVisibled { get; private set; }
  public void Show() { transform.ShowTransformVer2(); IsVisibled = true; }
  public void Hide() { transform.HideTransformVer2(); IsVisibled = false; }

  public delegate void ConsumeTicketCallback();

  public void UpdateProfileAll()
  {
    UpdateName();
    UpdateFace();
    UpdateNation();
    UpdateLeagueClass();
    UpdateMoney();
    UpdateTicket();
    UpdateEmblem();
  }
  public void UpdateName()
  {
    // An empty nickname leaves the previous label text in place.
    if (!string.IsNullOrEmpty(UserAccount.NickName))
    {
      NickName.text = UserAccount.NickName;
    }
  }
  public void UpdateFace()
  {
    if (!string.IsNullOrEmpty(UserAccount.ProfileImage))
    {
      // A remote profile image is loaded into Face. With no image, the handle is dropped and the
      // empty-face texture is shown instead.
      SaveFace = Face.SetTextureForTemporary(UserAccount.ProfileImage, "image/profile/myphoto.png");
    }
    else
    {
      SaveFace = null;
      Face.mainTexture = SSC.EmptyFaceTexture;
    }
  }
  public void UpdateNation()
  {
    Nation.sprite.spriteName = UserAccount.IsoCode;
  }
  public void UpdateLeagueClass()
  {
    if (SSC.MyLeague != null)
    {
      // The small trophy texture is picked by the league id.
      League.mainTexture = SSC.SmallTrophyTextures[SSC.MyLeague.id];
      League.MakePixelPerfect();
    }
  }
  public void UpdateMoney()
  {
    Gold.text = SSC.MyGold.ToCommaSeparatedString();
    // The display is capped at 9999999, so a balance of 12345678 shows the capped value formatted
    // the same way.
    int max_gold = 9999999;
    if (max_gold <= SSC.MyGold) { Gold.text = max_gold.ToCommaSeparatedString(); }
    Cash.text = SSC.MyCash.ToCommaSeparatedString();
    int max_cash = 9999999;
    if (max_cash <= SSC.MyCash) { Cash.text = max_cash.ToCommaSeparatedString(); }
  }
  public void UpdateTicket()
  {
    // The remaining-time widget is hidden by default and shown only when the ticket count is known
    // (not -1) and below 5. A count of -1 leaves the label text untouched.
    RemainingTime.gameObject.SetActive(false);

    if (SSC.MyTicket != -1)
    {
      PlayTicket.text = SSC.MyTicket.ToCommaSeparatedString();
      int max_ticket = 9999999;
      if (max_ticket <= SSC.MyTicket) { PlayTicket.text = max_ticket.ToCommaSeparatedString(); }

      if (SSC.MyTicket < 5)
      {
	RemainingTime.gameObject.SetActive(true);
      }
    }
  }
  public void UpdateTicketRemainingTime(long sec)
  {
    // Only the Minute and Second parts of the converted DateTime are displayed.
    DateTime time = SSC.ToDateTime(sec);
    TimeMinute.Value = (uint)time.Minute;
    TimeSecond.Value = (uint)time.Second;
  }
  public void UpdateEmblem()
  {
    // With no ranking, nothing changes. A ranking with no best leader card gets the empty emblem,
    // and a card whose group is not found leaves the emblem unchanged.
    if (SSC.MyRanking != null)
    {
      if (SSC.MyRanking.BestLeaderCard != null)
      {
	CardScore card = SSC.MyRanking.BestLeaderCard;
	GroupItem group = SSC.GetGroup(card.GroupIndex);
	if (group != null)
	{
	  SaveEmblem = Emblem.SetTexture_MakePixelPerfect(group.EmblemImageUrl, group.EmblemImageFile);
	}
      }
      else
      {
	SaveEmblem = null;
	Emblem.mainTexture = SSC.EmptyEmblemTexture;
	Emblem.MakePixelPerfect();
      }
    }
  }

  /// <summary>
  /// Returns false while the panel is active and a visible face or emblem has no texture yet. It
  /// returns true in every other case, including when the panel is inactive.
  /// </summary>
  public bool TextureCheck()
  {
    if (gameObject.activeSelf)
    {
      if (Face.gameObject.activeSelf && Face.mainTexture == null) return false;
      if (Emblem.gameObject.activeSelf && Emblem.mainTexture == null) return false;
    }
    return true;
  }

  private void OnProfileClick()
  {
    // In the Result scene, clicking the profile moves to the Lobby instead of opening the info
    // popup.
    if (SceneManager.CurrentScene == SceneManager.SCENE.Result)
    {
      SceneManager.CurrentSceneObject.GetComponent<ResultScene>().GoToNextScene(SceneManager.SCENE.Lobby, null);
      return;
    }
    SoundFx.Play("select.ogg.v");

    SSC.SendSceneClick("MyInfo");

    UserInfoPopup.Params contents = new UserInfoPopup.Params(SSC.MyRanking, true);
    Popup.OnResultCallback callback = null;

    Popup.Open("Popup_Info", contents, callback);
  }

  private void OnBuyClick(GameObject go)
  {
    SoundFx.Play("select.ogg.v");

    SSC.SendSceneClick("Store");

    var contents = new ShopPopup.Params();
    contents.icon = LocaleData.Get("name_shop_pop_icon");
    contents.title = LocaleData.Get("name_shop_pop_title");
    // The clicked object's name picks the shop tab. Any other name leaves the state at its
    // default.
    switch (go.transform.name)
    {
    case "PlayTicket": { contents.state = ShopPopup.Enum.Ticket; } break;
    case "Gold": { contents.state = ShopPopup.Enum.Gold; } break;
    case "Cash": { contents.state = ShopPopup.Enum.Cash; } break;
    }
    Popup.Open("Popup_Shop", 
      contents,
      (Popup pop, Popup.Result btn) => 
      {
	// When the shop closes, only the Inventory and SelectMusic scenes are told to close their
	// shop.
	switch (SceneManager.CurrentScene)
	{
	case SceneManager.SCENE.Inventory:
	  InventoryScene.Instance.CloseShop();
	  break;
	case SceneManager.SCENE.SelectMusic:
	  SelectMusicScene.Instance.CloseShop();
	  break;
	}
      }
    );
  }

  public void LoadTicketBomb()
  {
    // The scale is captured before reparenting under TicketBase and then restored. The object is
    // placed on the ticket label and starts hidden.
    TicketBombResource = Resources.Load("Prefabs/TicketBomb");
    TicketBomb = new UICache((GameObject)GameObject.Instantiate(TicketBombResource));
    Vector3 localScale = TicketBomb.transform.localScale;
    TicketBomb.transform.parent = TicketBase.transform;
    TicketBomb.transform.localScale = localScale;
    TicketBomb.transform.localPosition = PlayTicket.transform.localPosition;
    TicketBomb.AnimationPlayAndShow(false);
  }
  /// <summary>
  /// This destroys the instance and raises SceneManager's GC flag.
  /// </summary>
  public void UnloadTicketBomb()
  {
    if (TicketBomb.gameObject)
    {
      UnityExtension.Destroy(TicketBomb.gameObject);
    }
    TicketBomb = null;
    TicketBombResource = null;
    SceneManager.IsUpdateGC = true;
  }

  /// <summary>
  /// Clip 1 plays first. A locking wait with a huge length then acts as a per-frame poll. When the
  /// clip ends, the label shows MyTicket - 1 without changing MyTicket, clip 2 plays, and the bomb
  /// and minus objects appear. A second poll waits for clip 2 to end, restores the idle state and
  /// then invokes the callback.
  /// </summary>
  public void PlayConsumeTicket(ConsumeTicketCallback callback)
  {
    SoundFx.Play("start.ogg.v");

    TicketBase.ChangeAnimByClip(TickConsumeAnim1);
    TicketBase.animation.ForcePlay(true);
    Wait.ActiveWithProgress(100000000f, true, (Wait.Data h) => {
      if (!TicketBase.animation.isPlaying)
      {
	Wait.Stop(h);
	PlayTicket.text = (SSC.MyTicket - 1).ToCommaSeparatedString();
	TicketBase.ChangeAnimByClip(TickConsumeAnim2);
	TicketBase.animation.ForcePlay(true);
	if (TicketBomb && TicketBomb.gameObject) { TicketBomb.AnimationPlayAndShow(true); }
	TicketMinus.gameObject.SetActive(true);
	Wait.ActiveWithProgress(100000000f, true, (Wait.Data h2) => {
	  if (!TicketBase.animation.isPlaying)
	  {
	    TicketBase.ChangeAnimByClip(TickConsumeAnim1);
	    TicketBase.animation.ForceStop(true);
	    TicketMinus.gameObject.SetActive(false);
	    if (TicketBomb && TicketBomb.gameObject) { TicketBomb.AnimationPlayAndShow(false); }
	    Wait.Stop(h2);
	    if (callback != null) { callback(); }
	  }
	});
      }
    });
  }
}
