using UnityEngine;

/// <summary>
/// 기존 버전 xx.xx.xxxx.xxx.x.xx 에 . 을 추가하여 포맷을 xx.xx.xx.xxx.x.xx 로 왼쪽에 널을 포함한 뎁스를 추가. 표시는 xx.xx.xx.x
/// 변경된 정책에 따르면 Build Option 은 각 마켓별 버젼 Prefix Code 가 됨. 
/// 그러므로 다시 앞과 뒤로 나누는 형식으로 되돌림.
/// </summary>
public class VersionData
{
	public static int MajorVersion { get { return 1; } } //앱스토어의 버젼과 같아야 함.	
	public static int MinorVersion { get { return	0; } } //앱스토어의 버젼과 같아야 함.
	public static int ReleaseVersion { get { return 4; } } //외형만 변경.
	public static int BuildVersion { get { return	7; } } //플레이어 코드만 변경.
	public static int AndroidClientVersion { get { return 6; } } //클라이언트만 변경 통신 변경 값
	public static int iOSClientVersion { get { return		0; } } //클라이언트만 변경 통신 변경 값
	/// <summary>
	/// The Android value is used on every platform.
	/// </summary>
	public static int ClientVersion { get { return AndroidClientVersion; } } //클라이언트만 변경 통신 변경 값
	public static int ApiVersion { get { return		5; } } //클라이언트만 변경 통신 변경 값
	public static string LocaleBuildCode { get { return "us"; } }
	public static string BuildOptionString { get { return string.Empty ; } }

	/// <summary>
	/// Any locale code containing "zh" gets an empty store name. With "us" the result is
	/// "googleplay".
	/// </summary>
	public static string StoreTypeName{
		get{
			if(LocaleBuildCode.Contains("zh")) { return string.Empty; }
			return "googleplay" ;
		}
	}

	/// <summary>
	/// Stored in PlayerPrefs and defaults to 0 when absent. Renaming either key loses the saved
	/// values.
	/// </summary>
	public static int AssetVersion
	{
		get
		{
			return PlayerPrefs.GetInt("ver_asset", 0);
		}
		set
		{
			PlayerPrefs.SetInt("ver_asset", value);
		}
	}
	public static int AssetVersion_Installed
	{
		get
		{
			return PlayerPrefs.GetInt("ver_asset_i", 0);
		}
		set
		{
			PlayerPrefs.SetInt("ver_asset_i", value);
		}
	}
	public static string MajorVersionString
	{
		get
		{
			// Gives "1.0.4.us" with the current values.
			return string.Format("{0}.{1}.{2}.{3}{4}", MajorVersion,MinorVersion,ReleaseVersion,LocaleBuildCode,BuildOptionString);
		}
	}

	public static string DetailVersionString
	{
		get
		{
			// Gives "1.0.4.7.6.5.us" with the current values.
			return string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}{7}", MajorVersion,MinorVersion,ReleaseVersion,BuildVersion,ClientVersion,ApiVersion,LocaleBuildCode,BuildOptionString);
		}
	}
}
