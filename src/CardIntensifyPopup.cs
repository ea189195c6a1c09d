/*
 * Runs the card power-up screen, where one selected card absorbs a list of material cards and each
 * material's outcome is shown in turn. OnTryClick sends every material UUID in one request. On
 * success, the selected card takes the returned account, and the per-material success flags are
 * stored in ResultContext. Update waits for the starting animation to end, then calls
 * OpenResultLayout. OpenResultLayout shows one material's outcome each time it is called.
 * OnNextClick charges that material's price before moving to the next result or closing.
 * ClosePopup removes the consumed materials.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CardIntensifyPopup : Popup
{
	/// <summary>
	/// price, materialCardItem and the server's result list are read at the same index, so each
	/// material's price sits at that material's position.
	/// </summary>
	public class Params : Popup.Params
	{
		public List<int> price;
		public CardItem selectCardItem;
		public List<CardItem> materialCardItem;
	}

	public enum STATE
	{
		Arrow,
		Starting,
		Result,
	}

	public UICache MyAnim;

	public AnimationClip ArrowAnim;
	public AnimationClip StartingAnim;
	public AnimationClip SucceedAnim;
	public AnimationClip FailedAnim;

	public UICache TryButton;
	public UITexture TryButtonBox;
	public UILabel TryButtonText;

	// Arrow
	public UICache Arrow;
	public CardObject SelectCard;
	public CardObject MaterialCard;

	// Result
	public CardObject NewCard;

	public UICache Ability;
	public AbilityInfo AbilityInfo;

	public UICache AbilityIconBase;
	public UICache AbilityIcon;
	public UICache AbilityTitleBase;
	public UILabel AbilityTitle;
	public UILabel AbilityOkBtn;

	// Particle Group
	public UICache Particle;

	public Color PowerUpColor;
	public Color UpGradeColor;

	// Local variables
	STATE State = STATE.Arrow;
	/// <summary>
	/// Index of the next result to show. OpenResultLayout increments it after reading, so after a
	/// result is shown it equals the number of materials already revealed.
	/// </summary>
	int MaterialIndex = 0;
	bool IsNext = true;
	// Result
	List<bool> ResultContext;
	/// <summary>
	/// Copy of the selected card as it was before the request, stepped up one level per displayed
	/// success so each result can show the gain over the previous step.
	/// </summary>
	CardItem TempCardItem;
	/// <summary>
	/// Price of the material whose result is on screen; OnNextClick charges it.
	/// </summary>
	int TempPrice;

	public bool IsMaxLevel { get; private set; }
	public bool IsNeedGold { get; private set; }

	protected override void OnBuild()
	{
		base.OnBuild();

		Params param = (Params)ParamBuffer;

		// Cards already at MAX_LEVEL get the upgrade label and color instead of the power-up ones.
		IsMaxLevel = param.selectCardItem.Level < CardItem.MAX_LEVEL ? false : true;
		if(!IsMaxLevel)
		{
			TryButtonText.text = LocaleData.Get("name_card_intensify_btn_powerup");
			TryButtonBox.color = PowerUpColor;
		}
		else
		{
			TryButtonText.text = LocaleData.Get("name_card_intensify_btn_upgrade");
			TryButtonBox.color = UpGradeColor;
		}

		State = STATE.Arrow;
		MaterialIndex = 0;
		IsNext = true;
		ResultContext = new List<bool>();
		IsNeedGold = false;
		TempCardItem = null;
		TempPrice = 0;

		HideAll();

		IconBase.gameObject.SetActive(true);
		TitleBase.gameObject.SetActive(true);
		BtnCancelBase.gameObject.SetActive(true);
		TryButton.gameObject.SetActive(true);

		SelectCard.Refresh(param.selectCardItem, null);
		// Only the first material is previewed, because MaterialIndex was just reset to 0.
		MaterialCard.Refresh(param.materialCardItem[MaterialIndex], null);
	}

	void Update()
	{
		// The result layout opens only once the starting clip has stopped, and only after the
		// success callback has set State to Starting.
		if(State == STATE.Starting && false == MyAnim.animation.isPlaying)
		{
			State = STATE.Result;
			OpenResultLayout();
		}
	}

	void HideAll()
	{
		IconBase.gameObject.SetActive(false);
		TitleBase.gameObject.SetActive(false);
		BtnOkBase.gameObject.SetActive(false);
		BtnCancelBase.gameObject.SetActive(false);
		TryButton.gameObject.SetActive(false);

		SelectCard.gameObject.SetActive(false);
		MaterialCard.gameObject.SetActive(false);

		Particle.gameObject.SetActive(false);
	}

	void OnTryClick()
	{
		Params paramBuff = (Params)ParamBuffer;

		// Nothing happens without a selected card and at least one material.
		if(paramBuff.selectCardItem != null && paramBuff.materialCardItem != null && 0 < paramBuff.materialCardItem.Count)
		{
			// Block back button
			ParamBuffer.backBtnLock = true;

			HideAll();
			
			MyAnim.ChangeAnimByClip(StartingAnim);
			MyAnim.animation.ForcePlay(true);

			string[] materialUUID = new string[paramBuff.materialCardItem.Count];
			for(int i = 0; i < paramBuff.materialCardItem.Count; ++i) materialUUID[i] = paramBuff.materialCardItem[i].UUID;

			SSNet.Card_intensify(paramBuff.selectCardItem.UUID, materialUUID, (res) =>
			{
				SSC.Log("Card Intensify Try = " + res.Result);

				MyAnim.animation.wrapMode = WrapMode.Once;

				// Snapshot taken before ChangeAccount overwrites the selected card, so the
				// pre-upgrade level and stats stay available.
				TempCardItem = new CardItem(paramBuff.selectCardItem.ItemRaw);

				if(res.IsSucceed)
				{
					var newCard = res.Result["card"];
					var account = newCard.ToObject<CardAccountItem>();
					paramBuff.selectCardItem.ChangeAccount(account);
					IsMaxLevel = paramBuff.selectCardItem.Level < CardItem.MAX_LEVEL ? false : true;

					var jArray = res.Result["context"].Value<JArray>();
					// One bool per material, in request order; OpenResultLayout reads these by
					// MaterialIndex.
					for(int i = 0; i < jArray.Count; ++i) ResultContext.Add(jArray[i].Value<bool>());

					SendCardIntensify();

					// Update picks this up once the starting clip finishes. On failure the state
					// stays at Arrow, so no result layout is opened.
					State = STATE.Starting;
				}
				else
				{
					// Unblock back button
					ParamBuffer.backBtnLock = false;
				}
			});
		}
	}

	void OpenResultLayout()
	{
		Params param = (Params)ParamBuffer;

		HideAll();

		// Read before MaterialIndex is incremented, so the price belongs to the result being
		// shown.
		TempPrice = param.price[MaterialIndex];

		bool result = ResultContext[MaterialIndex];

		MaterialIndex++;
		// For example, with 3 results, showing index 2 makes MaterialIndex 3 and IsNext false.
		IsNext = MaterialIndex < ResultContext.Count ? true : false;

		CardItem resultCardItem = null;
		int upScore = 0;
		int upEnergy = 0;

		if(result)
		{
			SoundFx.Play("powerupsuccess.ogg.v");

			var tempLevel = TempCardItem.Level + 1;

			// The intermediate level is built from the balance table while it is still below the
			// final level. Example: pre-upgrade level 3, final level 5, two successes. The first
			// shows level 4 from table "grade.4". The second has tempLevel 5, which is not below
			// 5, so it shows the final card.
			if(tempLevel < param.selectCardItem.Level)
			{
				// 카드 강화 성공
				var prevScore = TempCardItem.Score;
				var prevEnergy = TempCardItem.Energy;
				TempCardItem.Level++;
				var balance = TempCardItem.Grade + "." + TempCardItem.Level;
				var table = CardBalanceData.Get(balance);

				TempCardItem.Score = table.groupScore;
				TempCardItem.Energy = table.energy;

				resultCardItem = TempCardItem;
				upScore = table.groupScore - prevScore;
				upEnergy = table.energy - prevEnergy;
			}
			else
			{
				resultCardItem = param.selectCardItem;
				// The last step shows the server card, and its gains are measured against the
				// previous intermediate step.
				upScore = param.selectCardItem.Score - TempCardItem.Score;
				upEnergy = param.selectCardItem.Energy - TempCardItem.Energy;
				TempCardItem = resultCardItem;
			}

			AbilityInfo.Refresh(resultCardItem, null);
			AbilityInfo.RefreshRise(resultCardItem, upScore, upEnergy);
			NewCard.Refresh(resultCardItem, null);

			MyAnim.ChangeAnimByClip(SucceedAnim);
		}
		else
		{
			SoundFx.Play("powerupfail.ogg.v");

			// A failure shows the latest intermediate card, unless that card has already reached
			// the final level.
			if(TempCardItem.Level < param.selectCardItem.Level)
			{
				resultCardItem = TempCardItem;
			}
			else
			{
				resultCardItem = param.selectCardItem;
			}

			AbilityInfo.Refresh(resultCardItem, null);
			NewCard.Refresh(resultCardItem, null);

			MyAnim.ChangeAnimByClip(FailedAnim);
		}

		// Ability
		BtnOkText = LocaleData.Get(IsNext ? "name_card_intensify_btn_next" : "name_card_intensify_btn1");

		// The ability header is placed at the base popup's icon and title positions and uses the
		// base params' icon and title.
		AbilityIconBase.transform.localPosition = IconBase.transform.localPosition;
		AbilityIcon.sprite.spriteName = param.icon;

		AbilityTitleBase.transform.localPosition = TitleBase.transform.localPosition;
		AbilityTitle.text = param.title;
		AbilityOkBtn.text = BtnOkText;

		MyAnim.animation.ForcePlay(true);
	}

	void SendCardIntensify()
	{
		Params param = (Params)ParamBuffer;

		// The "grade.level" string is taken after ChangeAccount, so it reflects the post-request
		// card.
		var balance = param.selectCardItem.Grade + "." + param.selectCardItem.Level;
		FiveRocksUnity.FiveRocks.TrackEvent("Card", "IntensifyTry", param.selectCardItem.GroupDataID,
			param.selectCardItem.ArtistDataID, balance, 1, null, 0, null, 0);

		// Per material, the loop reports the outcome, the material's own grade and level, and its
		// price, both as a currency spend and as a price event.
		for(int i = 0; i < ResultContext.Count; ++i)
		{
			// 강화 성공 / 실패
			var result = ResultContext[i] ? "Success" : "Fail";
			FiveRocksUnity.FiveRocks.TrackEvent("Card", "Intensify" + result, param.selectCardItem.GroupDataID,
				param.selectCardItem.ArtistDataID, balance, 1, null, 0, null, 0);

			// 강화 재료
			var balanceM = param.materialCardItem[i].Grade + "." + param.materialCardItem[i].Level;
			FiveRocksUnity.FiveRocks.TrackEvent("Card", "IntensifyMaterial", param.materialCardItem[i].GroupDataID,
				param.materialCardItem[i].ArtistDataID, balanceM, 1, null, 0, null, 0);

			// 소재비
			FiveRocksUnity.FiveRocks.TrackEvent("Economy", "Rhythm Point", "Inventory", "Intensify", "Quantity",
				-param.price[i], null, 0, null, 0);

			FiveRocksUnity.FiveRocks.TrackEvent("Card", "IntensifyPrice", balanceM, null, "Rhythm Point",
				param.price[i], null, 0, null, 0);
		}
	}

	void OnNextClick(GameObject go)
	{
		Params param = (Params)ParamBuffer;

		// Input is ignored until the result clip has finished.
		if(State == STATE.Result && false == MyAnim.animation.isPlaying)
		{
			// Without enough gold, the popup closes and removes only the materials already
			// revealed. IsNeedGold lets the caller react to the shortfall.
			if(SSC.MyGold < TempPrice)
			{
				// Go To Gold Store
				SoundFx.Play("fail.ogg.v");
				IsNeedGold = true;
				this.ClosePopup(MaterialIndex);
			}
			else
			{
				// Gold is deducted on the client for each revealed result.
				SSC.MyGold -= TempPrice;

				if(true == IsNext)
				{
					SoundFx.Play("decide.ogg.v");
					// Still have material
					OpenResultLayout();
				}
				else
				{
					SoundFx.Play("select.ogg.v");
					// End result
					ClosePopup(ResultContext.Count);
				}
			}
		}
	}

	void ClosePopup(int count)
	{
		Params param = (Params)ParamBuffer;

		// Removes the first count materials from the list order.
		for(int i = 0; i < count; ++i)
			CardItem.RemoveItem(param.materialCardItem[i]);

		var group = SSC.GetGroup(param.selectCardItem.GroupDataID);
		group.BonusEffectCheck(param.selectCardItem.ThemeDataID);

		this.Ok();
	}
}
