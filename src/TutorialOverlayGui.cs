/*
 * Shows tutorial overlays (fading messages, animated gesture hints and a timed skip button) under
 * a root object parented to the GUI camera. Overlay requests arrive through the tutorial
 * controller's OverlayBroadcast event; those with no delay are shown at once, and the rest are
 * timestamped and queued until Update finds them due. DisplayOverlay handles the two command
 * overlays itself (clear everything, or enable the monster indicator), and passes every other
 * overlay to the OverlayObject factory. Update must be called every frame: it releases due
 * overlays, ticks each live object, and destroys any that flag themselves finished.
 */
using UnityEngine;
using System.Collections.Generic;
using System; // required for Action

public class TutorialOverlayGui
{
	/// <summary>
	/// Every overlay game object, button and text mesh created here is put on this layer.
	/// </summary>
	private const int Layer = 5;

	private readonly Camera mGuiCamera;
	private readonly Action EnableMonsterIndicator;
	/// <summary>
	/// Parent of all overlay visuals, so their local positions are relative to the GUI camera.
	/// </summary>
	private GameObject mRoot;

	/// <summary>
	/// Delayed overlays waiting for Time.time to reach mReceivedTime + triggerTimeOffset.
	/// </summary>
	private List<Overlay> mScheduledOverlays = new List<Overlay>(2);
	/// <summary>
	/// Live visual objects, ticked and polled for isReadyForDestruction by Update.
	/// </summary>
	private List<OverlayObject> mActiveOverlays = new List<OverlayObject>(2);

	public TutorialOverlayGui(Camera iGuiCamera, Action iEnableMonsterIndicator)
	{
		mGuiCamera = iGuiCamera;
		EnableMonsterIndicator = iEnableMonsterIndicator;
		// The root must exist before subscribing, because an undelayed overlay is displayed inside
		// the event handler and is parented to mRoot.
		mRoot = CreateRoot(iGuiCamera);
		CommonObjects.tutorialController.OverlayBroadcast += this.OnReceiveOverlay;
	}

	public void Update(float iDeltaTime)
	{
		// Runs before the tick loop, so an overlay released this frame gets its first Update with
		// this frame's delta.
		UpdateSchedule();
		
		// Backwards, so RemoveAt only shifts entries already visited. Destroy runs before removal
		// so the object's scene objects are released and not just dropped from the list.
		for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
		{
			OverlayObject overlay = mActiveOverlays[i];
			overlay.Update(iDeltaTime);
			if (overlay.isReadyForDestruction)
			{
				overlay.Destroy();
				mActiveOverlays.RemoveAt(i);
			}
		}
	}

	public void UpdateGuiPositions() {}

	public void Reset() {}

	public void OnInputRelease(Ray iRay)
	{
		// Each live object gets the ray. Only the skip button reacts, and a hit only flags it, so
		// it is removed on the next Update.
		for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
		{
			mActiveOverlays[i].OnInputRelease(iRay);
		}
	}

	/// <summary>
	/// Destroys the visuals of every live overlay and also drops all pending ones, so overlays
	/// queued before a cleaner never appear.
	/// </summary>
	private void CleanOverlays()
	{
		for (int i = mActiveOverlays.Count - 1; i >= 0; i--)
		{
			mActiveOverlays[i].Destroy();
			mActiveOverlays.RemoveAt(i);
		}
		mActiveOverlays.Clear();
		mScheduledOverlays.Clear();
	}

	private void UpdateSchedule()
	{
		if (mScheduledOverlays.Count == 0) return;

		// Walk backwards so RemoveAt does not shift entries that have not been checked yet. Any
		// number of due overlays can fire in one frame; a due cleaner empties the schedule, which
		// ends the walk.
		for (int i = mScheduledOverlays.Count - 1; i >= 0 && i < mScheduledOverlays.Count; i--)
		{
			Overlay overlay = mScheduledOverlays[i];
			if (overlay.mReceivedTime + overlay.triggerTimeOffset <= Time.time)
			{
				mScheduledOverlays.RemoveAt(i);
				DisplayOverlay(overlay);
			}
		}
	}

