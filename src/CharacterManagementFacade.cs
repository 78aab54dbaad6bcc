/*
 * Builds the menu's lists of selectable player characters and mutants, and answers selection,
 * status, avatar and progression questions about them. The two lists are filtered and sorted once
 * in the constructor, so purchases or event changes made later are not reflected until a new
 * instance is made. Selecting goes through CanSelectCharacter (name, database entry, purchase)
 * before the runner controller's avatar is set and the profile is saved. Status is worked out
 * against the active avatars, which are read from the profile on every access.
 */
using System.Linq;
using UnityEngine;

public class CharacterManagementFacade
{
	/// <summary>
	/// Fallback icon that GetCharacterAvatar loads when the database returns no icon for a name.
	/// </summary>
	private const string DefaultAvatarTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_DefaultAvatarIcon";

	private readonly CharacterData[] mCharactersData;
	private readonly CharacterData[] mMonstersData;

	public CharacterManagementFacade()
	{
		// Both arrays are snapshots, since CanDisplayAvatarInMenu reads purchase and event state
		// only here. The descending sort puts the highest shopOrderPriority first: priorities 5,
		// 1, 3 come out as 5, 3, 1. Types other than Player and Mutant land in neither array.
		mCharactersData = Database.Characters.mCharacterDatas.Values
			.Where(_data => _data.type == CharacterData.CharacterType.Player && CanDisplayAvatarInMenu(_data))
			.OrderByDescending(_character => _character.shopOrderPriority)
			.ToArray();
		
		mMonstersData = Database.Characters.mCharacterDatas.Values
			.Where(_data => _data.type == CharacterData.CharacterType.Mutant && CanDisplayAvatarInMenu(_data))
			.OrderByDescending(_character => _character.shopOrderPriority)
			.ToArray();
	}

	public CharacterData activeMonster
	{
		get
		{
			// Nothing is cached: each read looks the profile's name up again, so the result
			// follows the profile as soon as it changes.
			string name = ProfileManager.profile.activeMonsterAvatar;
			CharacterData character = Database.Characters.GetCharacterData(name);
			
			return character;
		}
	}

	public CharacterData activeCharacter
	{
		get
		{
			string name = ProfileManager.profile.activeCharacterAvatar;
			CharacterData character = Database.Characters.GetCharacterData(name);
			
			return character;
		}
	}

	public CharacterData[] charactersData
	{
		get
		{
			// Returns the stored array itself, so changes a caller makes to its elements change
			// the facade's list.
			return mCharactersData;
		}
	}

	public CharacterData[] monstersData
	{
		get
		{
			return mMonstersData;
		}
	}

	public void SelectActiveCharacter(CharacterData iCharacterData)
	{
		string error;
		// A failed check is logged and the method returns before anything is changed or saved.
		if (!CanSelectCharacter(iCharacterData.characterName,out error))
		{
			Debug.LogError(error);
			return;
		}

		if (iCharacterData.type == CharacterData.CharacterType.Player)
		{
			// The avatar is written only when it differs, so the setter runs only on a real
			// change; the profile is saved either way.
			if (CommonObjects.runnerController.characterAvatar != iCharacterData.characterName)
			{
				CommonObjects.runnerController.characterAvatar = iCharacterData.characterName;
			}
		}
		else  if(iCharacterData.type == CharacterData.CharacterType.Mutant)
		{
			if (CommonObjects.runnerController.monsterAvatar != iCharacterData.characterName)
			{
				CommonObjects.runnerController.monsterAvatar = iCharacterData.characterName;
			}
		}

		ProfileManager.SaveActiveProfile();
	}
	
	public bool CanSelectCharacter(string iName)
	{
		string error;
		return CanSelectCharacter(iName, out error);
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure decides the message: empty name, then no
	/// database entry, then not purchased. ourError stays null only when the result is true.
	/// </summary>
	public bool CanSelectCharacter(string iName, out string ourError)
	{
		ourError = null;

		if(string.IsNullOrEmpty(iName))
		{
			ourError = "CharacterStateProvider: Can't select character. Name parameter is null.";
			return false;
		}
		
		if(!Database.Characters.GetCharacterExist(iName))
		{
			ourError = "CharacterStateProvider: Can't select character. Character " + iName + " does not exist in database.";
			return false;
		}
		
		if(!ProfileManager.GetCharacterPurchased(iName))
		{
			ourError = "CharacterStateProvider: Can't select character. Character " + iName + " is not purchased.";
			return false;
		}
		
		return true;
	}

	public Texture2D GetCharacterAvatar(string iName)
	{
		// A missing icon falls back to the default texture.
		Texture2D avatar = Database.Characters.GetAvatarIcon(iName);
		
		if(avatar == null)
			avatar = ResourceUtils.LoadTexture(DefaultAvatarTextureLocation);
		
		return avatar;
	}

	/// <summary>
	/// The checks have a fixed priority. Active beats Purchased, and Purchased beats the price
	/// types, so an owned InApp character reports Purchased, not RequireInAppPurchase.
	/// </summary>
	public CharacterStatus GetCharacterStatus(CharacterData iCharacterData)
	{
		if(iCharacterData.type == CharacterData.CharacterType.Player)
		{
			// Any type other than Player is compared with the active monster.
			if(iCharacterData == activeCharacter)
				return CharacterStatus.Active;
		}
		else
		{
			if(iCharacterData == activeMonster)
				return CharacterStatus.Active;
		}
			
		// For a character that is not active: purchased gives Purchased; unpurchased EventUnlock
		// gives RequireEventUnlock; unpurchased with any price type other than InApp or
		// EventUnlock gives AvailableForPurchase.
		if(ShopManager.GetCharacterPurchased(iCharacterData.characterName))
			return CharacterStatus.Purchased;

		if(iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
			return CharacterStatus.RequireInAppPurchase;
		
		if(iCharacterData.priceType == CharacterData.CharacterPriceType.EventUnlock)
			return CharacterStatus.RequireEventUnlock;

		return CharacterStatus.AvailableForPurchase;
	}

	public ICharacterProgression GetCharacterProgression(CharacterData iDisplayedCharacterData)
	{
		return ProfileManager.GetCharacterProgression(iDisplayedCharacterData.characterName);
	}

	/// <summary>
	/// Always shows. WithAssociatedEvent shows if purchased, otherwise only when the event window
	/// is available and rewards this character. Any other setting also shows.
	/// </summary>
	private bool CanDisplayAvatarInMenu(CharacterData iCharacterData)
	{
		if (iCharacterData.displayInShop == CharacterData.DisplayInShop.Always)
		{
			return true;
		}
		else if (iCharacterData.displayInShop == CharacterData.DisplayInShop.WithAssociatedEvent)
		{
			// We always display event character even if event is not displaying the character
			bool hasCharacter = ShopManager.GetCharacterPurchased(iCharacterData.characterName);
			if (hasCharacter)
			{
				return true;
			}

			bool availble = EventWindow.availble;
			if (!availble)
			{
				return false;
			}

			bool isRewarded = EventWindow.GetCharacterIsRewarded(iCharacterData.characterName);

			return isRewarded;
		}
		else
		{
			return true;
		}
	}

	/// <summary>
	/// GetCharacterStatus returns every value except None.
	/// </summary>
	public enum CharacterStatus
	{
		None,
		AvailableForPurchase,
		Purchased,
		Active,
		RequireInAppPurchase,
		RequireEventUnlock
	}
}
