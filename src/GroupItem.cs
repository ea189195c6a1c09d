/*
 * Models each team as a set of member slots that equipped cards fill, and derives the team's grade
 * and theme bonuses from those cards. OpenAsset builds one item per team that has artists, using
 * only definition tables. OpenAccount must follow it, after CardItem's registry exists, to place
 * equipped cards and load the saved bonus state. EquipCard and UnequipCard change a slot, update
 * the cards' equip flag and theme level, and call BonusEffectCheck, which recomputes grade and
 * theme and refreshes the bonus details.
 */
using System.Collections.Generic;
using UnityEngine;
using ECardGaradeType = CardGradeType;

public class GroupItem
{
	public CardBonusEffect BonusRaw { get; private set; }

	public TeamData Define { get; private set; }

	public FastArray<ArtistData> MemberDatas { get; private set; }

	public List<string> Summary { get; private set; }

	public FastArray<CardItem> MemberList { get; private set; }

	public string TotalGrade { get; private set; }

	public string ThemeDataID { get; private set; }

	public int ThemeLevel { get; private set; }

	public string GradeDataID { get; private set; }

	public string GroupDataID
	{
		get
		{
			return Define.id;
		}
	}

	public int Index
	{
		get
		{
			return Define.orderIndex;
		}
	}

	public int MemberCount
	{
		get
		{
			return Define.memberNumber;
		}
	}

	public string GroupNameImageUrl
	{
		get
		{
			return Define.nameImage;
		}
	}

	public string GroupNameImageFile { get; private set; }

	public string EmblemImageUrl
	{
		get
		{
			return Define.emblemImage;
		}
	}

	public string EmblemImageFile { get; private set; }

	public string GroupName { get; private set; }

	public string ThemeName { get; private set; }

	public int TotalGradeValue { get; private set; }

	public string GradeBonusType { get; private set; }

	public string GradeBonusSign { get; private set; }

	public int GradeBonusValue { get; private set; }

	public string ThemeBonusType { get; private set; }

	public string ThemeBonusSign { get; private set; }

	public int ThemeBonsuValue { get; private set; }

	public static Dictionary<string, GroupItem> Map { get; private set; }

	public static FastArray<GroupItem> OrderList { get; private set; }

	/// <summary>
	/// Collects this team's artists by scanning the whole artist map, so member order follows that
	/// map's enumeration and decides which slot each artist's card uses. Summary keeps each
	/// non-empty position once.
	/// </summary>
	public GroupItem(TeamData teamData)
	{
		Define = teamData;
		MemberDatas = new FastArray<ArtistData>(MemberCount);
		Summary = new List<string>(MemberCount);
		foreach (ArtistData value in ArtistData.Map.Values)
		{
			if (Define.id == value.team)
			{
				if (!string.IsNullOrEmpty(value.position) && !Summary.Contains(value.position))
				{
					Summary.Add(value.position);
				}
				MemberDatas.Add(value);
			}
		}
		GroupNameImageFile = SSD.MakeGroupNameImageFilePath(Define.id);
		EmblemImageFile = SSD.MakeEmblemImageFilePath(Define.id);
		GroupName = LocaleData.Get(Define.name);
	}