	private void OnReceiveOverlay(Overlay iOverlay)
	{
		// Offsets under 0.001 s, including zero and negative ones, count as immediate and are
		// shown inside the broadcast call, not on the next Update. For example, offset 2 received
		// at Time.time 10 is queued and released once Time.time reaches 12.
		if(iOverlay.triggerTimeOffset < 0.001f)
			DisplayOverlay(iOverlay);
		else
		{
			iOverlay.mReceivedTime = Time.time;
			mScheduledOverlays.Add(iOverlay);
		}
	}

	private void DisplayOverlay(Overlay iOverlay)
	{
		// Command overlays produce no visual object. Only the remaining types go through the
		// factory.
		if (iOverlay is OverlayCleaner)
		{
			CleanOverlays();
		}
		else if (iOverlay is OverlayForceEnableMonsterIndicator)
		{
			// The callback from the constructor is invoked directly, so it has to be non-null when
			// such an overlay fires.
			EnableMonsterIndicator();
		}
		else
		{
			OverlayObject overlayObject = OverlayObject.Create(iOverlay, mRoot, mGuiCamera);
			mActiveOverlays.Add(overlayObject);	
		}
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		// The object initializer sets the parent of the new object's own transform, placing the
		// root under the camera.
		return new GameObject("Tutorial Overlay") { transform = { parent = iGuiCamera.transform } };
	}

	// -------------------------------------------------------------------------------
	// -------------------------------------------------------------------------------
	public abstract class Overlay
	{
		/// <summary>
		/// Delay in seconds between receipt and display, measured in scaled Time.time.
		/// </summary>
		public float triggerTimeOffset { get; private set; }
		/// <summary>
		/// Only stamped for delayed overlays; it stays 0 for overlays shown immediately.
		/// </summary>
		public float mReceivedTime = 0;
		
		public Overlay(float iTimeOffset) { triggerTimeOffset = iTimeOffset; }
	}

	public class OverlayTutorialSkip : Overlay
	{
		public readonly Action OnSkipPress;
		
		/// <summary>
		/// Offset 0 means a skip request is always shown as soon as it is received.
		/// </summary>
		public OverlayTutorialSkip(Action iOnSkipPress) : base(0) { OnSkipPress = iOnSkipPress; }
	}

	public class OverlayGesture : Overlay
	{
		public enum GestureType
		{
			SwipeUp,
			SwipeDown,
			SwipeLeft,
			SwipeRight,
			DeviceShake,
			MonsterBtnTap,
			MonsterScreenTap
		}

		public readonly GestureType gestureType;
		/// <summary>
		/// Zero by default; the gesture object only replaces its 4 s lifetime when this is greater
		/// than 0.
		/// </summary>
		public readonly float durationOverride;
		
		public OverlayGesture(GestureType iGestureType, float iTimeOffset = 0) : base(iTimeOffset) { gestureType = iGestureType; }
		public OverlayGesture(GestureType iGestureType, float iTimeOffset, float iDurationOverride) : base(iTimeOffset) { gestureType = iGestureType; durationOverride = iDurationOverride; }
	}

	public class OverlayMessage : Overlay
	{
		public readonly string text;
		/// <summary>
		/// Zero by default; the message object only replaces its 4 s lifetime when this is greater
		/// than 0.
		/// </summary>
		public readonly float durationOverride;
		
		public OverlayMessage(string iText, float iTimeOffset = 0) : base(iTimeOffset) { text = iText; }
		public OverlayMessage(string iText, float iTimeOffset, float iDurationOverride) : base(iTimeOffset) { text = iText; durationOverride = iDurationOverride; }
	}

	public class OverlayCleaner : Overlay
	{
		public OverlayCleaner(float iTimeOffset = 0) : base(iTimeOffset) { }
	}
	
	public class OverlayForceEnableMonsterIndicator : Overlay
	{
		public OverlayForceEnableMonsterIndicator(float iTimeOffset = 0) : base(iTimeOffset) { }
	}

	private abstract class OverlayObject
	{
		/// <summary>
		/// Maps a visual overlay to its live object. Gestures are split further by gesture type. A
		/// type not matched here yields null.
		/// </summary>
		public static OverlayObject Create(Overlay iOverlay, GameObject iRoot, Camera iGuiCamera)
		{
			if(iOverlay is OverlayMessage)
				return new OverlayMessageObject((OverlayMessage)iOverlay, iRoot);
			if(iOverlay is OverlayGesture)
				return OverlayGestureObject.Create((OverlayGesture)iOverlay, iRoot, iGuiCamera);
			if(iOverlay is OverlayTutorialSkip)
				return new OverlayTutorialSkipObject((OverlayTutorialSkip)iOverlay, iRoot);
			
			return null;
		}

