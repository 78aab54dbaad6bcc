/*
 * Asks the player to rate the game, using a message, a row of five animated stars, a rate button
 * and a close button. ShouldSpawnRateMe returns true only when all three hold: the player has not
 * rated, has played at least 15 minutes, and at least 18 hours have passed since the stored
 * decline timestamp. Rating marks the profile as rated, saves it and opens the store link. Closing
 * stores the current UTC time as the decline timestamp and saves it. Update scales each star from
 * a loaded animation curve, with each star staggered behind the previous one.
 */
using System;
using UnityEngine;

public class RateMePopup : GuiPopup
{
	protected override string popupName
	{
		get
		{
			return "Rate Me";
		}
	}

	public static bool ShouldSpawnRateMe()
	{
		if (ProfileManager.profile.userRated || ProfileManager.profile.totalPlayTimeMinutes < DisplayRateMeAfterMinutesInGame)
		{
			return false;
		}
		// Hours since the last decline. A decline 10 hours ago gives 10, which is below 18, so the
		// method returns false.
		float totalHours = (float)(DateTimeOffset.UtcNow - ProfileManager.profile.mRateMeRequestTimestamp).TotalHours;
		if (totalHours < DisplayRateMeAfterDeclineInHours)
		{
			return false;
		}
		return true;
	}

	public RateMePopup(Camera iGuiCamera) : base(iGuiCamera)
	{
		this.mStarScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Popup Gui/RateMe Animation/RateMeAnimation_StarAnimation");
		base.CreateCloseButton();
		base.CreateBackground(null);
		this.mMessageText = base.CreateTextMesh(null);
		this.mMessageText.anchor = TextAnchor.MiddleCenter;
		this.mMessageText.transform.localScale = Vector3.one * 0.024f;
		this.mMessageText.text = TextManager.GetText("PopUp_RateMe_Text");
		this.mAcceptButton = new GuiComplexButton(this.mRoot, ButtonTexture.GreenExtraWide, new ButtonConstructionElement[]
		{
			new TextElement(TextManager.GetText("Button_Rate"))
		}, 0.012f);
		this.mStars = this.LoadRateStars("Gui/Prorotype/Popup Gui/RateMeStar");
		this.UpdateGuiPositions();
		// Update(0) applies the curve once before the first frame. Star 0 samples time 0 and the
		// other stars sample negative times.
		this.Update(0f);
	}

