using UnityEngine;

public class NextScene : MonoBehaviour {

	private int frame;

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
	}

	/// <summary>
	/// On update.
	/// </summary>
	void LateUpdate()
	{
		// Runs once per scene: step 1 on the second LateUpdate and step 2 on the fourth, then the
		// counter stops at 4 and nothing more happens.
		if (4 > this.frame)
		{
			this.frame++;
			if (2 == this.frame)
			{
				SceneManager.OnNextStep1();
			}
			if (4 == this.frame)
			{
				SceneManager.OnNextStep2();
			}
		}
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
		// Raises the flag on SceneManager as this object goes away, so it is set whenever the step
		// object is torn down.
		SceneManager.IsUpdateGC = true;
	}
}