		/// <summary>
		/// Set by the subclass; the manager polls it after each Update and then calls Destroy.
		/// </summary>
		public bool isReadyForDestruction { get; protected set; }
		/// <summary>
		/// Seconds since creation for message and skip objects. Gesture objects keep their own
		/// mLifetime.
		/// </summary>
		protected float mAge = 0;

		public abstract void Update(float iDeltaTime);
		public virtual void OnInputRelease(Ray iRay) { }
		public abstract void Destroy();
	}
	
	private class OverlayTutorialSkipObject : OverlayObject
	{
		protected const float MaxLifetime = 6;
		private const float InOutAnimation = 0.3f;
		private const string ButtonTextureLocation = "Gui/Prorotype/Buttons/Button_AvatarsBuy_Inactive";
		
		private GuiComplexButton mButton;
		private TextMesh mTextMesh = null;
		private Action mOnButtonPress;

		public OverlayTutorialSkipObject(OverlayTutorialSkip iOverlay, GameObject iRoot)
		{
			mOnButtonPress = iOverlay.OnSkipPress;
			mButton = new GuiComplexButton(
					iRoot,
				ButtonTexture.GreenExtraWide,
					0.16f,
				true,
				new TextElement[] { new TextElement( TextManager.GetText("Tutorial_SkipButton") ) },
				0.012f);
			// Placed above the root's origin, in the root's local space.
			mButton.localPosition = new Vector3(0, 0.665f, 0);
		}
		
		public override void Update(float iDeltaTime)
		{
			// mAge is the seconds since creation. The button fades in over the first 0.3 s, stays
			// fully opaque, then fades out over the last 0.3 s before 6 s. For example, at mAge
			// 5.85, t is 0.5 and the transparency is 0.5.
			mAge += iDeltaTime;
			
			if (InOutAnimation > mAge)
			{
				// our in animation
				float t = mAge / InOutAnimation;
				mButton.transparency = t;
			}
			else if(MaxLifetime - InOutAnimation < mAge)
			{
				// our out animation
				float t = (mAge - (MaxLifetime-InOutAnimation)) / InOutAnimation;
				mButton.transparency = 1 - t;
			}
			else
			{
				mButton.transparency = 1;
			}
			
			// Without a press, the object is only flagged once mAge passes 12 s, twice its 6 s
			// visible lifetime. Until then it stays in the active list but ignores input.
			if (mAge > (MaxLifetime * 2))
			{
				// force to be ready for death if we were lazy at destroying the messages ourselves
				isReadyForDestruction = true;
			}
			
		}

		public override void OnInputRelease(Ray iRay)
		{
			// Only a hit while the button is shown (before it has faded out at MaxLifetime) counts.
			// A hit marks the button for removal before the callback runs. The callback may be
			// null.
			if (mAge < MaxLifetime && mButton.Raycast(iRay))
			{
				isReadyForDestruction = true;
				if (mOnButtonPress != null) { mOnButtonPress(); }
			}
		}


		public override void Destroy()
		{
			mButton.Destroy();
			UnityEngine.Object.Destroy(mTextMesh);
		}
		
		protected GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
		{
			// A missing texture is only logged. A button is still built with a null texture and
			// returned.
			Texture2D tex = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
			if (tex == null) { Debug.LogError("OverlayTutorialSkipObject: Unable to load Button texture at " + iTextureLocation); }
			
			GuiButton button = new GuiButton(iRoot)
			{
				texture = tex,
				size = iSize,
				layer = TutorialOverlayGui.Layer
			};
			// Sets the button's proportions from the loaded texture, with size as the scale.
			button.ApplyTextureProportionalSize();
			return button;
		}

