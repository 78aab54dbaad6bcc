/*
 * Shows the score multiplier text next to a purchase button that raises a character's multiplier
 * level, with a "+1" badge beside the button. Update drives the display, taking the displayed
 * character's data, its progression and the global multiplier. A null progression hides the whole
 * root; otherwise the button is rebuilt only when the level or affordability has changed, and the
 * multiplier text and badge are refreshed. The button does not exist until the first rebuild, so
 * Raycast returns false before it.
 */
using UnityEngine;

namespace CharacterWindowUI
{
	public class ScoreMultiplyButton
	{
		private readonly GameObject mRoot;
		private readonly GuiScoreMultiplier mMultiplier;
		private GuiComplexButton mButton;
		private bool mDisplayedAsAvailable;
		/// <summary>
		/// -1 matches no real level, so the first Update with a progression always builds the
		/// button.
		/// </summary>
		private int mDisplayedMultiLevel = -1;
		/// <summary>
		/// -1 likewise makes the first assignment of globalMultiplier update the text.
		/// </summary>
		private int mGlobalMultiplier = -1;
		private GameObject mPlusOneIcon;
		
		private bool mPlusIconEnabled = true;
		private bool mEnabled = true;

		public ScoreMultiplyButton(GameObject iRoot)
		{
			mRoot = iRoot.CreateChild("Score Multiplier Button");

			mMultiplier = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
			mMultiplier.layer = 5;
			mMultiplier.parent = mRoot.transform;
			mMultiplier.localScale = Vector3.one * 0.014f;			
			mMultiplier.backOffset *= 0.7f;
			
			mMultiplier.color = new Color32(172, 249, 21, 255);
			mMultiplier.colorBack = new Color32(80, 153, 34, 255);

			mMultiplier.anchor = TextAnchor.MiddleCenter;
			mMultiplier.angle = 15;
			mPlusOneIcon = InitializeBestOfferObjects(mRoot);
		}

		public bool enable
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				mRoot.SetActive(value);
			}
		}

		public Vector3 localPosition
		{
			get { return mRoot.transform.localPosition; }
			set { mRoot.transform.localPosition = value; }
		}

		public int globalMultiplier
		{
			get { return mGlobalMultiplier; }
			set
			{
				if (mGlobalMultiplier == value) return;
				mGlobalMultiplier = value;

				// The new value only triggers the refresh; the text itself is built from
				// ProfileManager.scoreMultiplier, for example "x3".
				mMultiplier.text = "x" + ProfileManager.scoreMultiplier;
			}
		}

		public bool plusIconEnabled
		{
			get { return mPlusIconEnabled; }
			set
			{
				if (mPlusIconEnabled == value) return;
				mPlusIconEnabled = value;
				mPlusOneIcon.SetActive(value);
			}
		}

		public bool Raycast(Ray iRay)
		{
			if (mButton == null) return false;
			return mButton.Raycast(iRay);
		}
		
		public void Update(CharacterData iDisplayedCharacterData, ICharacterProgression iDisplayedCharacterProgression, int iGlobalMultiplier)
		{
			// Assigns enable from the null check and tests it in one step: a null progression
			// deactivates the root and stops here.
			if (!(enable = iDisplayedCharacterProgression != null)) return;

			int multiLevel = iDisplayedCharacterProgression.scoreMultiplier;
			bool canAfford = ShopManager.CheckCanUpgradeCharacter(iDisplayedCharacterData.characterName, BoostType.ScoreMultiplier, out _);
			// Level 10 counts as the maximum.
			bool isMaxLevel = 10 == multiLevel;

			// Skips rebuilding while neither the level nor affordability has changed, so the
			// button is not recreated on every call.
			if (mDisplayedMultiLevel != multiLevel || mDisplayedAsAvailable != canAfford)
			{
				RebuildButton(multiLevel, canAfford, isMaxLevel);
				mDisplayedMultiLevel = multiLevel;
				mDisplayedAsAvailable = canAfford;
			}

            globalMultiplier = iGlobalMultiplier;
            // The badge is hidden at the maximum level.
            plusIconEnabled = !isMaxLevel;
		}

		/// <summary>
		/// Destroys the previous button before building a new one. At the maximum level the button
		/// is green with the localized MAX text. Otherwise it shows the price for the current level
		/// and a potion icon, green if the upgrade is affordable and orange if not.
		/// </summary>
		private void RebuildButton(int iMultiLevel, bool iCanAfford, bool iIsMaxLevel)
		{
			mButton?.Destroy();

			int price = GameConfig.GetScoreMultiplierPrice(iMultiLevel);

			ButtonTexture buttonTexture = (iIsMaxLevel || iCanAfford) ? ButtonTexture.GreenWide : ButtonTexture.OrangeWide;
			ButtonConstructionElement[] elements = iIsMaxLevel
					? new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_MAX")){ scale = 0.014f } }
					: new ButtonConstructionElement[] { new TextElement(price.ToString()){ scale = 0.014f }, new IconElement(IconElement.IconType.Potion) };

			mButton = new GuiComplexButton(mRoot, buttonTexture, 0.14f, elements, 0.005f);

			UpdateGuiPosition();
		}		
		
		/// <summary>
		/// Runs only after mButton exists. Adding the button's half width to 0.15 puts its left
		/// side roughly 0.15 right of the root. The badge is placed in world space at a fixed
		/// offset from the button's position, so it follows each rebuilt button.
		/// </summary>
		private void UpdateGuiPosition()
		{			
			mMultiplier.localPosition = new Vector3(0.05f, 0, 0);
			mButton.localPosition = new Vector3(0.15f + mButton.bounds.extents.x, 0, 0);
			 mPlusOneIcon.transform.position = (mButton.position + new Vector3(0.17f, 0.065f, -0.05f));
		}

		/// <summary>
		/// Builds the "+1" badge: an empty child holding a backplate scaled down to 0.09 of its
		/// assembled size, with white shadowed text parented to the backplate, so the text's 0.15
		/// scale applies on top of the backplate's.
		/// </summary>
		private GameObject InitializeBestOfferObjects(GameObject iRoot)
		{
			const float backplateScale     = 0.09f;
			const float textPlusOneScale   = 0.15f;
			
			GameObject bestValueIconObj  = iRoot.CreateChild("IconPlusOne");
			GameObject backplate         = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Buttons/Button_BestOffer_Backplate", ResourceUtils.MaterialType.Gui, "BestValue Backplate");
			backplate.transform.parent   = bestValueIconObj.transform;
			backplate.gameObject.layer    = 5; // GUI
			backplate.transform.localScale *= backplateScale;			
			
			TextMeshShadow plusOneTextShadow   = new TextMeshShadow(null);
			plusOneTextShadow.layer = 5; // GUI
			plusOneTextShadow.parent = backplate.transform;
			plusOneTextShadow.localScale = Vector3.one * textPlusOneScale;
			plusOneTextShadow.alignment = TextAlignment.Center;
			plusOneTextShadow.anchor = TextAnchor.MiddleCenter;
			plusOneTextShadow.color = new Color32(255, 255, 255, 255);			
			plusOneTextShadow.text = "+1";			
			plusOneTextShadow.localPosition = new Vector3(0, 0.01f, 0);			
			
			return bestValueIconObj;
		}
	}
}
