/*
 * Extension helpers for GameObject: creating or reparenting a child so it sits at the parent's
 * origin and shares its layer, destroying objects, and applying one layer to a whole hierarchy.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static GameObject CreateChild(this GameObject iRoot, string iName = null)
    {
        var child = new GameObject(iName);

        // With a null root, the child stays at the scene root and keeps its default layer.
        if (iRoot != null)
        {
            child.transform.parent = iRoot.transform;
            child.transform.localPosition = Vector3.zero;
            child.layer = iRoot.layer;
        }

        return child;
    }

    public static void SetChildOf(this GameObject iGameObject, GameObject iTarget)
    {
        iGameObject.transform.parent = iTarget.transform;
        iGameObject.transform.localPosition = Vector3.zero;
        iGameObject.layer = iTarget.layer;
    }

    public static void Destroy(this GameObject iTarget)
    {
        GameObject.Destroy(iTarget);
    }

    public static void NullCheckDestroy(this GameObject iTarget)
    {
        if(iTarget != null)
        {
            GameObject.Destroy(iTarget);
        }
    }

    public static void SetHierarchyLayer(this GameObject iTarget, int iLayer)
    {
        iTarget.layer = iLayer;

        if (iTarget.transform.childCount <= 0)
            return;

        for (int i = 0; i < iTarget.transform.childCount; i++)
        {
            var child = iTarget.transform.GetChild(i);
            // Recurses depth-first, so every descendant, not only the direct children, gets the
            // layer.
            SetHierarchyLayer(child.gameObject, iLayer);
        }
    }
}
