/*
 * Builds and animates a countdown display under a given parent object: a backplate, a pulse sprite
 * and centred text, all on layer 5. The owner sets displayedTime and calls Update with its frame
 * delta. When the whole-second value changes, the text is rewritten, a tick sound plays and the
 * pulse restarts. Update then grows and fades the pulse. Transparency scales all three parts, and
 * the pulse is also multiplied by its own fading alpha.
 */
using System;
using UnityEngine;

public class ResurrectionTimerGui {

	private const float PulseAnimationLength = 0.85f;

	private GameObject mRoot;
	private GameObject mBackplate;
	private GameObject mPulse;
	private TextMesh mTimeText;

	private float mTransparency = 1f;
	/// <summary>
	/// Starts at 0, so a first time that truncates to 0 changes nothing: no text, no tick.
	/// </summary>
	private int mDisplayedTime;

	private bool mAnimatePulse;
	private float mPulseAnimationTime;
	private MeshRenderer mPulseRenderer;
	private MeshRenderer mBackplateRenderer;
	private float mPulseAlpha;

	public ResurrectionTimerGui(GameObject iRoot) {
		mRoot = CreateRoot(iRoot);
					
		string backplateTexturePath = "Gui/Prorotype/Resurrection Gui/Gui TimerBackplate";
		mBackplate = ResourceUtils.AssemblePlaneGOFromTexture(backplateTexturePath, ResourceUtils.MaterialType.GuiAlpha, "Timer Backplate");
		mBackplate.transform.parent = mRoot.transform;
		mBackplate.transform.localPosition = Vector3.zero;
		mBackplate.transform.localScale *= 0.4087174f;
		mBackplate.layer = 5;
		mBackplateRenderer = mBackplate.GetComponent<MeshRenderer>();

		string pulseTexturePath = "Gui/Prorotype/Resurrection Gui/Gui TimerPulse";
		mPulse = ResourceUtils.AssemblePlaneGOFromTexture(pulseTexturePath, ResourceUtils.MaterialType.GuiAlpha, "Timer Pulse");
		mPulse.transform.parent = mRoot.transform;
		mPulse.transform.localPosition = new Vector3(-0.002f, 0f, 0.01f);
		mPulse.transform.localScale *= 0.1635652f;
		mPulse.layer = 5;
		mPulseRenderer = mPulse.GetComponent<MeshRenderer>();

		mTimeText = TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mTimeText.alignment = TextAlignment.Center;
		mTimeText.anchor = TextAnchor.MiddleCenter;
		mTimeText.transform.parent = mRoot.transform;
		mTimeText.transform.localScale *= 0.02f;
		mTimeText.transform.localPosition = new Vector3(0f, 0f, -0.1f);
		mTimeText.gameObject.layer = 5;
	}

	public Vector3 localPosition {
		get {
			return mRoot.transform.localPosition;
		}
		set {
			mRoot.transform.localPosition = value;
		}
	}

	public float displayedTime {
		set {
			// The cast truncates toward zero, so 2.9 shows "2".
			int displayedSeconds = (int)value;
			if (mDisplayedTime == displayedSeconds) {
				return;
			}
			mDisplayedTime = displayedSeconds;
			mTimeText.text = displayedSeconds.ToString();
			OnTimeChange();
		}
	}

	public float transparency {
		get {
			return mTransparency;
		}
		set {
			if (mTransparency == value) {
				return;
			}
			mTransparency = value;

			mBackplateRenderer.material.SetFloat("_Alpha", value);
			// The two alphas multiply: transparency 0.5 with pulse alpha 0.4 gives 0.2.
			mPulseRenderer.material.SetFloat("_Alpha", value * mPulseAlpha);
			mTimeText.color = new Color(mTimeText.color.r, mTimeText.color.g, mTimeText.color.b, value);
		}
	}

	private float pulseAlpha {
		set {
			// Changes under 0.03 are skipped, so the stored alpha can trail the computed one by up
			// to that amount.
			if (Math.Abs(value - mPulseAlpha) < 0.03f) {
				return;
			}
			mPulseAlpha = value;
			mPulseRenderer.material.SetFloat("_Alpha", value * mTransparency);
		}
	}

	public void Update(float iDeltaTime) {
		if (mAnimatePulse) {
			mPulseAnimationTime += iDeltaTime;
			// Scale grows by 0.15 per second from 0.1353407, reaching about 0.263 at 0.85 s.
			mPulse.transform.localScale = Vector3.one * 0.1353407f + Vector3.one * mPulseAnimationTime * 0.15f;
			// Fades linearly from 1 to 0 over the animation, for example 0.5 at 0.425 s.
			pulseAlpha = 1f - mPulseAnimationTime / PulseAnimationLength;
			if (mPulseAnimationTime >= PulseAnimationLength) {
				mAnimatePulse = false;
			}
		}
	}

	private void OnTimeChange() {
		AnimatePulse();
		SoundSystem.PlayAudioClipGroup("GUI_Resurrection_Tick", 1f);
	}

	private void AnimatePulse() {
		// Restarting from zero replays a new tick at full alpha and starting size.
		mPulseAnimationTime = 0f;
		mAnimatePulse = true;
	}

	private GameObject CreateRoot(GameObject iRoot) {
		return new GameObject("Gui Timer Root") { transform = { parent = iRoot.transform }};
	}
}