		private TextMesh InitializeWarningDisplay(GameObject iRoot)
		{
			const float kWarningScaler = 0.0308846f;

			TextMesh textMesh = TextMeshCreator.Create(null);
			textMesh.gameObject.layer = Layer;
			textMesh.name = "Tutorial Button Text";
			textMesh.transform.parent = iRoot.transform;
			textMesh.anchor = TextAnchor.MiddleCenter;
			textMesh.alignment = TextAlignment.Center;
			textMesh.transform.localScale = new Vector3(kWarningScaler, kWarningScaler, kWarningScaler);
			textMesh.color = new Color32(75, 118, 8, 255);

			return textMesh;
		}
	}

	private class OverlayMessageObject : OverlayObject
	{
		private const float InOutAnimation = 0.3f;
		
		/// <summary>
		/// Default on-screen time in seconds, replaced by a positive durationOverride.
		/// </summary>
		protected float MaxLifetime = 4f;
		
		private TextMeshShadow mTextMesh;
		private float mAlpha = 0;
		
		private float alpha
		{
			set
			{
				// Changes smaller than 0.03 are not pushed to the text mesh. Because mAlpha starts
				// at 0, a first value within 0.03 of 0 is skipped, and a fade can end up to 0.03
				// short of its target.
				if(Math.Abs(value - mAlpha) < 0.03f) return;
				mAlpha = value;
				mTextMesh.alpha = value;
			}
		}

		public OverlayMessageObject(OverlayMessage iOverlayMessage, GameObject iRoot)
		{
			mTextMesh = CreateTextMesh(iRoot);
			mTextMesh.text = iOverlayMessage.text;
			if(iOverlayMessage.durationOverride > 0) MaxLifetime = iOverlayMessage.durationOverride;
		}

		public override void Update(float iDeltaTime)
		{
			mAge += iDeltaTime;
			
			// Branches are checked in order, so with a lifetime under 0.6 s the fade-in wins
			// first. For example, with a duration of 0.4 at mAge 0.35, t is (0.35 - 0.1) / 0.3 ≈
			// 0.83 and alpha drops from about 1 to 0.17.
			if (InOutAnimation > mAge)
			{
				// our in animation
				float t = mAge / InOutAnimation;
				alpha = t;
			}
			else if(MaxLifetime - InOutAnimation < mAge)
			{
				// our out animation
				float t = (mAge - (MaxLifetime-InOutAnimation)) / InOutAnimation;
				alpha = 1 - t;
			}
			else
			{
				alpha = 1;
			}
			
			// With the default 4 s, the fade-out starts at 3.7 s, alpha is 0.5 at 3.85 s, and the
			// object is flagged once mAge passes 4.
			if (mAge > MaxLifetime)
			{
				isReadyForDestruction = true;
			}
		}

		public override void Destroy()
		{
			mTextMesh.Destroy();
		}

		private TextMeshShadow CreateTextMesh(GameObject iRoot)
		{
			return new TextMeshShadow("Gui/Font/GOTHICB HiRes")
			{
				layer = Layer,
				parent = iRoot.transform,
				anchor = TextAnchor.MiddleCenter,
				alignment = TextAlignment.Center,
				localScale = new Vector3(0.01692477f, 0.01692477f, 0.01692477f),
				localPosition = new Vector3(0f, 0.2f, -0.1f)
			};
		}
	}
		

	private abstract class OverlayGestureObject : OverlayObject
	{
		/// <summary>
		/// Gestures fade in and out over 0.5 s, longer than messages.
		/// </summary>
		private const float InOutAnimation = 0.5f;
		
		protected readonly Camera mGuiCamera;
		protected readonly GameObject mGestureObject;
		protected AnimationCurve mPositionAnimationCurve = null;

		private MeshRenderer mMeshRenderer;
		protected float mLifetime = 0;
		protected float MaxLifetime = 4f;
		private float mAlpha = 0;

		private float alpha
		{
			set
			{
				// Only an exact repeat is skipped. The shader receives half the value, so a fully
				// shown gesture renders with _Alpha 0.5.
				if(value == mAlpha) return;
				mAlpha = value;
				mMeshRenderer.material.SetFloat("_Alpha", value * 0.5f);
			}
		}
		
		public abstract string meshLocation {get;}
		protected abstract void UpdateAnimation();