	/// <summary>
	/// Builds one empty slot per member and puts each equipped card whose localized group name
	/// matches this team's into its artist's slot. Any exception while placing a card is logged and
	/// that card is skipped. Saved bonus state, when present, is then copied in, with a missing
	/// theme level read as 0.
	/// </summary>
	private void Open()
	{
		BonusRaw = CardAccount.GetBonusEffect(Define.id);
		MemberList = new FastArray<CardItem>(MemberCount);
		MemberList.Fill(0, MemberCount, (int idx) => null);
		for (int i = 0; i < CardItem.OrderList.Count; i++)
		{
			CardItem cardItem = CardItem.OrderList[i];
			if (!cardItem.IsEquip || !(cardItem.GroupName == GroupName))
			{
				continue;
			}
			try
			{
				int index = FindIndex(cardItem.ItemRaw.artistDataID);
				MemberList[index] = cardItem;
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex);
			}
		}
		if (BonusRaw != null)
		{
			TotalGrade = BonusRaw.totalGrade;
			ThemeDataID = BonusRaw.cardThemeDataID;
			ThemeLevel = ((!BonusRaw.cardThemeLevel.HasValue) ? 0 : BonusRaw.cardThemeLevel.Value);
			GradeDataID = BonusRaw.cardGradeBonusDataID;
			if (!string.IsNullOrEmpty(TotalGrade))
			{
				TotalGradeValue = ECardGaradeType.Get(TotalGrade).value;
			}
			ThemeBonusSetup();
			GradeBonusSetup();
		}
	}

	/// <summary>
	/// Linear search by artist ID; returns -1 when the artist is not a member of this team.
	/// </summary>
	public int FindIndex(string id)
	{
		for (int i = 0; i < MemberDatas.Count; i++)
		{
			if (MemberDatas[i].id == id)
			{
				return i;
			}
		}
		return -1;
	}

	public CardItem GetMemberItem(string id)
	{
		int index = FindIndex(id);
		if (index != -1 && MemberList[index] != null)
		{
			return MemberList[index];
		}
		return null;
	}

	public ArtistData GetMemberData(string id)
	{
		int index = FindIndex(id);
		if (index != -1 && MemberDatas[index] != null)
		{
			return MemberDatas[index];
		}
		return null;
	}

	/// <summary>
	/// Acts on whichever card sits in the artist's slot: it resets that card's theme level and
	/// equip flag, then recomputes bonuses with the removed card's theme preferred on ties. An
	/// empty slot or an unknown artist does nothing.
	/// </summary>
	public void UnequipCard(CardItem cardItem)
	{
		int index = FindIndex(cardItem.ArtistDataID);
		if (index != -1 && MemberList[index] != null)
		{
			string themeDataID = MemberList[index].ThemeDataID;
			MemberList[index].ThemeLevel = 0;
			MemberList[index].IsEquip = false;
			MemberList[index] = null;
			BonusEffectCheck(themeDataID);
		}
	}

	/// <summary>
	/// A card already in the slot is displaced and reset first. Bonuses are then recomputed with
	/// the new card's theme preferred on ties. Unknown artists are ignored.
	/// </summary>
	public void EquipCard(CardItem cardItem)
	{
		int index = FindIndex(cardItem.ArtistDataID);
		if (index != -1)
		{
			if (MemberList[index] != null)
			{
				MemberList[index].ThemeLevel = 0;
				MemberList[index].IsEquip = false;
			}
			MemberList[index] = cardItem;
			MemberList[index].IsEquip = true;
			BonusEffectCheck(MemberList[index].ThemeDataID);
		}
	}

	/// <summary>
	/// themeDataID is the theme preferred when member counts tie.
	/// </summary>
	public void BonusEffectCheck(string themeDataID)
	{
		Dictionary<string, int> themeCounts = new Dictionary<string, int>();
		bool isFull = true;
		int sameThemeCount = 0;
		float gradeSum = 0f;
		for (int i = 0; i < MemberList.Count; i++)
		{
			if (MemberList[i] == null)
			{
				isFull = false;
				continue;
			}
			gradeSum += MemberList[i].GradeCalcValue;
			string memberThemeID = MemberList[i].ThemeDataID;
			if (themeCounts.ContainsKey(memberThemeID))
			{
				themeCounts[memberThemeID]++;
			}
			else
			{
				themeCounts.Add(memberThemeID, 1);
			}
			if (themeDataID == memberThemeID)
			{
				sameThemeCount++;
			}
		}
		// The grade is set only when every slot is filled. The average GradeCalcValue must be
		// strictly above a type's min and at most its max, where -1 means no bound. Each match
		// overwrites the last, so the last matching type wins. For example, 3, 2, 2 and 1 over
		// four slots average 2.0.
		if (isFull)
		{
			gradeSum /= (float)MemberCount;
			for (int j = 0; j < ECardGaradeType.OrderList.Count; j++)
			{
				ECardGaradeType eCardGaradeType = ECardGaradeType.OrderList[j];
				if (!eCardGaradeType.minGradeValue.HasValue || !eCardGaradeType.maxGradeValue.HasValue)
				{
					continue;
				}
				bool aboveMin = ((!(eCardGaradeType.minGradeValue.Value < gradeSum) && !(eCardGaradeType.minGradeValue.Value == -1f)) ? false : true);
				bool belowMax = ((!(gradeSum <= eCardGaradeType.maxGradeValue.Value) && !(eCardGaradeType.maxGradeValue.Value == -1f)) ? false : true);
				if (aboveMin && belowMax)
				{
					TotalGrade = eCardGaradeType.id;
					GradeDataID = TotalGrade;
					if (!string.IsNullOrEmpty(TotalGrade))
					{
						TotalGradeValue = ECardGaradeType.Get(TotalGrade).value;
					}
					GradeBonusSetup();
				}
			}
		}
		else
		{
			// Any empty slot removes the grade bonus.
			TotalGrade = null;
			GradeDataID = null;
			TotalGradeValue = -1;
			GradeBonusType = null;
			GradeBonusSign = null;
			GradeBonusValue = 0;
		}
		// Themes are ranked by member count, highest first, and List.Sort does not fix the order
		// of equal counts. The preferred theme replaces the leader whenever its count equals or
		// beats it.
		List<KeyValuePair<string, int>> themeList = new List<KeyValuePair<string, int>>(themeCounts);
		themeList.Sort((KeyValuePair<string, int> l, KeyValuePair<string, int> r) => (l.Value < r.Value) ? 1 : ((l.Value > r.Value) ? (-1) : 0));
		string bestThemeID = null;
		int bestCount = 0;
		if (0 < themeList.Count)
		{
			bestThemeID = themeList[0].Key;
			bestCount = themeList[0].Value;
			if (themeList[0].Value <= sameThemeCount)
			{
				bestThemeID = themeDataID;
				bestCount = sameThemeCount;
			}
		}
		// Scales the leading count to a 0..3 level against the slot count and rounds down. With
		// four slots, 4 cards give 3, 3 give 2 (2.25) and 1 gives 0 (0.75). With no cards the
		// theme becomes null and the level 0.
		float levelValue = (float)bestCount * (3f / (float)MemberCount);
		int level = (int)Mathf.Floor(levelValue);
		ThemeDataID = bestThemeID;
		ThemeLevel = level;
		ThemeBonusSetup();
	}

	/// <summary>
	/// Levels outside 1..3 leave the previous bonus type, sign and value in place. Members of the
	/// chosen theme take the band's theme level, the others none.
	/// </summary>
	private void ThemeBonusSetup()
	{
		if (!string.IsNullOrEmpty(ThemeDataID))
		{
			CardThemeData cardThemeData = CardThemeData.Get(ThemeDataID);
			ThemeName = LocaleData.Get(cardThemeData.name);
			Ability ability = null;
			switch (ThemeLevel)
			{
			case 1:
				ability = cardThemeData.firstEffect[0];
				break;
			case 2:
				ability = cardThemeData.secondEffect[0];
				break;
			case 3:
				ability = cardThemeData.thirdEffect[0];
				break;
			}
			if (ability != null)
			{
				ThemeBonusType = ability.abilityTypeID.ToLower();
				ThemeBonusSign = ability.sign;
				ThemeBonsuValue = ability.value;
			}
		}
		for (int i = 0; i < MemberList.Count; i++)
		{
			if (MemberList[i] != null)
			{
				MemberList[i].ThemeLevel = (MemberList[i].ThemeDataID == ThemeDataID) ? ThemeLevel : 0;
			}
		}
	}

	/// <summary>
	/// Reads only the first ability of the grade bonus data. A null or empty GradeDataID leaves the
	/// previous grade bonus values in place.
	/// </summary>
	private void GradeBonusSetup()
	{
		if (!string.IsNullOrEmpty(GradeDataID))
		{
			CardGradeBonusData cardGradeBonusData = CardGradeBonusData.Get(GradeDataID);
			Ability ability = null;
			if (!string.IsNullOrEmpty(GradeDataID))
			{
				ability = cardGradeBonusData.abilityContext[0];
				if (ability != null)
				{
					GradeBonusType = ability.abilityTypeID.ToLower();
					GradeBonusSign = ability.sign;
					GradeBonusValue = ability.value;
				}
			}
		}
	}

	/// <summary>
	/// Returns null for an unknown team ID; OpenAsset must have run first.
	/// </summary>
	public static GroupItem Get(string id)
	{
		GroupItem value;
		if (Map.TryGetValue(id, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Creates items in team table order and keeps only teams with at least one artist.
	/// </summary>
	public static void OpenAsset()
	{
		Close();
		Map = new Dictionary<string, GroupItem>(TeamData.OrderList.Count);
		OrderList = new FastArray<GroupItem>(TeamData.OrderList.Count);
		for (int i = 0; i < TeamData.OrderList.Count; i++)
		{
			GroupItem groupItem = new GroupItem(TeamData.OrderList[i]);
			if (0 < groupItem.MemberDatas.Count)
			{
				Map.Add(groupItem.Define.id, groupItem);
				OrderList.Add(groupItem);
			}
		}
	}

	/// <summary>
	/// Reads CardItem.OrderList, so CardItem.OpenAccount must run before this and OpenAsset must
	/// already have built Map.
	/// </summary>
	public static void OpenAccount()
	{
		foreach (GroupItem value in Map.Values)
		{
			value.Open();
		}
	}

	/// <summary>
	/// After this, OpenAsset must run again before Get or OpenAccount.
	/// </summary>
	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}
