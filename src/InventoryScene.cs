/*
 * Runs the inventory scene's startup and the work that must finish before it is shown. Awake
 * restarts the background music and stores the first instance in Instance. Start resets both
 * states, sizes the card buffer, wires the group and card list callbacks, fills the counters,
 * builds the Default state and hides the panels. MessageCheck then picks the path: with a pending
 * inventory-full message, attachments are taken from the server, merged into TakeAttachment and
 * shown as a chain of card popups through OpenCardMessage; either way the chain ends in
 * InventoryTask, which waits for every texture before showing the panels. Update keeps
 * SSC.SelectedGroupIndex in step with the group panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FiveRocksUnity;
using Newtonsoft.Json.Linq;

public partial class InventoryScene : MonoBehaviour
{
	/// <summary>
	/// 이전, 다음 상태값
	/// </summary>
	public enum STATE
	{
		/// <summary>
		/// No shown call passes None to SetState, so it appears only as the starting value and as
		/// PrevState after the first SetState.
		/// </summary>
		None			= 0,
		Default			= 1,
		SelectCard		= 2,
		EquipCard		= 3,
		MaterialCard	= 4,
	}
	/// <summary>
	/// SetState copies the old NextState here before overwriting it; NextState is the state
	/// currently on screen, and the click handlers switch on it.
	/// </summary>
	public STATE PrevState
	{ get; private set; }

	public STATE NextState
	{ get; private set; }
	
	
	/// <summary>
	/// member field : Inspector View 참조 변수
	/// </summary>
	
	public UIPanel FrontPanel;
	public UIPanel RearPanel;
	
	/// <summary>
	/// Its CurrentFirstIndex is the centred group, which Update and OnGroupCardClick copy into
	/// SSC.SelectedGroupIndex.
	/// </summary>
	public UIDraggableCircularPanel GroupListPanel;	// 그룹리스트 Center Panel
	/// <summary>
	/// GroupUpdateData refreshes these by controlOriginalArrayIndex, and InventoryTask waits until
	/// each one's TextureCheck passes.
	/// </summary>
	public GroupObject[] GroupObjectList;
	
	/// <summary>
	/// Its item count is set from CurrentCardList.Count in SetState, and CardUpdateData fills
	/// CardObjectList from CurrentCardList by offset index.
	/// </summary>
	public UIDraggableCircularPanel CardListPanel;
	public CardObject[] CardObjectList;
	
	/// <summary>
	/// Active while the sort menu is open; hidden when the menu closes or a Newest, HighGrade or
	/// LowGrade order is chosen.
	/// </summary>
	public UICache		TouchBlock;
	public UICache		Back;
	public UICache		GroupList;
	public UILabel		PageMaxCount;	
	public UILabel		PageCurrentCount;
	
	public UIPanel		SortPanel;
	public SortInfo		Sort;
	
	// Selected
	public CardInfo		SelectedCard;
	public UICache		SelectedCardNone;
	public UILabel		SelectedCardNoneLabel;
	
	public CardInfo		EquipCard;
	public UILabel		EquipLabel;
	public UILabel		CancelLabel;
	
	public MainInfo		CardMain;
	public MaterialCardInfo MaterialCard;

	public UICache		CardArrow;
	public UICache		CardCount;
	public UILabel		CardMaxCount;
	public UILabel		CardCurrentCount;
	
	// Shop
	public UICache		Shop;
	public UILabel		ShopLabel;
	
	/// <summary>
	/// member field : this.Start 에서 지정되는 필드
	/// </summary>
	ArtistData			CardArtist;
	/// <summary>
	/// The card that SelectCard, EquipCard and MaterialCard centre on; null in SelectCard means no
	/// card is in the main slot, so a card tap goes straight to equipping.
	/// </summary>
	CardItem			SelectCardItem;
	/// <summary>
	/// The card waiting to be equipped in the EquipCard state; OnEquipClick sends it with
	/// SelectCardItem's UUID as the card it replaces.
	/// </summary>
	CardItem			EquipCardItem;
	/// <summary>
	/// Every card in this list has IsMaterial set to true; ClearMaterialCard resets those flags
	/// before emptying it.
	/// </summary>
	List<CardItem>		MaterialCardItem;
	/// <summary>
	/// The filtered, sorted cards the card panel shows; rebuilt by the Extract methods and created
	/// in Start with SSC.CardMaxCount as its size argument.
	/// </summary>
	FastArray<CardItem>	CurrentCardList;
	/// <summary>
	/// Cleared by the first GroupUpdateNextIndex call, so that call plays no slide sound and every
	/// later one does.
	/// </summary>
	bool				IsEnter					= true;
	bool				IsReceiveNextStep		= false;
	/// <summary>
	/// Set in SetState for MaterialCard when SelectCardItem.Level has reached CardItem.MAX_LEVEL;
	/// then only one material card may be chosen.
	/// </summary>
	bool				IsMaxLevel				= false;
	/// <summary>
	/// Copied from SelectCardItem.IsEquip on entering SelectCard, or false when nothing is
	/// selected; decides whether the main card is unequipped or replaced.
	/// </summary>
	bool				IsEquip					= false;
	/// <summary>
	/// Recorded in Start and sent with the scene session when OnBackClick leaves for the lobby.
	/// </summary>
	long				StartTimeStampSec		= 0;
	
	/// <summary>
	/// Set when a new inventory-full message is seen after taking attachments; makes
	/// OpenCardMessage end with the sealed card pack notice.
	/// </summary>
	bool				IsCardRewardsExcept		= false;
	/// <summary>
	/// Collects the benefits of all taken attachments; OpenCardMessage removes one card pack from
	/// its CardList per popup.
	/// </summary>
	RewardItem			TakeAttachment			= new RewardItem();
	/// <summary>
	/// Holds what ExtractOneCard returned; shown as a single popup after the card pack list is
	/// empty, then set to null.
	/// </summary>
	RewardItem.CardRewardRaw OneCardList		= null;

	public static	InventoryScene Instance
	{ get; private set; }

	/// <summary>
	/// member function : this.Awake
	/// </summary>
	void Awake()
	{
		BgmPlayer.StopAll();
		BgmPlayer.Play("bgm_cardlist.ogg.v");
		
		// Only the first InventoryScene to run Awake is stored; later ones leave Instance
		// unchanged.
		if (Instance == null)
		{
			Instance = this;
		}
	}
	
	/// <summary>
	/// member function : this.Start
	/// </summary>
	void Start()
	{
		StartTimeStampSec = SSC.CurrentTimestampSec;
		GamePanels.SetScene(SceneManager.SCENE.Inventory);
		CardItem.HideNewCheck();
		
		this.PrevState			= STATE.None;
		this.NextState			= STATE.None;
		MaterialCardItem		= new List<CardItem>();
		CurrentCardList			= new FastArray<CardItem>(SSC.CardMaxCount);
		
		// GroupUpdateData fills each visible group slot and GroupUpdateNextIndex updates the page
		// label; the panel holds one item per group.
		GroupListPanel.OnEventUpdateData		= this.GroupUpdateData;
		GroupListPanel.OnEventUpdateNextIndex	= this.GroupUpdateNextIndex;
		GroupListPanel.SetItemCount(SSC.GroupCount);
		
		CardListPanel.OnEventUpdateData			= this.CardUpdateData;
		
		PageMaxCount.text		= SSC.GroupCount.ToString();
		CardMaxCount.text		= SSC.CardMaxCount.ToString();
		CardCurrentCount.text	= SSC.CardCount.ToString();
		
		ShopLabel.text				= LocaleData.Get("name_inventory_btn_shop");
		SelectedCardNoneLabel.text	= LocaleData.Get("name_inventory_info_text_selected_card_none");

		// Builds the Default card list while the panels are disabled by the next call;
		// InventoryTask runs SetState again once textures are ready.
		SetState( STATE.Default, true, false );
		Hide();
		
		MessageCheck();	// 인벤토리 만료카드팩 메일이 있는지 체크.
	}
	
	/// <summary>
	/// member function : this.Update
	/// </summary>
	void Update()
	{
		SleepTimeoutWrapper.UpdateSystemSetting();
		
		// Only in Default does scrolling the group list change the listed cards, and only once the
		// panel has stopped and is not pressed; isSort is Sort.IsGroup because an all-cards list
		// does not depend on the selected group.
		if ( NextState == STATE.Default )
		{
			if ( !GroupListPanel.IsMoving && !GroupListPanel.IsPressed )
			{
				if ( SSC.SelectedGroupIndex != GroupListPanel.CurrentFirstIndex )
				{
					SSC.SelectedGroupIndex = GroupListPanel.CurrentFirstIndex;
					SetState( NextState, Sort.IsGroup, false );
				}
			}
		}
	}
	
	/// <summary>
	/// member function : 만료카드팩 메일이 있는지 확인한다.
	/// </summary>
	void MessageCheck()
	{
		// The loading indicator stays up while all attachments are taken, and every path completes
		// it before OpenCardMessage starts the popup chain.
		if (MessageAccount.HasInventoryFullMessage == true)
		{
			LoadingIndicator.Active();
			SSNet.Message_takeAttachmentAll(_ =>
			{
				// Each array entry is one attachment whose benefits are merged into
				// TakeAttachment; a null or empty array leaves it unchanged.
				JArray jArrAttachments		= _.Result.ToObject<JArray>();
				MessageAccount.Clear();
				if (jArrAttachments != null && 0 < jArrAttachments.Count)
				{
					for (int jArrIndex = 0; jArrIndex < jArrAttachments.Count; jArrIndex++)
					{
						Dictionary<string, ReceivedBenefit> dicReceivedBenefit	= ReceivedBenefit.Build(jArrAttachments[jArrIndex]);
						foreach (ReceivedBenefit rb in dicReceivedBenefit.Values)
						{
							TakeAttachment.AddBenefit(rb);
						}
					}
				}

				// When new messages arrived, the summary is fetched first so a new inventory-full
				// message can be flagged before the popups open.
				if (0 < SSNet.NewMessagesUUIDs.Count)
				{
					SSC.Message_GetMySummary(() =>
					{
						if (MessageAccount.IsNewInventoryFullMessage == true)
						{
							IsCardRewardsExcept = true;
							MessageAccount.ClearInventoryFullMessage();
						}

						LoadingIndicator.Complete();
						OneCardList = TakeAttachment.ExtractOneCard();
						OpenCardMessage();
					} );
				}
				else
				{
					LoadingIndicator.Complete();
					OneCardList = TakeAttachment.ExtractOneCard();
					OpenCardMessage();
				}
			});
		}
		else
		{
			CoroutineTaskManager.AddTask(InventoryTask());
		}
	}
	
	/// <summary>
	/// member function : 인게임에서 카드팩으로 획득한 카드들을 인벤토리 상단에 카드팩 형태로 노출시켜 주는 기능.
	/// </summary>
	void OpenCardMessage()
	{
		// Each popup's close calls this method again, so the branches run in order: every card
		// pack in CardList, then OneCardList once, then the sealed pack notice if flagged, and
		// finally InventoryTask. Example: two packs and a one-card list give three card popups,
		// then InventoryTask.
		if (TakeAttachment.CardList != null && 0 < TakeAttachment.CardList.Count)
		{
			RewardItem.CardRewardRaw cardRaw	= TakeAttachment.CardList.First.Value;
			TakeAttachment.CardList.RemoveFirst();
			
			CardGetPopup.Params param			= new CardGetPopup.Params();
			param.icon							= LocaleData.Get("name_open_card_pop_icon");
			param.title							= LocaleData.Get("name_open_card_pop_title");
			param.btnOkText						= LocaleData.Get("name_open_card_pop_btn1");
			param.cardItems						= cardRaw.CardItems;
			param.provideOptionType				= cardRaw.ProvideOptionType;
			param.packSpriteIndex				= cardRaw.PackSpriteIndex;
			
			// Large images for every card in the pack are loaded from RAM cache, file cache or
			// network before the popup opens.
			WWWFileWaiting waiting				= new WWWFileWaiting();
			foreach (CardItem item in cardRaw.CardItems)
			{
				waiting.Add(
					WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
						WWWFile.TYPE.Texture,
						item.CardImageUrl_Large,
						item.CardImageFile_Large, true, true, false, null ) );
			}

			LoadingIndicator.Active();
			waiting.Callback = ( WWWFileWaiting wait ) =>
			{
				LoadingIndicator.Complete();
				Popup.Open( "Popup_Card_Get", param, ( Popup pop, Popup.Result btn ) =>
				{
					OpenCardMessage();
				});
			};
			waiting.Start();
		}
		
		else if (OneCardList != null && OneCardList.CardItems != null && 0 < OneCardList.CardItems.Length)
		{
			CardItem[] cardItems						= OneCardList.CardItems;

			CardGetPopup.Params param					= new CardGetPopup.Params();
			param.icon									= LocaleData.Get("name_open_card_pop_icon");
			param.title									= LocaleData.Get("name_open_card_pop_title");
			param.btnOkText								= LocaleData.Get("name_open_card_pop_btn1");
			param.cardItems								= cardItems;
			param.provideOptionType						= OneCardList.ProvideOptionType;
			param.packSpriteIndex						= OneCardList.PackSpriteIndex;
			
			// Cleared before the popup opens so the call made when it closes moves on to the next
			// branch.
			OneCardList									= null;
			WWWFileWaiting waiting						= new WWWFileWaiting();
			
			foreach (CardItem item in cardItems)
			{
				waiting.Add(
					WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
						WWWFile.TYPE.Texture,
						item.CardImageUrl_Large,
						item.CardImageFile_Large, true, true, false, null ) );
			}

			LoadingIndicator.Active();
			waiting.Callback							= ( WWWFileWaiting wait ) =>
			{
				LoadingIndicator.Complete();
				Popup.Open( "Popup_Card_Get", param, ( Popup pop, Popup.Result btn ) =>
				{
					OpenCardMessage();
				} );
			};
			waiting.Start();
		}

		else if (IsCardRewardsExcept == true)
		{
			Popup.Params param		= new Popup.Params();
			param.icon				= LocaleData.Get("name_inven_sealed_cardpack_pop_icon");
			param.title				= LocaleData.Get("name_inven_sealed_cardpack_pop_title");
			param.message			= LocaleData.Get("name_inven_sealed_cardpack_pop_msg");
			param.btnOkText			= LocaleData.Get("name_inven_sealed_cardpack_pop_btn1");
			
			Popup.Open( "Popup_Card_Full", param, ( Popup pop, Popup.Result btn ) =>
			{
				CoroutineTaskManager.AddTask(InventoryTask());
			});
		}
		
		else
		{
			CoroutineTaskManager.AddTask(InventoryTask());
		}
	}
	
	IEnumerator InventoryTask()
	{
		// One WaitForEndOfFrame instance is reused for every yield.
		WaitForEndOfFrame	wfef		= new WaitForEndOfFrame();

		LoadingIndicator.Active();
		bool	isComplete	= true;
		do
		{
			// The card loop runs only when every group object is ready, so the exit test covers
			// both lists.
			isComplete		= true;
			for ( int t = 0; t < GroupObjectList.Length; t++ )
			{
				isComplete	= GroupObjectList[t].TextureCheck();
				if ( !isComplete )
				{
					break;
				}
			}
			for ( int t = 0; isComplete && t < CardObjectList.Length; t++ )
			{
				isComplete	= CardObjectList[t].TextureCheck();
				if ( !isComplete )
				{
					break;
				}
			}
			// Yields once per pass, so at least one frame passes even when everything is ready on
			// the first check.
			yield return wfef;
		}
		while ( !isComplete );

		// Panels are enabled only here, after all group and card textures are in place.
		Show();
		LoadingIndicator.Complete();
		Tutorial.Instance.Open();

		// Refreshes the counters set in Start, which can be out of date after attachments were
		// taken.
		CardMaxCount.text		= SSC.CardMaxCount.ToString();
		CardCurrentCount.text	= SSC.CardCount.ToString();

		// Rebuilds the Default list and repositions the group panel now that the scene is visible.
		SetState( STATE.Default, true, false );
		SleepTimeoutWrapper.SetSystemSetting();

		yield return wfef;
	}
	
	/// <summary>
	/// Disables the panel components, not their GameObjects, so the objects stay active while
	/// nothing is drawn.
	/// </summary>
	void Hide()
	{
		FrontPanel.enabled		= false;
		RearPanel.enabled		= false;
		GroupListPanel.Panel.enabled= false;
		CardListPanel.Panel.enabled= false;
		SortPanel.enabled		= false;
	}
	
	void Show()
	{
		FrontPanel.enabled		= true;
		RearPanel.enabled		= true;
		GroupListPanel.Panel.enabled= true;
		CardListPanel.Panel.enabled= true;
		SortPanel.enabled		= true;
	}
	
	void OnDestroy()
	{
		SceneManager.IsUpdateGC	= true;
	}
}
