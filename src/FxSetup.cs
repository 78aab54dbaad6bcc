/*
 * Serializable effect placement values that CharacterData keeps for each character.
 */
using System;
using UnityEngine;

[Serializable]
public class FxSetup
{
	public float positionOffset = 1f;

	public Vector3 shieldRotationModifier = default(Vector3);
}