		public OverlayGestureObject(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay)
		{
			// mPositionAnimationCurve starts as null in every instance, so each gesture object
			// loads the curve in its own constructor.
			if (mPositionAnimationCurve == null)
			{
				mPositionAnimationCurve = CurveConfig.LoadCurveConfig("Gui/Tutorial/Animation/GesturePositionAnimation");
			}
			if(iOverlay.durationOverride > 0) MaxLifetime = iOverlay.durationOverride; 

			mGuiCamera = iGuiCamera;
			
			// meshLocation is virtual and read here, before the subclass constructor body runs, so
			// overrides must return a value that does not depend on fields set in that
			// constructor.
			mGestureObject = CreateGestureObject(iRoot, meshLocation, out mMeshRenderer);
		}
		
		/// <summary>
		/// One subclass per GestureType. The four swipes share the arrow mesh and differ only in
		/// path and rotation.
		/// </summary>
		public static OverlayGestureObject Create(OverlayGesture iOverlay, GameObject iRoot, Camera iGuiCamera)
		{
			if (iOverlay.gestureType == OverlayGesture.GestureType.SwipeUp)
				return new OverlayGestureSwipeUp(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.SwipeDown)
				return new OverlayGestureSwipeDown(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.SwipeLeft)
				return new OverlayGestureSwipeLeft(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.SwipeRight)
				return new OverlayGestureSwipeRight(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.DeviceShake)
				return new OverlayGestureDeviceShake(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.MonsterBtnTap)
				return new OverlayGestureMonsterBtnTap(iRoot, iGuiCamera, iOverlay);
			if(iOverlay.gestureType == OverlayGesture.GestureType.MonsterScreenTap)
				return new OverlayGestureMonsterScreenTap(iRoot, iGuiCamera, iOverlay);
			return null;
		}
	
		public override void Update(float iDeltaTime)
		{
			mLifetime += iDeltaTime;
			// The subclass places the object before alpha is applied, so position and fade always
			// refer to the same frame's mLifetime.
			UpdateAnimation();
			
			if (InOutAnimation > mLifetime)
			{
				// our in animation
				float t = mLifetime / InOutAnimation;
				alpha = t;
			}
			else if(MaxLifetime - InOutAnimation < mLifetime)
			{
				// our out animation
				float t = (mLifetime - (MaxLifetime-InOutAnimation)) / InOutAnimation;
				alpha = 1 - t;
			}
			else
			{
				alpha = 1;
			}
			
			if (mLifetime > MaxLifetime)
			{
				isReadyForDestruction = true;
			}
		}

		public override void Destroy()
		{
			UnityEngine.Object.Destroy(mGestureObject);
		}
		
		protected GameObject CreateGestureObject(GameObject iRoot, string iMeshLocation, out MeshRenderer outMeshRenderer)
		{
			// The loaded mesh is parented to the root at local origin with no rotation, and its
			// renderer is returned for the alpha setter.
			GameObject gestureObject = ResourceUtils.AssableGameObject(null, iMeshLocation, ResourceUtils.MaterialType.VertexColor, "Tutorial Gesture Object");
			gestureObject.transform.parent = iRoot.transform;
			gestureObject.layer = Layer;
			gestureObject.transform.localPosition = Vector3.zero;
			gestureObject.transform.localEulerAngles = Vector3.zero;

			outMeshRenderer = gestureObject.GetComponent<MeshRenderer>();
			return gestureObject;
		}
	}

	private class OverlayGestureSwipeDown : OverlayGestureObject
	{
		public OverlayGestureSwipeDown(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; }
		}

