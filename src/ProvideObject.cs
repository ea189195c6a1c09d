/*
 * Resolves a providable type id and a '|'-separated string of option ids into objects, keeping the
 * option list, the OR of their family bits and, for each family, one chosen option's enum value.
 * The constructor only calls Update, so both fill the same state.
 */
using System.Collections.Generic;


public class ProvideObject
{
	public ProvideObject( string providableTypeID, string provideOptionTypes )
	{
		Update( providableTypeID, provideOptionTypes );
	}

	public void Update( string providableTypeID, string provideOptionTypes )
	{
		type = ProvidableType.Get( providableTypeID );
		// Ids missing from ProvideOptionType.Map are dropped, so the list can be shorter than the
		// string's parts, or empty; that map must be opened first.
		optionList = ProvideOptionType.ToArray( provideOptionTypes );

		familyFlags = ProvideOptionType.ToFamilyFlags( optionList );

		// Find takes the first option in list order whose family matches, or NONE when no option
		// of that family is present.
		optionCommon     = ProvideOptionType.Find( optionList, ProvideOptionType.FAMILY_COMMON );
		optionCardGotcha = ProvideOptionType.Find( optionList, ProvideOptionType.FAMILY_CARD_GRADE_GOTCHA );
		optionCardTarget = ProvideOptionType.Find( optionList, ProvideOptionType.FAMILY_CARD_TARGET_TEAM );
	}

	public override string ToString()
	{
		return "type:" + type.id + ", options:[" + ProvideOptionType.ToString( optionList ) + "]";
	}


	public ProvidableType		type		{ get; private set; }
	public List<ProvideOptionType>	optionList	{ get; private set; }

	public uint			familyFlags	{ get; private set; }

	public ProvideOptionType.Enum optionCommon	{ get; private set; }
	public ProvideOptionType.Enum optionCardGotcha	{ get; private set; }
	public ProvideOptionType.Enum optionCardTarget { get; private set; }
}
