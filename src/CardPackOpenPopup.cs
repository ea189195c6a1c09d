/*
 * Plays the card pack opening sequence and then reveals the acquired cards page by page. OnBuild
 * shuffles the card array and reports each acquisition to analytics. It then opens the normal or
 * premium pack animation, chosen by the product's gotcha option. OnNext, also reached through the
 * back button, moves from the pack animation to a five-card page or to pages of ten cards, and
 * finally closes. OnEquip keeps the best new card per artist and equips the ones SSC judges better
 * than the current member, in a single server request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CardPackOpenPopup : Popup
{
	public class Params : Popup.Params
	{
		public CardStoreData product;

		public int packSpriteIndex;
		public CardItem[] cardItems;
		public bool forceRemoveAutoEquipButton;
	}

	public enum STATE
	{
		Pack,
		Card5X,
		Card10X,
	}

	public CardPackOpenObject CardPackOpenNormal;
	public CardPackOpenObject CardPackOpenPremium;
	public CardNewPageObject CardNew5X;
	public CardNewPageObject CardNew10X;

	/// <summary>
	/// Set by each ten-card page; it tells whether another page remains.
	/// </summary>
	bool IsNext = false;

	public CardPackOpenPopup.STATE State { get; protected set; }
	public CardPackObject.TYPE PackType { get; protected set; }
	public int CurrentCardIdx { get; protected set; }
	public CardStoreData Product { get { Params param = (Params)ParamBuffer; return param.product; } }
	public int PackSpriteIndex{ get { Params param = (Params)ParamBuffer; return param.packSpriteIndex; } }
	public CardItem[] CardItems { get { Params param = (Params)ParamBuffer; return param.cardItems; } }
	public CardItem GetCardItem(int idx) { return CardItems[idx]; }
    public bool IsForceRemoveAutoEquipButton { get { Params param = (Params)ParamBuffer; return param.forceRemoveAutoEquipButton; } }

	protected override void OnBuild()
	{
		base.OnBuild();

		// 순서 랜덤하게
		CardItem[] result = ((Params)ParamBuffer).cardItems;
		FastArray<CardItem> resultList = new FastArray<CardItem>(result.Length, result);
		// The comparator returns a random -1, 0 or 1 and ignores both cards. The array is sorted
		// three times, and the result is written back into the params.
		resultList.Sort((l, r) => UnityEngine.Random.Range(-1, 2));
		resultList.Sort((l, r) => UnityEngine.Random.Range(-1, 2));
		resultList.Sort((l, r) => UnityEngine.Random.Range(-1, 2));
		((Params)ParamBuffer).cardItems = resultList.Trim(0, result.Length);
		
		CurrentCardIdx = 0;

		// Static Prefab desn't call awake
		CardPackOpenNormal.gameObject.ForceAwake();
		CardPackOpenPremium.gameObject.ForceAwake();
		CardNew10X.gameObject.ForceAwake();
		CardNew5X.gameObject.ForceAwake();

		HideAll();

		// If the option is neither normal nor premium, no pack layout opens and PackType keeps its
		// default.
		if(ProvideOptionType.Enum.CARD_NORMAL_GOTCHA == Product.provide.optionCardGotcha)
		{
			PackType = CardPackObject.TYPE.Normal;
			OpenNormalLayout();
		}
		else if(ProvideOptionType.Enum.CARD_PREMIUM_GOTCHA == Product.provide.optionCardGotcha)
		{
			PackType = CardPackObject.TYPE.Premium;
			OpenPremiumLayout();
		}

		SendCardAcquire();
	}

	protected void HideAll()
	{
		CardPackOpenNormal.Close();
		CardPackOpenPremium.Close();
		CardNew5X.Close();
		CardNew10X.Close();
	}

	protected void OpenNormalLayout()
	{
		State = STATE.Pack;
		CardPackOpenNormal.RefreshPackInfo(PackSpriteIndex);
		CardPackOpenNormal.Open(OnNext);
	}

	protected void OpenPremiumLayout()
	{
		State = STATE.Pack;
		CardPackOpenPremium.RefreshPackInfo(PackSpriteIndex);
		CardPackOpenPremium.Open(OnNext);
	}

	protected void OpenNewCard5XLayout()
	{
		State = STATE.Card5X;

		// Fills exactly five slots starting at CurrentCardIdx, and passes false for the next flag
		// because only one five-card page exists.
		for(int i = 0; i < 5; ++i)
		{
			var card = GetCardItem(CurrentCardIdx++);
			CardNew5X.NewCards[i].Refresh(card, card.ArtistDefine);
		}

		CardNew5X.Open(OnNext, OnEquip, false, IsForceRemoveAutoEquipButton);
	}

	protected void OpenNewCard10XLayout()
	{
		State = STATE.Card10X;

		// Each page consumes ten cards from CurrentCardIdx, so the array needs at least ten more
		// entries per page. For example, 20 cards make two pages.
		for(int idx = 0; idx < 10; ++idx)
		{
			var card = GetCardItem(CurrentCardIdx++);
			CardNew10X.NewCards[idx].Refresh(card, card.ArtistDefine);
		}

		// After the first of two ten-card pages, CurrentCardIdx is 10 and 10 < 20, so a second
		// page follows.
		IsNext = CurrentCardIdx < CardItems.Length;
		CardNew10X.Open(OnNext, OnEquip, IsNext, IsForceRemoveAutoEquipButton);
	}

	public void SendCardAcquire()
	{
		CardItem[] results = this.CardItems;
		foreach(CardItem card in results)
		{
			FiveRocksUnity.FiveRocks.TrackEvent("Card", "Acquire", card.GroupDataID,
				card.ArtistDataID, card.Grade + "." + card.Level, 1, null, 0, null, 0);
		}
	}

    private void OnEquip()
    {
        CardItem[] results = this.CardItems;

        // Keeps one card per ArtistDataID. A later duplicate replaces the kept card only when its
        // StatSummary is strictly higher, so on ties the earlier card stays.
        FastArray<CardItem> resultUniqueModel = new FastArray<CardItem>(results.Length);
        for(int i = 0; i < results.Length; ++i)
        {
            CardItem oldCard = results[i];
            CardItem uniqueCard = null;

            for(int j = 0; j < resultUniqueModel.Count; ++j)
            {
                if(resultUniqueModel[j].ArtistDataID == oldCard.ArtistDataID)
                {
                    uniqueCard = resultUniqueModel[j];
                    break;
                }
            }

            if(null == uniqueCard)
            {
                resultUniqueModel.Add(oldCard);
            }
            else
            {
                if(uniqueCard.StatSummary < oldCard.StatSummary)
                {
                    resultUniqueModel.Remove(uniqueCard);
                    resultUniqueModel.Add(oldCard);
                }
            }
        }

        FastArray<CardItem> equipRequestList = new FastArray<CardItem>(resultUniqueModel.Count);
        FastArray<CardItem> unequipRequestList = new FastArray<CardItem>(resultUniqueModel.Count);
        for(int i = 0; i < resultUniqueModel.Count; ++i)
        {
            CardItem equipCard = resultUniqueModel[i];
            CardItem unequippedCard = null;
            // Only cards SSC reports as better are sent. The card they would displace is paired by
            // the same list index.
            if(SSC.IsBetterCard(equipCard, out unequippedCard))
            {
                equipRequestList.Add(equipCard);
                unequipRequestList.Add(unequippedCard);
            }
        }

        if(0 < equipRequestList.Count)
        {
            SSNet.MultiEquipInterface[] param = new SSNet.MultiEquipInterface[equipRequestList.Count];
            for(int i = 0; i < param.Length; ++i)
            {
                param[i] = new SSNet.MultiEquipInterface();
                param[i].equipCardUUID = equipRequestList[i].UUID;
                // A null displaced card sends a null UUID.
                param[i].equippedCardUUID = (unequipRequestList[i]!=null ? unequipRequestList[i].UUID : null);
            }

            LoadingIndicator.Active();
            SSNet.Card_multiEquip(param, res =>
                {
                    LoadingIndicator.Complete();

                    if(res.IsSucceed)
                    {
                        // Local group membership is updated only after the server confirms the
                        // request.
                        for(int i = 0; i < equipRequestList.Count; ++i)
                            SSC.EquipGroupMember(equipRequestList[i]);
                    }
                });
        }
    }

	void OnNext()
	{
		switch(State)
		{
		case STATE.Pack:
			switch(PackType)
			{
			case CardPackObject.TYPE.Normal:
				// While the pack animation is looping, a tap is forwarded to it and the layout
				// does not advance yet.
				if(CardPackOpenNormal.State == CardPackOpenObject.STATE.Loop)
				{
					CardPackOpenNormal.OnNext();
					return;
				}
				CardPackOpenNormal.Close();
				break;
			case CardPackObject.TYPE.Premium:
				if(CardPackOpenPremium.State == CardPackOpenObject.STATE.Loop)
				{
					CardPackOpenPremium.OnNext();
					return;
				}
				CardPackOpenPremium.Close();
				break;
			}

			// Exactly five cards use the five-card page, and any other count uses ten-card pages.
			if(CardItems.Length == 5)
				OpenNewCard5XLayout();
			else
				OpenNewCard10XLayout();
			break;

		case STATE.Card5X:
			// Taps before the page reports IsDone are ignored.
			if(CardNew5X.IsDone == true)
				this.Ok();
			break;

		case STATE.Card10X:
			if(CardNew10X.IsDone == true)
			{
				if(IsNext == true)
				{
					SoundFx.Play("select.ogg.v");
					OpenNewCard10XLayout();
				}
				else
					this.Ok();
			}
			break;
		}
	}

	/// <summary>
	/// Back never closes the popup directly; it advances the sequence like a tap.
	/// </summary>
	public override void OnBack()
	{
		OnNext();
	}
}
