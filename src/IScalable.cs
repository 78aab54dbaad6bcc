using UnityEngine;

/// <summary>
/// A GUI element whose local scale can be read and changed, e.g. by a tutorial animation.
/// </summary>
public interface IScalable
{
    Vector3 scale { get; set; }
}
