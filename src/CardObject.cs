/*
 * Fills a large or small card face from one of three sources: a card item, an artist's empty
 * placeholder images when there is no card, or a default texture when neither is given. Refresh
 * first turns the optional badges off, then turns on only those the data supports. TextureCheck
 * reports whether the photo and, on large cards, the emblem and name textures are enabled.
 */
using UnityEngine;

/**
 *	CardPackObject와 함게 다음 위치에 정적으로 배치되어 사용됩니다.
 *
 *	UISlotContents/CardSlot
 *	UISlotContents/PackPlate
 */
public class CardObject : MonoBehaviour
{
	public enum TYPE { Large, Small }
	
	public TYPE CardType;
	
	public UITexture Photo;
	
	public UITexture Tier;
	public UITexture Level;
	public UITexture Emblem;
	public UITexture ThemeName;	//	Valhalla
	public UITexture ArtistName;	//	By OlaOla	
	
	public UITexture Check;
	
	public void Refresh( CardItem cardItem, ArtistData artistData )
	{ Refresh( cardItem, artistData, false ); }
	
	public void Refresh( CardItem cardItem, ArtistData artistData, bool isCheck )
	{
		// Badges are reset first so that a reused card shows nothing left over from its previous
		// data.
		Tier.gameObject.SetActive( false );
		Level.gameObject.SetActive( false );
		
		if (TYPE.Large == CardType) {
			//	카드의 Tier, Level, Emblem, Theme, Artist 순으로 켜져야 하는 서열
			Emblem.gameObject.SetActive( false );
			ThemeName.gameObject.SetActive( false );
			ArtistName.gameObject.SetActive( false );
		} else {
			//	카드의 Tier, Level, Check 순으로 켜져야 하는 서열
			Check.gameObject.SetActive( false );
		}
		
		//	CardInfo
		if (null != cardItem) {
			Tier.gameObject.SetActive( true );
			Level.gameObject.SetActive( 0 < cardItem.Level );
			
			//	CardInfo
			if (TYPE.Large == CardType) {
				Emblem.gameObject.SetActive( true );
				ThemeName.gameObject.SetActive( true );
				ArtistName.gameObject.SetActive( true );
				
				Photo.SetTexture( cardItem.CardImageUrl_Large, cardItem.CardImageFile_Large );
				
				// Tier and level textures are looked up by the card's Grade string.
				Tier.mainTexture = SSC.LargeTierTextures[cardItem.Grade];
				
				GroupItem groupItem = SSC.GetGroup( cardItem.GroupIndex );
				
				Emblem.SetTexture_MakePixelPerfect( groupItem.EmblemImageUrl, groupItem.EmblemImageFile );
				
				ThemeName.SetTexture( cardItem.ThemeNameImageUrl, cardItem.ThemeNameImageFile );
				ArtistName.SetTexture( cardItem.ArtistNameImageUrl, cardItem.ArtistNameImageFile );
				
				// Level 0 shows no level badge; level n uses index
				// n-1.
				if (0 < cardItem.Level) {
					Level.mainTexture = SSC.LargeLevelTextures[cardItem.Grade][cardItem.Level-1];
				}
			
			} else {
				Photo.SetTexture_MakePixelPerfect( cardItem.CardImageUrl, cardItem.CardImageFile );
				
				Tier.mainTexture = SSC.SmallTierTextures[cardItem.Grade];
				
				if (0 < cardItem.Level) {
					Level.mainTexture = SSC.SmallLevelTextures[cardItem.Grade][cardItem.Level-1];
				}
				
				// At most one check mark shows, chosen in priority order: equipped, then material,
				// then new; when none applies it stays hidden.
				if (isCheck) {
					if (cardItem.IsEquip) {
						Check.gameObject.SetActive( true );
						Check.mainTexture = SSC.EquipCheckTexture;
					} else if (cardItem.IsMaterial) {
						Check.gameObject.SetActive( true );
						Check.mainTexture = SSC.MaterialCheckTexture;
					} else if (cardItem.IsNew) {
						Check.gameObject.SetActive( true );
						Check.mainTexture = SSC.NewCheckTexture;
					}
				}
			}
		/*	CardInfo가 없다면 ArtistInfo는 존재함
		 */
		} else if (null != artistData) {
			Tier.gameObject.SetActive( true );
			
			if (TYPE.Large == CardType) {
				Photo.SetTexture( artistData.emptyImageLarge, artistData.emptyImageLarge_File );
				
				Tier.mainTexture = SSC.EmptyLargeTierTexture;
				
				// Only the large placeholder's tier is resized to its texture's pixel size.
				Tier.MakePixelPerfect();
			} else {
				Photo.SetTexture( artistData.emptyImageSmall, artistData.emptyImageSmall_File );
				
				// The small placeholder gets a fixed 94 by 132 scale; the Vector2 converts to a
				// Vector3 with z set to 0.
				Photo.transform.localScale = new Vector2(94.0f, 132.0f);
				Tier.mainTexture = SSC.EmptySmallTierTexture;
			}
		}
		
		//	기본 에셋값을 지정해 줌
		else {		
			// With neither source given, Tier and Level stay hidden and only the photo changes.
			Photo.mainTexture = SSC.EmptyArtistTexture;
		}
	}
	
	
	/**
	 *	텍스쳐 초기화가 완료된지 검사
	 *
	 *	false를 리턴한 결과에 대해서는 검사를 다시 일정 시간 이후 다시 검사함.
	 */
	public bool TextureCheck()
	{
		// An inactive card always reports ready, so callers polling it are not held back.
		if (gameObject.activeSelf) {
			if (!Photo.enabled) {
				return false;
			}

			if (TYPE.Large == CardType) {
				// Small cards skip these three textures.
				if (!Emblem.enabled || !ThemeName.enabled || !ArtistName.enabled) {
					return false;
				}
			}
		}

		return true;
	}
}
