using UnityEngine;

/// <summary>
/// A GUI element whose world position can be read and moved, e.g. by a tutorial animation.
/// </summary>
public interface IPositionable
{
    Vector3 position { get; set; }
}
