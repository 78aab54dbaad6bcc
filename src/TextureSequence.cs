/*
 * Cycles a MeshRenderer's main texture through frames loaded from a Resources folder, moving on
 * one frame each time Speed seconds have passed. Nothing animates until Initialize loads the
 * frames, and loading sets the first texture through mRenderer, so Awake must run first; FireFx
 * calls Initialize from Start, which Unity runs after Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class TextureSequence : MonoBehaviour {
	public float Speed = 0.12f;
	private Texture2D[] mFrames;
	private float mTimer = 0;
	private int mIndex = 0;
	private MeshRenderer mRenderer;
	
	[System.NonSerialized]
	private bool mInitialized = false;

	private int frameIndex {
		get {
			return mIndex;
		}
		set {
			if (value == mIndex) {
				return;
			}
			mIndex = value;
			// In play mode, material gives this renderer its own copy; in edit mode the shared
			// material asset is changed directly.
			if (Application.isPlaying) {
				mRenderer.material.SetTexture("_MainTex", mFrames[value]);
			} else {
				mRenderer.sharedMaterial.SetTexture("_MainTex", mFrames[value]);
			}
		}
	}

	public void Initialize(string iSequenceFilesLocation) {
		LoadFrames(iSequenceFilesLocation);
		mInitialized = true;
	}

	private void Awake() {
		mRenderer = GetComponent<MeshRenderer>();
	}

	private void Update() {

		if (mInitialized == false || mRenderer.enabled == false) {
			return;
		}

		mTimer += Time.deltaTime;
		// The timer goes back to zero instead of subtracting Speed, so any time past Speed is
		// dropped.
		if (mTimer >= Speed) {
			mTimer = 0;
			if (frameIndex + 1 >= mFrames.Length) {
				frameIndex = 0;
			} else {
				frameIndex++;
			}
		}
	}

	private void LoadFrames(string iSequenceFilesLocation) {
		mFrames = Resources.LoadAll<Texture2D>(iSequenceFilesLocation);
		// With no frames, Random.Range(0, 0) returns 0 and no texture is set; Update then keeps
		// assigning frame 0, which the setter skips as unchanged.
		mIndex = Random.Range(0, mFrames.Length);
		if (mFrames.Length > 0) {
			int start = mIndex;
			mIndex = -1;
			frameIndex = start;
		}
	}
}
