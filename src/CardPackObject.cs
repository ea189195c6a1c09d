/*
 * Sets the pack sprite by name, adding one to the index: index 0 selects "cardpack_1".
 */
using UnityEngine;

public class CardPackObject : MonoBehaviour
{
	public enum TYPE { Normal, Premium }
	
	public TYPE PackType;
	
	public UICache Base;
	public UICache Pack;
	public UICache Reflection;
	
	public void Refresh( int packSpriteIndex )
	{ Pack.sprite.spriteName = "cardpack_" + ( packSpriteIndex + 1 ); }
}