	/// <summary>
	/// Creates five stars. Each is scaled to StarScale, parented to the root and put on the popup
	/// layer.
	/// </summary>
	private MeshRenderer[] LoadRateStars(string iTextureLocation)
	{
		MeshRenderer[] array = new MeshRenderer[5];
		for (int i = 0; i < array.Length; i++)
		{
			GameObject gameObject = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.Gui, "RateMe Star");
			gameObject.transform.localScale = Vector3.one * StarScale;
			gameObject.transform.parent = this.mRoot.transform;
			gameObject.layer = Layer;
			array[i] = gameObject.GetComponent<MeshRenderer>();
		}
		return array;
	}

	public override void Update(float iDeltaTime)
	{
		base.Update(iDeltaTime);
		// The animation clock runs at 1.5 times real delta time.
		this.mAnimationTime += iDeltaTime * 1.5f;
		if (this.mStars != null && this.mStars.Length > 0)
		{
			for (int i = 0; i < this.mStars.Length; i++)
			{
				// Each star lags 0.2 curve-time behind the previous one. At a clock of 1.0 the
				// stars sample 1.0, 0.8, 0.6, 0.4 and 0.2.
				float time = this.mAnimationTime - i * 0.2f;
				this.mStars[i].transform.localScale = Vector3.one * StarScale * this.mStarScaleAnimation.Evaluate(time);
			}
		}
	}

	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();
		Vector3 lLowerLeft = this.mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 0f, 0f));
		Vector3 lUpperRight = this.mGuiCamera.ViewportToWorldPoint(new Vector3(1f, 1f, 0f));
		// The backplate and text width is 85% of the viewport width.
		float lWidth = Mathf.Abs(lLowerLeft.x - lUpperRight.x) * 0.85f;
		this.mMessageText.transform.position = new Vector3(0f, 0.11f, -0.55f);
		Bounds bounds = this.mMessageText.GetComponent<MeshRenderer>().bounds;
		if (Mathf.Abs(bounds.size.x) > 0f)
		{
			if (bounds.size.x > lWidth - 0.1f)
			{
				float lShrink = (lWidth - 0.1f) / bounds.size.x;
				this.mMessageText.transform.localScale *= lShrink;
			}
		}
		Bounds lTextBounds = this.mMessageText.GetComponent<MeshRenderer>().bounds;
		float lStarGap = 0.02f;
		// The row width is four gaps plus five star widths. With a star width of 0.1 this is 0.58,
		// the first center is at -0.24 and the step is 0.12.
		float lStarRowWidth = lStarGap * (this.mStars.Length - 1) + this.mStars[0].bounds.size.x * this.mStars.Length;
		float lFirstStarX = -lStarRowWidth * 0.5f + this.mStars[0].bounds.extents.x;
		float lStarStep = this.mStars[0].bounds.size.x + lStarGap;
		float lStarY = -0.1f;
		for (int i = 0; i < this.mStars.Length; i++)
		{
			this.mStars[i].transform.position = new Vector3(lFirstStarX + lStarStep * i, lStarY, -0.6f);
		}
		// The height is the post-shrink text height plus the button height plus 0.13. The message
		// and stars still use the fixed y offsets set above.
		Vector2 lBackplateSize = new Vector2(lWidth, lTextBounds.size.y + this.mAcceptButton.bounds.size.y + 0.13f);
		this.mBackplate.transform.position = lBackplateSize * 0.5f;
		this.mBackplate.transform.position += new Vector3(0f, 0f, -0.5f);
		this.mBackplateMeshFilter.mesh = GenerateBackplateMesh(lBackplateSize);
		// The rate button hangs below the backplate's bottom edge, with a further 0.01 gap.
		this.mAcceptButton.position = new Vector3(0f, -lBackplateSize.y * 0.5f - this.mAcceptButton.bounds.extents.y - 0.01f, -0.6f);
		this.mCloseButton.position = new Vector3(lBackplateSize.x * 0.5f - 0.03f, lBackplateSize.y * 0.5f - 0.03f, -0.6f);
	}

	protected override void OnInputClick(Ray iTouchRay)
	{
		if (this.mAcceptButton.Raycast(iTouchRay))
		{
			this.Disable();
			// The profile is saved as rated before the store link opens.
			ProfileManager.profile.userRated = true;
			ProfileManager.SaveActiveProfile();
			Application.OpenURL(RateMeLink);
		}
		if (this.mCloseButton.Raycast(iTouchRay))
		{
			this.Disable();
			// Storing the decline time restarts the 18-hour wait checked by ShouldSpawnRateMe.
			ProfileManager.profile.mRateMeRequestTimestamp = DateTimeOffset.UtcNow;
			ProfileManager.SaveActiveProfile();
		}
	}

	/// <summary>
	/// The stars are destroyed explicitly, and mStars is set to null so the null check in Update
	/// skips the star loop.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		foreach (MeshRenderer meshRenderer in this.mStars)
		{
			UnityEngine.Object.Destroy(meshRenderer.gameObject);
		}
		this.mStars = null;
	}

	public const string RateMeLink = "https://play.google.com/store/apps/details?id=com.examplestudio.runnergame";

	private const float DisplayRateMeAfterMinutesInGame = 15f;

	private const float DisplayRateMeAfterDeclineInHours = 18f;

	private const float StarScale = 0.13f;

	private AnimationCurve mStarScaleAnimation;

	private TextMesh mButtonText;

	private TextMesh mHeaderText;

	private TextMesh mMessageText;

	private GuiComplexButton mAcceptButton;

	private MeshRenderer[] mStars;

	private int mRating;

	private float mAnimationTime;
}
