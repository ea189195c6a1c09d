/*
 * Runs a card-acquisition popup. On build it sends an analytics event per acquired card, shuffles
 * the cards and opens one intro layout chosen by the provide type. Every tap or back press goes
 * through OnNext, which uses State and Type to advance the intro or close it and reveal cards in
 * pages of 10, 5 or 1, moving CurrentCardIndex forward until none remain and the popup ends with
 * Ok. The equip button on a reveal page calls OnEquip, which keeps the best new card per artist
 * and sends one multi-equip request for those SSC.IsBetterCard accepts.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardGetPopup : Popup
{
	public class Params : Popup.Params
	{
		public CardItem[] cardItems;
		public ProvideOptionType.Enum provideOptionType;
		public int packSpriteIndex;
		public bool isHideAutoEquipButton;
	}

	public enum STATE
	{
		Back,
		Card1X,
		Card5X,
		Card10X,
	}

	public enum TYPE
	{
		One,
		Normal,
		Premium,
	}

	public STATE State { get; protected set; }

	public TYPE Type { get; protected set; }

	public int CurrentCardIndex { get; protected set; }

	public bool IsNext { get; private set; }

	public CardGetObject CardGet;
	public CardPackOpenObject CardPackOpenNormal;
	public CardPackOpenObject CardPackOpenPremium;
	public CardNewPageObject CardNew1X;
	public CardNewPageObject CardNew5X;
	public CardNewPageObject CardNew10X;

	public CardItem[] CardItems {
		get {
			var prms = (Params)ParamBuffer;
			return prms.cardItems;
		}
		// The cards live in the parameter buffer; the setter only replaces them when a list was
		// already set.
		private set {
			var prms = (Params)ParamBuffer;
			if (prms.cardItems != null) {
				prms.cardItems = value;
			}
		}
	}

	public ProvideOptionType.Enum ProvideType {
		get {
			var prms = (Params)ParamBuffer;
			return prms.provideOptionType;
		}
	}

	public int PackSpriteIndex {
		get {
			var prms = (Params)ParamBuffer;
			return prms.packSpriteIndex;
		}
	}

	public bool IsHideAutoEquipButton {
		get { 
			var prms = (Params)ParamBuffer;
			return prms.isHideAutoEquipButton;
		}
	}

	protected override void OnBuild ()
	{
		base.OnBuild ();

		CurrentCardIndex = 0;
		IsNext = false;

		// Each sub-object is force-awakened before HideAll closes them all, so every layout starts
		// closed.
		CardGet.gameObject.ForceAwake ();
		CardPackOpenNormal.gameObject.ForceAwake ();
		CardPackOpenPremium.gameObject.ForceAwake ();
		CardNew1X.gameObject.ForceAwake ();
		CardNew5X.gameObject.ForceAwake ();
		CardNew10X.gameObject.ForceAwake ();

		HideAll ();


		// Analytics events go out in the original order, before the shuffle below.
		this.SendCardAcquire ();

		// Three Sort passes with a comparer returning a random -1, 0 or 1 reorder the cards, and
		// the result is written back through the CardItems setter.
		var normalCardItemList = new FastArray<CardItem> (CardItems.Length, CardItems);
		for (var i = 0; i < 3; ++i) {
			normalCardItemList.Sort ((l, r) => {
				return Random.Range (-1, 2);
			});
		}
		CardItems = normalCardItemList.Trim (0, CardItems.Length);


		// A normal gacha with PackSpriteIndex -1 falls back to the single-card intro used by the
		// fixed-grade types; any other provide type opens no layout.
		switch (ProvideType) {
		case ProvideOptionType.Enum.CARD_NORMAL_GOTCHA:
			if (-1 != PackSpriteIndex) {
				Type = TYPE.Normal;
				OpenNormalLayout ();
			} else {
				Type = TYPE.One;
				OpenOneLayout ();
			}
			break;
		case ProvideOptionType.Enum.CARD_PREMIUM_GOTCHA:
			Type = TYPE.Premium;
			OpenPremiumLayout ();
			break;
		case ProvideOptionType.Enum.CARD_FIXED_GRADE_A:
		case ProvideOptionType.Enum.CARD_FIXED_GRADE_B:
		case ProvideOptionType.Enum.CARD_FIXED_GRADE_C:
		case ProvideOptionType.Enum.CARD_FIXED_GRADE_S:
		case ProvideOptionType.Enum.CARD_FIXED_GRADE_SM:
			Type = TYPE.One;
			OpenOneLayout ();
			break;
		}
	}

	protected void HideAll ()
	{
		CardGet.Close ();
		CardPackOpenNormal.Close ();
		CardPackOpenPremium.Close ();
		CardNew1X.Close ();
		CardNew5X.Close ();
		CardNew10X.Close ();
	}

	protected void OpenOneLayout ()
	{
		State = STATE.Back;
		CardGet.Open (OnNext);
	}

	protected void OpenNormalLayout ()
	{
		State = STATE.Back;
		CardPackOpenNormal.RefreshPackInfo (this.PackSpriteIndex);
		CardPackOpenNormal.Open (OnNext);
	}

	protected void OpenPremiumLayout ()
	{
		State = STATE.Back;
		CardPackOpenPremium.RefreshPackInfo (this.PackSpriteIndex);
		CardPackOpenPremium.Open (OnNext);
	}

	protected void OpenNewCard1XLayout ()
	{
		// Shows the card at CurrentCardIndex and moves the index on by one; IsNext records whether
		// cards remain for another page.
		var card = CardItems [CurrentCardIndex++];
		CardNew1X.NewCards [0].Refresh (card, card.ArtistDefine);
		State = STATE.Card1X;
		IsNext = CurrentCardIndex < CardItems.Length ? true : false;
		CardNew1X.Open (OnNext, OnEquip, IsNext, IsHideAutoEquipButton);
	}

	protected void OpenNewCard5XLayout ()
	{
		// Takes exactly five cards; callers open this page only when at least five remain, and the
		// 10-card page only when at least ten remain.
		for (var i = 0; i < 5; ++i) {
			var card = CardItems [CurrentCardIndex++];
			CardNew5X.NewCards [i].Refresh (card, card.ArtistDefine);
		}
		State = STATE.Card5X;
		IsNext = CurrentCardIndex < CardItems.Length ? true : false;
		CardNew5X.Open (OnNext, OnEquip, IsNext, IsHideAutoEquipButton);
	}

	protected void OpenNewCard10XLayout ()
	{
		for (var i = 0; i < 10; ++i) {
			var card = CardItems [CurrentCardIndex++];
			CardNew10X.NewCards [i].Refresh (card, card.ArtistDefine);
		}
		State = STATE.Card10X;
		IsNext = CurrentCardIndex < CardItems.Length ? true : false;
		CardNew10X.Open (OnNext, OnEquip, IsNext, IsHideAutoEquipButton);
	}

	public void SendCardAcquire ()
	{
		foreach (var card in CardItems) {
			FiveRocksUnity.FiveRocks.TrackEvent ("Card", "Acquire",
				card.GroupDataID, card.ArtistDataID, card.Grade + "." + card.Level,
				1L, null, 0L, null, 0L);
		}
	}

	/// <summary>
	/// First keeps one card per ArtistDataID, replacing it only when a later card has a strictly
	/// higher StatSummary; for example A(50), B(40), A(70) leave B(40) and A(70), and a tie keeps
	/// the earlier card.
	/// </summary>
	private void OnEquip ()
	{
		CardItem[] acquiredCards = CardItems;
		var optimalCards = new FastArray<CardItem> (acquiredCards.Length);
		for (int i = 0; i < acquiredCards.Length; i++) {
			CardItem acquiredCard = acquiredCards [i];
			CardItem optimalCard = null;
			for (int j = 0; j < optimalCards.Count; j++) {
				if (optimalCards [j].ArtistDataID == acquiredCard.ArtistDataID) {
					optimalCard = optimalCards [j];
					break;
				}
			}

			if (optimalCard == null) {
				optimalCards.Add (acquiredCard);
			} else if (optimalCard.StatSummary < acquiredCard.StatSummary) {
				optimalCards.Remove (optimalCard);
				optimalCards.Add (acquiredCard);
			}
		}

		// These two lists stay index-aligned: entry i of requestEquippedCards is the card
		// SSC.IsBetterCard reported for candidate i, and when it is null a null equippedCardUUID
		// is sent.
		var equipRequestList = new FastArray<CardItem> (optimalCards.Count);
		var requestEquippedCards = new FastArray<CardItem> (optimalCards.Count);
		for (int i = 0; i < optimalCards.Count; i++) {
			CardItem optimalCard = optimalCards [i];
			CardItem equippedCard;
			if (SSC.IsBetterCard (optimalCard, out equippedCard)) {
				equipRequestList.Add (optimalCard);
				requestEquippedCards.Add (equippedCard);
			}
		}

		if (0 < equipRequestList.Count) {
			SSNet.MultiEquipInterface[] datum = new SSNet.MultiEquipInterface[equipRequestList.Count];
			for (int i = 0; i < datum.Length; i++) {
				var data = new SSNet.MultiEquipInterface ();
				data.equipCardUUID = equipRequestList [i].UUID;
				data.equippedCardUUID = requestEquippedCards [i] != null
					? requestEquippedCards [i].UUID
					: null;
				datum [i] = data;
			}

			// The loading indicator completes in the response callback whatever the result, and
			// local equip state changes only when the server reports success.
			LoadingIndicator.Active ();

			SSNet.Card_multiEquip (datum, delegate (SSNet.CallData r) {
				LoadingIndicator.Complete ();

				if (r.IsSucceed) {
					for (int i = 0; i < equipRequestList.Count; i++) {
						SSC.EquipGroupMember (equipRequestList [i]);
					}
				}
			});
		}
	}

	/// <summary>
	/// While the intro is in its Loop state a tap is forwarded to it; otherwise the intro closes
	/// and the first reveal page is chosen by how many cards remain.
	/// </summary>
	private new void OnNext ()
	{
		switch (State) {
		case STATE.Back:
			switch (Type) {
			case TYPE.One:
				if (CardGetObject.STATE.Loop == CardGet.State) {
					CardGet.OnNext ();
					return;
				}
				CardGet.Close ();
				break;
			case TYPE.Normal:
				if (CardPackOpenObject.STATE.Loop == CardPackOpenNormal.State) {
					CardPackOpenNormal.OnNext ();
					return;
				}
				CardPackOpenNormal.Close ();
				break;
			case TYPE.Premium:
				if (CardPackOpenObject.STATE.Loop == CardPackOpenPremium.State) {
					CardPackOpenPremium.OnNext ();
					return;
				}
				CardPackOpenPremium.Close ();
				break;
			}
			HideAll ();

			// For example, 12 cards open a 10-card page, then the Card10X branch sees 2 left and
			// opens single-card pages.
			var remain = CardItems.Length - CurrentCardIndex;
			if (10 <= remain) {
				OpenNewCard10XLayout ();
			} else if (5 <= remain) {
				OpenNewCard5XLayout ();
			} else {
				OpenNewCard1XLayout ();
			}
			break;
		case STATE.Card1X:
			// Taps are ignored until the page reports IsDone; on the last page the popup ends with
			// Ok.
			if (CardNew1X.IsDone) {
				if (IsNext) {
					SoundFx.Play ("select.ogg.v");
					HideAll ();
					OpenNewCard1XLayout ();
				} else {
					Ok ();
				}
			}
			break;
		case STATE.Card5X:
			if (CardNew5X.IsDone) {
				if (IsNext) {
					SoundFx.Play ("select.ogg.v");
					HideAll ();
					// After a 5-card page only another 5-card page or single cards follow, never a
					// 10-card page.
					var remain5 = CardItems.Length - CurrentCardIndex;
					if (5 <= remain5) {
						OpenNewCard5XLayout ();
					} else {
						OpenNewCard1XLayout ();
					}
				} else {
					Ok ();
				}
			}
			break;
		case STATE.Card10X:
			if (CardNew10X.IsDone) {
				if (IsNext) {
					SoundFx.Play ("select.ogg.v");
					HideAll ();
					var remain10 = CardItems.Length - CurrentCardIndex;
					if (10 <= remain10) {
						OpenNewCard10XLayout ();
					} else if (5 <= remain10) {
						OpenNewCard5XLayout ();
					} else {
						OpenNewCard1XLayout ();
					}
				} else {
					Ok ();
				}
			}
			break;
		}
	}

	/// <summary>
	/// The back key steps through the same sequence as a tap.
	/// </summary>
	public override void OnBack ()
	{
		OnNext ();
	}
}
