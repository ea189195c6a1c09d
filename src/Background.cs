using UnityEngine;

/// <summary>
/// Background.
/// </summary>
public class Background : GamePanelContents {

	/// <summary>
	/// Set in OnAwake; there is one slot, so a second Background overwrites the first.
	/// </summary>
	public static Background Instance;

	/// <summary>
	/// Purge this instance.
	/// </summary>
	public static void Purge()
	{
		// Clears the static slot so a torn-down panel is no longer reachable through Instance.
		Instance = null;
	}

	/// <summary>
	/// On awake.
	/// </summary>
	protected override void OnAwake()
	{
		Background.Instance = this;
	}

	/// <summary>
	/// On start.
	/// </summary>
	protected override void OnStart()
	{
	}
}
