/*
 * Shows a page of new cards that appear one after another. Open resets the counters, readies every
 * card and disables the buttons. Update starts the next card every AppearTimeInterval seconds and
 * recounts finished cards each frame. When all cards are finished it starts their loops and
 * re-enables the buttons, and OnClick and OnEquip pass presses to the callbacks given to Open.
 */
using UnityEngine;

public partial class CardNewPageObject : MonoBehaviour
{
	public delegate void OnCompleteCallback();
	
	public delegate void OnEquipCallback();
	
	public UICache Base;
	
	public CardNewObject[] NewCards;
	
	public CommonButton BtnNext;
	public CommonButton BtnOk;
	public CommonButton BtnEquip;
	
	public float AppearTimeInterval = 1.0f;
	
	public float AppearCheckTime { get; protected set; }
	
	public int CurrentAppearIdx { get; protected set; }
	public int CurrentAppearCompleteIdx { get; protected set; }
	
	public bool IsDone { get { return NewCards.Length == CurrentAppearCompleteIdx; } }
	
	public OnCompleteCallback Callback { get; protected set; }
	
	public OnEquipCallback EquipCallback { get; protected set; }
	
	public void Open( OnCompleteCallback callback, OnEquipCallback equipCallback, bool isNext, bool isNonEquip )
	{
		SoundFx.Play( "recivewind.ogg.v" );
		
		Callback	= callback;
		EquipCallback	= equipCallback;
		
		Base.gameObject.SetActive( true );
		
		CurrentAppearIdx = CurrentAppearCompleteIdx = 0;
		
		// The first card starts one interval after Open: with an interval of 1.0 and three cards,
		// they start about 1, 2 and 3 seconds later.
		AppearCheckTime = Time.time;
		
		foreach (CardNewObject U in NewCards) {
			U.ReadyToAppear();
		}
		
		BtnNext.IsEnable = false; //	잠시 막아둔다.
		BtnOk.IsEnable = false;
		BtnEquip.IsEnable = false;
		
		// Non-equip pages show only BtnNext, labelled by the btn2 or btn1 key depending on isNext;
		// otherwise isNext chooses between BtnNext alone and the Ok and Equip pair.
		if (isNonEquip) {
			BtnNext.Text = LocaleData.Get( isNext? "name_open_card_pop_btn2" : "name_open_card_pop_btn1" );
			
			BtnNext.gameObject.SetActive( true );
			BtnOk.gameObject.SetActive( false );
			BtnEquip.gameObject.SetActive( false );
		} else {
			BtnNext.Text = LocaleData.Get( "name_open_card_pop_btn2" );	//	SELECT OTHER PACK
			BtnOk.Text = LocaleData.Get( "name_open_card_pop_btn1" );	//	OK
			BtnEquip.Text = LocaleData.Get( "name_open_card_pop_btn3" );	//	OK AND EQUIP
			
			BtnNext.gameObject.SetActive( isNext );	//	다른 팩을 선택하는 경우
			BtnOk.gameObject.SetActive( ! isNext );
			BtnEquip.gameObject.SetActive( ! isNext );
		}
	}
	
	
	public void Close()
	{
		Callback = null;
		EquipCallback = null;
		
		Base.gameObject.SetActive( false );
	}
	
	private void Update()
	{
		if (! IsDone) {
			if (CurrentAppearIdx < NewCards.Length) {
				float i = Time.time - AppearCheckTime;
				
				if (AppearTimeInterval <= i) {
					AppearCheckTime = Time.time;
					
					CardNewObject U = NewCards[ CurrentAppearIdx++ ];
					U.StartAppear();
				}
			}
			
			// The count is rebuilt from zero every frame rather than accumulated, so it always
			// reflects the cards' current states.
			CurrentAppearCompleteIdx = 0;
			
			foreach (CardNewObject U in NewCards) {
				if (U.IsAppearComplete) {
					CurrentAppearCompleteIdx++;
				}
			}
			
			// This runs on one frame only, because once IsDone is true the whole branch is skipped
			// on later frames.
			if (IsDone) {
				foreach (CardNewObject U in NewCards) {
					U.StartLoop();
				}
				
				BtnNext.IsEnable = true; //	잠시 막아둔 것을 복구한다.
				BtnOk.IsEnable = true;
				BtnEquip.IsEnable = true;
			}	//	if (IsDone)
		}	//	if (! IsDone)
	}	//	void Update()
	
	void OnClick( GameObject go )
	{
		SoundFx.Play( "select.ogg.v" );
		
		if (null != Callback) {
			Callback();
		}
	}
	
	void OnEquip( GameObject go )
	{
		SoundFx.Play( "equip.ogg.v" );
		
		BtnEquip.IsEnable = false;	//	BUG:버그 보완.
		
		if (null != EquipCallback) {
			EquipCallback();
		}
	}
}
