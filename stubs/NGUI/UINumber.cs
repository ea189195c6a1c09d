// Stand-in for the project's NGUI add-on UINumber (sprite digits): the number is shown as the
// text of the UILabel on the same object, with its sign.
using UnityEngine;

public class UINumber : MonoBehaviour
{
	private uint mValue;
	private int mSign;

	public bool IsInit { get; private set; }

	public void Init()
	{
		IsInit = true;
	}

	public uint Value
	{
		get { return mValue; }
		set { ForceSetValue(value); }
	}

	/// <summary>0 shows a plus sign, 1 a minus sign.</summary>
	public int SelectedSign
	{
		set { mSign = value; Show(); }
	}

	public void ForceSetValue(uint value)
	{
		mValue = value;
		Show();
	}

	private void Show()
	{
		UILabel label = GetComponent<UILabel>();
		if(label != null) label.text = (mSign == 1 ? "-" : "") + mValue;
	}
}
