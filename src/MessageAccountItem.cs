/*
 * Represents one message from the message box with its attachments, each of which builds its
 * reward object on first read. IsInventoryFullMessage recognizes a message by comparing its
 * subject with one fixed locale key, and MessageAccount uses that test to collect such messages
 * into their own list.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class MessageAccountItem
{
	public class Attachment
	{
	    /// <summary>
	    /// Cached by the provide getter and not refreshed when providableTypeID or
	    /// provideOptionTypes change; call UpdateProvide after changing them.
	    /// </summary>
	    private ProvideObject provide_ ;

		public long objectID { get ; set ; }
		public string uuid { get ; set ; }
		public string providableTypeID { get ; set ; }
		public string provideOptionTypes  { get ; set ; }
	    public ProvideObject provide {
	        get {
	            if( provide_ == null ){
	                UpdateProvide() ;
	            }
	            return provide_ ;
	        }
	    }
	    public void UpdateProvide()
	    {
	        provide_ = new ProvideObject( providableTypeID , provideOptionTypes ) ;
	    }
		public int quantity { get ; set ; }

		public override string ToString()
		{
			// Reading provide here builds and caches it if it was not built yet.
			return "objectID = " + objectID + ", uuid = " + uuid + ", provide = " + provide.ToString() + ", quantity = " + quantity ;
		}
	}

	public long objectID { get ; set ; }
	public string uuid { get ; set ; }
	public string subject { get ; set ; }
	public string description { get ; set ; }
	public Attachment[] attachment { get ; set ; }

	public bool IsInventoryFullMessage
	{
		get {
			return "@LocaleData:system_message_card_count_overflow_subject" == subject ;
		}
	}

	public override string ToString()
	{
		string result =
			"objectID = " + objectID +
			", uuid = " + uuid +
			", subject = " + subject +
			", description = " + description
			;

		foreach( Attachment t in attachment )
		{
			result += ", attachment = { " + t.ToString() + " }" ;
		}

		return result ;
	}
}
