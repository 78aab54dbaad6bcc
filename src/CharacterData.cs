/*
 * Holds one character's editable settings as a Unity asset: type, pricing, shop and display
 * sizing, sounds, preloaded objects, effect offsets and base stats. Text keys are built from
 * characterName, and resource paths are built from the type folder plus the name.
 */
using UnityEngine;

public class CharacterData : ScriptableObject
{
	public enum CharacterType
	{
		Player = 0,
		Mutant = 1,
		Catch = 2,
		Unrecognized = 3
	}

	public enum CharacterPriceType
	{
		Free = 0,
		Coins = 1,
		Gems = 2,
		InApp = 3,
		EventUnlock = 4,
		Brains = 5,
		TypeCount = 6
	}

	public enum ShopSize
	{
		Auto = 0,
		Override = 1,
		TypeCount = 2
	}

	public enum BeltSize
	{
		Small = 0,
		Large = 1,
		TypeCount = 2
	}

	public enum SoundGroup
	{
		Man = 0,
		ManHeavy = 1,
		Woman = 2,
		TypeCount = 3
	}

	public enum DisplayInShop
	{
		Always = 0,
		WithAssociatedEvent = 1,
		TypeCount = 2
	}

	public string characterName;

	public CharacterType type;

	public CharacterPriceType priceType;

	public int coinPrice;

	public int brainsPrice;

	public int gemPrice;

	public string inAppIosKey;

	public string inAppAndroidName;

	public string castleUpgradeName;

	public float shopSizeOverride = 1f;

	public int shopOrderPriority = 99;

	public ShopSize shopSizeMode;

	public float menuScale = 1f;

	public float runScale = 1f;

	public Vector3 menuPositionAdjustment = default(Vector3);

	public BeltSize beltSize;

	public SoundGroup soundGroup;

	public DisplayInShop displayInShop;

	public Object[] preloadedResources;

	[SerializeField]
	public FxSetup fxSetup = new FxSetup();

	[SerializeField]
	public DefaultStats mDefaultStats;

	private string mCharacterLocation;

	/// <summary>
	/// Creates an empty DefaultStats on first read when the serialized one is missing, so callers
	/// get a non-null object.
	/// </summary>
	public DefaultStats defaultStats
	{
		get
		{
			if (mDefaultStats == null)
			{
				mDefaultStats = new DefaultStats();
			}
			return mDefaultStats;
		}
	}

	public string shopName
	{
		get
		{
			return TextManager.GetText(characterName + "_ShopName");
		}
	}

	public string shopDescription
	{
		get
		{
			return TextManager.GetText(characterName + "_ShopDescription");
		}
	}

	/// <summary>
	/// Built once and cached; a Mutant named X gives "Characters/Mutant/X". Later changes to type
	/// or name don't change the cached path.
	/// </summary>
	public string characterLocation
	{
		get
		{
			if (string.IsNullOrEmpty(mCharacterLocation))
			{
				mCharacterLocation = string.Concat("Characters/", typeFolder, "/", characterName);
			}
			return mCharacterLocation;
		}
	}

	public string sourceLocation
	{
		get
		{
			return characterLocation + "/Character Source";
		}
	}

	/// <summary>
	/// Throws for Unrecognized, so characterLocation needs a Player, Mutant or Catch type.
	/// </summary>
	private string typeFolder
	{
		get
		{
			switch (type)
			{
			case CharacterType.Player:
				return "Player";
			case CharacterType.Mutant:
				return "Mutant";
			case CharacterType.Catch:
				return "Catch";
			default:
				throw new System.ArgumentOutOfRangeException();
			}
		}
	}

	/// <summary>
	/// Only the Coins, Gems and Brains price types name a resource; Free, InApp, EventUnlock and
	/// TypeCount throw.
	/// </summary>
	public int GetPrice(out Resource outResource)
	{
		switch (priceType)
		{
		case CharacterPriceType.Coins:
			outResource = Resource.Coins;
			return coinPrice;
		case CharacterPriceType.Gems:
			outResource = Resource.Gems;
			return gemPrice;
		case CharacterPriceType.Brains:
			outResource = Resource.Brain;
			return brainsPrice;
		default:
			throw new System.ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Exact, case-sensitive match; any other name, such as "player", gives Unrecognized.
	/// </summary>
	public static CharacterType GetCharacterTypeFromName(string iName)
	{
		if (iName.Equals("Player"))
		{
			return CharacterType.Player;
		}
		if (iName.Equals("Mutant"))
		{
			return CharacterType.Mutant;
		}
		if (iName.Equals("Catch"))
		{
			return CharacterType.Catch;
		}
		return CharacterType.Unrecognized;
	}
}
