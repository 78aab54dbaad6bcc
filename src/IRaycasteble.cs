using UnityEngine;

/// <summary>
/// A GUI element that can be hit by a ray from the GUI camera.
/// </summary>
public interface IRaycasteble
{
    bool Raycast(Ray iRay);
}
