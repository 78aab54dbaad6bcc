using UnityEngine;

/// <summary>
/// The asset that lists the data the game loads at start: the tile sets with their tiles, the
/// characters, and the base animations and animator controllers every character is built on.
/// Loaded once from Resources by ResourceUtils.manifest.
/// </summary>
public class ResourceManifest : ScriptableObject
{
    public SetData[] setDatas;
    public SetContainer[] setTiles;
    public CharacterData[] characterDatas;

    public AnimationClip[] baseAnimationsPlayer;
    public AnimationClip[] baseAnimationsMutant;
    public AnimationClip[] baseAnimationsCatch;

    public RuntimeAnimatorController animatorControllerPlayer;
    public RuntimeAnimatorController animatorControllerMutant;
    public RuntimeAnimatorController animatorControllerCatch;
    public RuntimeAnimatorController animatorControllerPreview;
}
