using UnityEngine;

/// <summary>
/// Creates GUI text meshes.
/// </summary>
public static class TextMeshCreator
{
    /// <summary>
    /// A new text mesh with its renderer; a null or empty font location uses the default GUI font.
    /// </summary>
    public static TextMesh Create(string iFontLocation = null)
    {
        return ResourceUtils.CreateTextMesh(iFontLocation);
    }
}
