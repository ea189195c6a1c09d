using UnityEngine;
using FiveRocksUnity;
using Newtonsoft.Json.Linq;

public partial class InventoryScene : MonoBehaviour
{
	/// <summary>
	/// event function : 좌측 GroupListPanel 데이터가 갱신되어 화면에 반영될때 호출 요청되는 이벤트
	/// </summary>
	private void GroupUpdateData( UIDraggableCircularPanel.OnEventUpdateDataParam e )
	{
		GroupItem groupItem = SSC.GetGroup( e.offsetIndex );
		GroupObjectList[e.controlOriginalArrayIndex].Refresh( groupItem, e.offsetIndex );
	}
	
	private void GroupUpdateNextIndex( UIDraggableCircularPanel.OnEventUpdateNextIndexParam e )
	{
		// Skips the slide sound for the first index event, raised while the wheel is set up on
		// entry.
		if ( IsEnter )
		{
			IsEnter = false;
		}
		else
		{
			SoundFx.Play
			(
				"slidegrouplist.ogg.v"
			);
		}
		// The index is zero-based; the label shows it from 1.
		PageCurrentCount.text = ( e.nextIndex + 1 ).ToString();
	}

	/// <summary>
	/// 우측 CardListPanel 데이터가 갱신되어 화면에 반영될때 호출 요청되는 이벤트
	/// </summary>
	private void CardUpdateData( UIDraggableCircularPanel.OnEventUpdateDataParam e )
	{
		// offsetIndex is a position in CurrentCardList, so the list must be refilled before
		// SetItemCount changes the count.
		CardObjectList[e.controlOriginalArrayIndex].Refresh( CurrentCardList[e.offsetIndex], null, true );
	}

}
