/*
 * Stores an animation curve on a prefab component. The static loader loads that prefab from
 * Resources by path and returns its curve, logging an error and returning null when either the
 * prefab or the component is missing.
 */
using UnityEngine;

public class CurveConfig : MonoBehaviour
{
    public AnimationCurve curve;

    public static AnimationCurve LoadCurveConfig(string iLocation)
    {
        GameObject resource = Resources.Load(iLocation) as GameObject;

        if (resource == null)
        {
            Debug.LogError("CoinSpawnerController: Unable to laod SideStepMovement config at " + iLocation);
            return null;
        }

        CurveConfig _config = resource.GetComponent<CurveConfig>();

        if (_config == null)
        {
            Debug.LogError("CoinSpawnerController: Unable to get config component for SideStepMovement config at " + iLocation);
            return null;
        }

        return _config.curve;
    }
}
