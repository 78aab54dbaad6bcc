/*
 * Holds the character data, model, material and override controller for one character and builds
 * avatars from them on demand. Instantiate picks the avatar class from the character's type and
 * passes all four values unchanged to that class's constructor.
 */
using UnityEngine;

public class AvatarData
{
    private readonly CharacterData mCharacterData;
    private readonly GameObject mModel;
    private readonly Material mMaterial;
    private readonly AnimatorOverrideController mOverrideController;

    public AvatarData(CharacterData iCharacterData, GameObject iModel, Material iMaterial, AnimatorOverrideController iOverrideController)
    {
        mCharacterData = iCharacterData;
        mModel = iModel;
        mMaterial = iMaterial;
        mOverrideController = iOverrideController;
    }

    /// <summary>
    /// Each call returns a new avatar with its own root object and cloned model, which that
    /// avatar's Destroy method removes.
    /// </summary>
    public CharacterAvatar Instantiate()
    {
        CharacterAvatar characterAvatar;

        // Player gets the base avatar and Catch its subclass; every other character type, including
        // any type added later, falls through to MonsterAvatar.
        if (mCharacterData.type == CharacterData.CharacterType.Player)
        {
            characterAvatar = new CharacterAvatar(mCharacterData, mModel, mMaterial, mOverrideController);
        }
        else if (mCharacterData.type == CharacterData.CharacterType.Catch)
        {
            characterAvatar = new CatchAvatar(mCharacterData, mModel, mMaterial, mOverrideController);
        }
        else
        {
            characterAvatar = new MonsterAvatar(mCharacterData, mModel, mMaterial, mOverrideController);
        }

        return characterAvatar;
    }
}
