/*
 * Holds the score types given to Open, looked up by id string or by integer value.
 */
using System.Collections.Generic;


public class ScoreType
{
	public string id { get; set; }
	public int value { get; set; }

	public static Dictionary<string,ScoreType> Map { get; private set; }
	public static FastArray<ScoreType> OrderList { get; private set; }


	public static ScoreType Get( string id )
	{
		ScoreType data;
		if( Map.TryGetValue( id, out data ) )
			return data;
		return null;
	}


	public static void Open( ScoreType[] type )
	{
		Close();

		Map		= new Dictionary<string,ScoreType>( type.Length );
		OrderList	= new FastArray<ScoreType>(type.Length);
		OrderList.Fill( 0, type.Length, (idx)=>{ return null; } );

		for( int n=0 ; n<type.Length ; n++ )
		{
			Map.Add( type[n].id, type[n] );
			// OrderList has type.Length slots, so each value must lie in 0..Length-1; Map.Add
			// throws on a duplicate id.
			OrderList[type[n].value] = type[n];
		}
	}

	public static void Close()
	{
		Map		= null;
		OrderList	= null;
	}
}