		protected override void UpdateAnimation()
		{
			// t runs from 0 at creation to 1 at MaxLifetime. A curve value of 0 puts the arrow at
			// y 0.15 and a value of 1 at y 0.05, pointing down through the 180° turn.
			float t = mLifetime/MaxLifetime;
			float yPosition = mPositionAnimationCurve.Evaluate(t);
			mGestureObject.transform.localPosition = new Vector3(0f, 0.1f + (0.05f - (0.1f * yPosition)), 0f);
			mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
		}
	}

	private class OverlayGestureSwipeUp : OverlayGestureObject
	{
		public OverlayGestureSwipeUp(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; }
		}

		protected override void UpdateAnimation()
		{
			// A curve value of 0 gives y 0.05 and a value of 1 gives y 0.15, with the arrow
			// unrotated.
			float t = mLifetime/MaxLifetime;
			float yPosition = mPositionAnimationCurve.Evaluate(t);
			mGestureObject.transform.localPosition = new Vector3(0f, 0.1f + (-0.05f + (0.1f * yPosition)), 0f);
			mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		}
	}
	
	private class OverlayGestureSwipeLeft : OverlayGestureObject
	{
		public OverlayGestureSwipeLeft(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; }
		}

		protected override void UpdateAnimation()
		{
			// A curve value of 0 gives x 0.1 and a value of 1 gives x -0.1, with the arrow turned
			// 90°.
			float t = mLifetime/MaxLifetime;
			float xPosition = mPositionAnimationCurve.Evaluate(t);
			mGestureObject.transform.localPosition = new Vector3(0.1f - (0.2f * xPosition), 0.1f, 0f);
			mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 90f);
		}
	}

	private class OverlayGestureSwipeRight : OverlayGestureObject
	{
		public OverlayGestureSwipeRight(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-arrow"; }
		}

		protected override void UpdateAnimation()
		{
			// A curve value of 0 gives x -0.1 and a value of 1 gives x 0.1, with the arrow turned
			// 270°.
			float t = mLifetime/MaxLifetime;
			float xPosition = mPositionAnimationCurve.Evaluate(t);
			mGestureObject.transform.localPosition = new Vector3(-0.1f + (0.2f * xPosition), 0.1f, 0f);
			mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, 270f);
		}
	}
	
	private class OverlayGestureDeviceShake : OverlayGestureObject
	{
		public OverlayGestureDeviceShake(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-ipad"; }
		}

		protected override void UpdateAnimation()
		{
			// The position is fixed. Rotation about z swings between -20° and +20° at 120° per
			// second, one sweep every third of a second. It is driven by real time, so time scale
			// does not affect it.
			mGestureObject.transform.localPosition = new Vector3(0f, 0.15f, 0f);
			mGestureObject.transform.localEulerAngles = new Vector3(0f, 0f, Mathf.PingPong(Time.realtimeSinceStartup * 120f, 40f) - 20f);
		}
	}

	private class OverlayGestureMonsterBtnTap : OverlayGestureObject
	{
		public OverlayGestureMonsterBtnTap(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-finger"; }
		}

		protected override void UpdateAnimation()
		{
			// Viewport point (1, 0) is the bottom-right corner of the GUI camera view. World
			// position and rotation are set directly, ignoring the root's transform.
			Vector3 offset = new Vector3(0.01f, 0.005f, -0.1f);
			Vector3 iconPosition = mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 0f, 0f));
			mGestureObject.transform.eulerAngles = new Vector3(11.11256f, 1.078772f, 204.8338f);
			mGestureObject.transform.position = iconPosition + offset;
			
			// PingPong over 0.25 s periods keeps the finger visible for 0.125 s in each period,
			// about 4 blinks per second. Deactivating only hides it, because this Update is driven
			// by the manager, not by the object.
			float ping = Mathf.PingPong(Time.unscaledTime * 8f, 1);
			bool active = ping > 0.5f;
			mGestureObject.SetActive(active);
		}
	}
	
	private class OverlayGestureMonsterScreenTap : OverlayGestureObject
	{
		public OverlayGestureMonsterScreenTap(GameObject iRoot, Camera iGuiCamera, OverlayGesture iOverlay) : base(iRoot, iGuiCamera, iOverlay) { }

		public override string meshLocation
		{
			get { return "Gui/Tutorial/Overlay Gestures/Mesh Source/tutor-finger"; }
		}

		protected override void UpdateAnimation()
		{
			Vector3 offset = new Vector3(0.01f, 0.005f, -0.1f);
			mGestureObject.transform.eulerAngles = new Vector3(11.11256f, 1.078772f, 204.8338f);
			// A fixed world position, (0.01, -0.295, -0.1) after the offset. With speed 5 the
			// period is 0.4 s, so the finger shows for 0.2 s in each period, 2.5 blinks per
			// second.
			mGestureObject.transform.position = new Vector3(0f, -0.3f, 0f) + offset;
			
			float ping = Mathf.PingPong(Time.unscaledTime * 5f, 1);
			bool active = ping > 0.5f;
			mGestureObject.SetActive(active);
		}
	}
}
