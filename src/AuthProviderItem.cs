/// <summary>
/// Holds one sign-in provider entry made of a provider id, a user id and an email, plus a subtype
/// that adds a password. Both take their values through their constructors or through the property
/// setters. ToString joins the fields with commas, and the subtype appends the password last.
/// </summary>
public class AuthProviderItem
{
	public AuthProviderItem( string provider , string userID , string email )
	{
		this.provider = provider ;
		this.userID = userID ;
		this.email = email ;
	}
	public AuthProviderItem()
	{
	}
	public string provider { get ; set ; }
	public string userID { get ; set ; }
	public string email { get ; set ; }

	public override string ToString()
	{
		return provider + ", " + userID + ", " + email ;
	}
}
public class AuthProviderItemForCreate : AuthProviderItem
{
	public string password { get ; set ; }

	public AuthProviderItemForCreate( string provider , string userID , string email , string password ) : base( provider , userID , email )
	{
		this.password = password ;
	}
	public AuthProviderItemForCreate()
	{
	}

	public override string ToString()
	{
		return provider + ", " + userID + ", " + email + ", " + password ;
	}
}
