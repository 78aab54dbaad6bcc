/*
 * A component that only holds an array of meshes assigned from outside.
 */
using UnityEngine;

public class MeshHolder : MonoBehaviour {

    public Mesh[] Mesh;
}
