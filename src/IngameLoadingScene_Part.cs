using UnityEngine;

public partial class IngameLoadingScene : MonoBehaviour
{
	/// <summary>Fills LD.LoadedNotes from the chart and counts the notes the player plays.</summary>
	void CreatePlayNote()
	{
		try
		{
			LD.LoadedPlayNoteCount = IngameScene.CreateNotes(LD.LoadedContext, LD.LoadedNotes);
		}
		catch (System.Exception e)
		{
			Debug.LogError(e);
		}
	}
}
