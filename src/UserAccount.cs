/*
 * Keeps the signed-in user's data from the userAccount JSON in a static field, and keeps the
 * sign-in state in PlayerPrefs, so the chosen provider, user id, password and ISO code outlive
 * Close. The current provider type is read from PlayerPrefs on each access. Auth and the related
 * getters look up its entry in the user's provider map and fall back to one shared invalid entry.
 * Properties that read Data return defaults when nothing is loaded, except ObjectID and UUID.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class UserAccount
{
	public class RawData
	{
		public long objectID { get ; set ; }
		public string uuid { get ; set ; }
		public string nickname { get ; set ; }

		/// <summary>
		/// Forwards to the static IsoCode, so deserializing RawData writes the code into
		/// PlayerPrefs, and a null or empty value is stored as UN.
		/// </summary>
		public string isoCode
		{
			get {
				return IsoCode ;
			}
			set {
				IsoCode = value ;
			}
		}

		public string profileImage { get ; set ; }
		public string facebookID { get ; set ; }
		public bool isTutorialComplete { get ; set ; }
		public int nicknameChanger { get ; set ; }
		public Dictionary<string,AuthProviderItem> authProvider { get ; set ; }
	}
	public static RawData Data ;

	/// <summary>
	/// One shared instance is returned whenever an entry is missing; IsAuthSSNet and IsAuthFB
	/// detect it by reference, and because its fields are settable, changing them changes the
	/// fallback everywhere.
	/// </summary>
	private static AuthProviderItem AuthInvalid_ = new AuthProviderItem( AuthProviderType.Invalid.id , string.Empty , string.Empty ) ;

	public static void Open( JToken token )
	{
		Data = token["userAccount"].ToObject<RawData>() ;
	}
	public static void Close()
	{
		Data = null ;
	}

	/// <summary>
	/// Unlike most properties here, this throws when Data is null.
	/// </summary>
	public static long ObjectID
	{
		get {
			return Data.objectID ;
		}
	}
	public static string UUID
	{
		get {
			return Data.uuid ;
		}
	}
	public static string NickName
	{
		get {
			return Data != null ? Data.nickname : null ;
		}
		set {
			if( Data != null )	Data.nickname = value ;
		}
	}
	public static AuthProviderType AuthType
	{
		get {
			// Read from PlayerPrefs on every access, defaulting to the Invalid type's id when
			// nothing has been saved.
			return AuthProviderType.Get( PlayerPrefs.GetString( "User_Auth_Type" , AuthProviderType.Invalid.id ) ) ;
		}
		private set {
			PlayerPrefs.SetString( "User_Auth_Type" , value != null ? value.id : AuthProviderType.Invalid.id ) ;
		}
	}
	/// <summary>
	/// Stores the entry under the id of the type looked up from its provider, replacing any earlier
	/// entry, then saves that type as current even when Data is null.
	/// </summary>
	private static void SetAuth( AuthProviderItem auth )
	{
		AuthProviderType authType = AuthProviderType.Get( auth.provider ) ;
		if( Data != null )
		{
			if( Data.authProvider.ContainsKey( authType.id ) )
			{
				Data.authProvider[authType.id] = auth ;
			}
			else
			{
				Data.authProvider.Add( authType.id , auth ) ;
			}
		}
		AuthType = authType ;
	}
	public static AuthProviderItem GetAuth( string authType )
	{
		if( Data == null )
		{
			return null;
		}
		Dictionary<string, AuthProviderItem> list = Data.authProvider;
		if (list == null)
		{
			return null;
		}
		AuthProviderItem result;
		if (!Data.authProvider.TryGetValue(authType, out result))
		{
			return null;
		}
		return result;
	}
	public static AuthProviderItem Auth
	{
		get {
			// Reading Auth has a side effect: a missing entry sets IsValid to false, which saves
			// the Invalid type as current. AuthTemp returns the same fallback without changing
			// anything.
			AuthProviderItem item = GetAuth( AuthType.id ) ;
			if( item == null )
			{
				IsValid = false ;
				item = AuthInvalid ;
			}
			return item ;
		}
		set {
			SetAuth( value ) ;
		}
	}
	public static AuthProviderItem AuthInvalid
	{
		get {
			return AuthInvalid_ ;
		}
	}
	public static AuthProviderItem AuthTemp
	{
		get {
			AuthProviderItem rv = GetAuth( AuthType.id ) ;
			if( rv == null )
			{
				rv = AuthInvalid ;
			}
			return rv ;
		}
	}
	public static AuthProviderItem AuthSSNet
	{
		get {
			AuthProviderItem rv = GetAuth( AuthProviderType.Get( AuthProviderType.Enum.SSNET ).id ) ;
			if( rv == null )
			{
				rv = AuthInvalid ;
			}
			return rv ;
		}
	}
	public static AuthProviderItem AuthFB
	{
		get {
			AuthProviderItem rv = GetAuth( AuthProviderType.Get( AuthProviderType.Enum.FACEBOOK ).id ) ;
			if( rv == null )
			{
				rv = AuthInvalid ;
			}
			return rv ;
		}
	}
	public static string UserId
	{
		get {
			return PlayerPrefs.GetString( "User_Id" , string.Empty ) ;
		}
		set {
			PlayerPrefs.SetString( "User_Id" , value ) ;
		}
	}
	public static string Email
	{
		get {
			// Goes through Auth, so asking for the email when the current type has no entry also
			// resets the current type to Invalid.
			AuthProviderItem item = Auth ;
			return item.email ;
		}
	}
	public static string Password
	{
		get {
			return PlayerPrefs.GetString( "User_Password" , string.Empty ) ;
		}
		set {
			PlayerPrefs.SetString( "User_Password" , value ) ;
		}
	}
	public static string IsoCode
	{
		get {
			return PlayerPrefs.GetString( "User_IsoCode" , "UN" ) ;
		}
		set {
			PlayerPrefs.SetString( "User_IsoCode" , ! string.IsNullOrEmpty( value ) ? value : "UN" ) ;
		}
	}
	public static string ProfileImage
	{
		get {
			return Data != null ? Data.profileImage : null ;
		}
		set {
			if( Data != null )	Data.profileImage = value ;
		}
	}
	public static bool IsTutorialComplete
	{
		get {
			return Data != null ? Data.isTutorialComplete : false ;
		}
		set {
			if( Data != null )	Data.isTutorialComplete = value ;
		}
	}
	public static int NickNameChanger
	{
		get {
			return Data != null ? Data.nicknameChanger : -1 ;
		}
		set {
			if( Data != null )	Data.nicknameChanger = value ;
		}
	}

	public static bool IsValid
	{
		get {
			return AuthType != AuthProviderType.Invalid ;
		}
		set {
			// Only false has an effect; assigning true leaves the saved type unchanged.
			if( ! value ) AuthType = AuthProviderType.Invalid ;
		}
	}
	public static bool IsRegular
	{
		get {
			return AuthType != AuthProviderType.Temp ;
		}
		set {
			// Assigning false saves the Temp type and true is ignored; IsNewbie returns the
			// opposite of this getter.
			if( ! value ) AuthType = AuthProviderType.Temp ;
		}
	}
	public static bool IsNewbie
	{
		get {
			return AuthType == AuthProviderType.Temp ;
		}
	}
	public static bool IsAuthSSNet
	{
		get {
			AuthProviderItem item = AuthSSNet ;
			// True only when the SSNet entry exists and its provider equals the current type's id;
			// HasAuthSSNet only checks that the entry exists.
			return item != null && ! ReferenceEquals( item , AuthInvalid ) && AuthType.id == item.provider ;
		}
	}
	public static bool HasAuthSSNet
	{
		get
		{
			return ( null != GetAuth( AuthProviderType.Get( AuthProviderType.Enum.SSNET ).id ) ) ;
		}
	}
	public static bool IsAuthFB
	{
		get {
			AuthProviderItem item = AuthFB ;
			return item != null && ! ReferenceEquals( item , AuthInvalid ) && AuthType.id == item.provider ;
		}
	}
	public static bool HasAuthFB
	{
		get
		{
			return ( null != GetAuth( AuthProviderType.Get( AuthProviderType.Enum.FACEBOOK ).id ) ) ;
		}
	}
}
