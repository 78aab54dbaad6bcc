/*
 * Shows one boost stat of a character: an icon, a ten-pill level bar and, when progression data
 * exists, an upgrade button built from the price and the player's matching resource. Update runs
 * every frame: it reads the level, fills a ButtonParameters value and assigns it, and that setter
 * rebuilds the button only when the value differs, destroying the old one through the button
 * property. The unLocked and button properties both call UpdatePositions, which lays out icon,
 * bar, button and press glow for the locked or unlocked state. AnimateUpgrade starts a glow pulse
 * that Update advances with Time.deltaTime and hides when it ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CharacterWindowUI
{
    /// <summary>
    /// Character boost button and visuals
    /// </summary>
    public class BoostElement: IPositionable, IScalable, IRaycasteble
    {
		/// <summary>
		/// GetTypeIcon appends a per-type file name to this folder.
		/// </summary>
		private const string IconFolder = "Gui/Prorotype/CharacterWindow/Boost Icons/";
		private const float UpgradeAnimationDuration = 0.4f;
        private const int GuiLayer = 5;
        /// <summary>
        /// Shared by all elements; it rises from 0 to 1 at half time and falls back to 0, so the
        /// glow's alpha multiplier runs 1, 2, 1.
        /// </summary>
        private static readonly AnimationCurve mAnimationCurve =
            new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

        /// <summary>
        /// State of the button
        /// </summary>
        private struct ButtonParameters
        {
            /// <summary>
            /// The buttonParameters setter compares whole values through the default struct Equals,
            /// which checks each field, so a change in any field rebuilds the button.
            /// </summary>
            public int price;
            public int currentValue;
			public bool canUpgrade;
            public bool canDisplayButton;
            public bool reachedMaxLevel;

            public ButtonParameters(int iPrice, int iCurrentValue, bool iCanUpgrade, bool iCanDisplayButton, bool iReachedMaxLevel)
            {
                price = iPrice;
                currentValue = iCurrentValue;
                canUpgrade = iCanUpgrade;
                canDisplayButton = iCanDisplayButton;
                reachedMaxLevel = iReachedMaxLevel;
            }
        }

        private readonly BoostType mType;
        private readonly GameObject mRoot;
        private readonly GameObject mIcon;
        private readonly MeshRenderer mIconRenderer;
        private readonly PillBar mPillBar;
        /// <summary>
        /// Current button or null; replace it only through the button property so the previous one
        /// is destroyed and the layout refreshed.
        /// </summary>
        private GuiComplexButton mButton;
        /// <summary>
        /// Starts with every field zero or false.
        /// </summary>
        private ButtonParameters mButtonParameters;
        private GameObject mPressGlowGO;
        private MeshRenderer mPressGlowRenderer;
        private bool mUpgradeAnimation;
        private float mUpgradeAnimationTime;
        /// <summary>
        /// Starts true; the first Update without progression switches to the locked layout and a
        /// half-alpha icon.
        /// </summary>
        private bool mUnLocked = true;

        /// <summary>
        /// UpdatePositions moves mIcon and mPillBar, so both must exist before it runs; no button
        /// exists yet, so only the icon and bar are placed.
        /// </summary>
        public BoostElement(BoostType iType, GameObject iRoot, int iLayer)
        {
            mType = iType;
            mRoot = new GameObject("Boost Element");
            mRoot.transform.parent = iRoot.transform;
            mRoot.layer = iLayer;

            mIcon = CreateBoostIcon(iType, mRoot.gameObject, iLayer, out mIconRenderer);
            // Ten pills, matching the level at which Update switches to the MAX button.
            mPillBar = new PillBar(mRoot, 10, 0.275f);

            CreatePressGlow();
            UpdatePositions();
        }

        public Vector3 localPosition
        {
            get { return mRoot.transform.localPosition; }
            set { mRoot.transform.localPosition = value; }
        }

        public Vector3 position
        {
            get { return mRoot.transform.position; }
            set { mRoot.transform.position = value; }
        }

        public Vector3 scale
        {
            get { return mRoot.transform.localScale; }
            set { mRoot.transform.localScale = value; }
        }

        private GuiComplexButton button
        {
            get { return mButton; }
            set
            {
                // An equal reference returns early; otherwise the previous button is destroyed
                // before the new one is stored, so assigning null removes the button.
                if (mButton == value) return;

                if (mButton != null) mButton.Destroy();
                mButton = value;

                UpdatePositions();
            }
        }

        private ButtonParameters buttonParameters
        {
            get { return mButtonParameters; }
            set
            {
                // Example: the initial value is all zero/false and Update without progression
                // produces the same value, so nothing is built and the button stays null.
                if (mButtonParameters.Equals(value))
                    return;

                mButtonParameters = value;

                //Remove button if no need for it
                if (!value.canDisplayButton)
                {
                    button = null;
                    return;
                }

                //if maximised
                const float textScale = 0.01f;
                // A max-level button is a single wide green MAX label at 1.1 times the text scale,
                // with no price or icon.
                if (value.reachedMaxLevel)
                {
                    button = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, 0.11f,
                        new ButtonConstructionElement[]
                        {
                            new TextElement(TextManager.GetText("Button_MAX")) {scale = textScale*1.1f},
                        }, 0.003f)
                    {
                        scale = Vector3.one
                    };

                    return;
                }


                //Construct elements
                //Selecet icon from type
                IconElement.IconType iconType;
                // Chosen from this element's own type; ScoreMultiplier and ScoreBoost share one
                // icon, and any other type falls back to the magnet icon.
                switch (type)
                {
                    default:
                    case BoostType.Magnet:
                        iconType = IconElement.IconType.BoostMagnet;
                        break;
                    case BoostType.Shield:
                        iconType = IconElement.IconType.BoostShield;
                        break;
                    case BoostType.PotionEnchanter:
                        iconType = IconElement.IconType.BoostLightning;
                        break;
					case BoostType.MonsterLifetime:
				        iconType = IconElement.IconType.Eye;
                        break;
                    case BoostType.ScoreMultiplier:
                    case BoostType.ScoreBoost:
                        iconType = IconElement.IconType.BoostBoost;
                        break;
                }

                // Reads as current/price plus icon: with 120 of the resource against a price of
                // 300 it shows 120/300, with 120 in darkened, partly transparent red when
                // canUpgrade is false, because multiplying a Color scales all four channels.
                ButtonConstructionElement[] elements = new ButtonConstructionElement[]
                {
                    new TextElement(value.currentValue.ToString())
                    {
                        color = value.canUpgrade ? Color.white : Color.red * 0.6f,
                        scale = textScale
                    },
                    new TextElement("/") {scale = textScale},
                    new TextElement(value.price.ToString()) {scale = textScale},
                    new IconElement(iconType),
                };

                // Green when the upgrade check passes, red otherwise.
                ButtonTexture texture = value.canUpgrade ? ButtonTexture.Green : ButtonTexture.Red;

                button = new GuiComplexButton(mRoot, texture, 0.11f, elements, 0.005f)
                {
                    soundClipOnRaycast = "GUI_Castle_Build",
                    scale = Vector3.one
                };
            }
        }

        public BoostType type
        {
            get { return mType; }
        }

        private bool unLocked
        {
            get { return mUnLocked; }
            set
            {
                // The layout is refreshed first, then the icon alpha becomes 1 or 0.5 and the pill
                // bar takes the same state.
                if (mUnLocked == value) return;

                mUnLocked = value;
                UpdatePositions();

			    float alpha = value ? 1f : 0.5f;
			    mIconRenderer.material.SetFloat("_Alpha", alpha);

                //partial unlocking
                mPillBar.unLocked = value;
            }
        }

        /// <summary>
        /// Returns false whenever no button is shown, e.g. while progression is null.
        /// </summary>
        public bool Raycast(Ray iRay)
        {
            if (button == null) return false;

            return button.Raycast(iRay);
        }

        public void Update(CharacterData iData, ICharacterProgression iProgression)
        {
            // The level comes from progression when it is given, otherwise from the character's
            // default stats.
            int level = ExtractValue(iData, iProgression, mType);
            mPillBar.displayedValue = level;
            
            //unlocking
            ButtonParameters parameters;
			// Only canDisplayButton is set here; the other fields keep their defaults, so without
			// progression the whole value is zero and false.
			parameters = new ButtonParameters
            {
                canDisplayButton = (iProgression != null),
            };

            // The lock layout is applied before the button is rebuilt; the button setter then lays
            // everything out again with the new button.
            unLocked = (iProgression != null);

            //if display button parameters
            if (parameters.canDisplayButton)
            {
                // A level of 10 or more shows the MAX button.
                parameters.reachedMaxLevel = level >= 10;

                Resource resource;
				// With progression present, iData must be non-null because its characterName is
				// read; the price comes with the resource it is paid in, and currentValue is the
				// player's stock of that resource.
				parameters.price = ShopManager.GetCharacterUpgradePrice(iData.characterName, mType, out resource);
				parameters.currentValue = ShopManager.GetPlayerResource(resource);
                List<CastleManager.PriceConstructor> prices;
				parameters.canUpgrade = ShopManager.CheckCanUpgradeCharacter(iData.characterName, mType, out prices);
            }

            buttonParameters = parameters;

			//update some animations independently from ui
		    if (mUpgradeAnimation)
		    {
		        // Uses Time.deltaTime, so the pulse advances only while Update is called each
		        // frame; e.g. after 0.2 s the curve peaks and alpha is 1.0, and once 0.4 s is
		        // reached the glow is hidden.
		        mUpgradeAnimationTime += Time.deltaTime;

                //scale 1 to 2 by curve
                float animationPosition = mUpgradeAnimationTime / UpgradeAnimationDuration;
                float multiplier = 1f + mAnimationCurve.Evaluate(animationPosition);
		        mPressGlowRenderer.material.SetFloat("_Alpha", multiplier*0.5f);

                if (animationPosition >= 1f)
                {
                    mUpgradeAnimation = false;
                    mPressGlowGO.SetActive(false);
                }
            }
        }
		
		//Load base texture and scale it accordining to the gui
		private static GameObject CreateBoostIcon(BoostType iType, GameObject iRoot, int iLayer, out MeshRenderer outRenderer)
		{
			Texture2D texture = GetTypeIcon(iType);
            GameObject rect = ResourceUtils.AssemblePlaneGOFromTexture(
                texture, ResourceUtils.MaterialType.GuiAlpha, "Boost Icon");
            rect.layer = iLayer;
			// Scale is set before parenting, and assigning transform.parent keeps world scale, so
			// 0.16 is the icon's world size at that moment and the local scale is adjusted to
			// match.
			rect.transform.localScale = Vector3.one * 0.16f;
			rect.transform.parent = iRoot.transform;
			outRenderer = rect.GetComponent<MeshRenderer>();
			// Alpha starts at 1; the unLocked setter lowers it to 0.5 for locked characters.
			outRenderer.material.SetFloat("_Alpha", 1);

			return rect;
		}

        public void AnimateUpgrade()
        {
            mUpgradeAnimation = true;
            // Shows the glow and restarts the timer; its alpha keeps the previous value until the
            // next Update sets it.
            mPressGlowGO.SetActive(true);
            mUpgradeAnimationTime = 0f;
        }

		/// <summary>
		/// Instantiates text mesh click it's usage style
		/// </summary>
		/// <param name="iRoot">Root object (parent)</param>
		/// <param name="iLayer">Text layer</param>
		private static TextMeshShadow CreateText(GameObject iRoot, int iLayer)
		{
            return new TextMeshShadow(null)
            {
                parent = iRoot.transform,
                localScale = Vector3.one * 0.02f,
                layer = iLayer
            };
		}

		//Extract value from data and progression objects basing on the iType (BoostType)
		private static int ExtractValue(CharacterData iData, ICharacterProgression iProgression, BoostType iType)
		{
			// Progression wins over default stats whenever it is given; 0 is returned when both
			// inputs are null or the type has no case.
			int value = 0;
			if (iProgression != null)
			{
				switch (iType)
				{
					case BoostType.Magnet:
						value = iProgression.magnet;
                        break;
					case BoostType.Shield:
						value = iProgression.shield;
                        break;
					case BoostType.PotionEnchanter:
						value = iProgression.potionEnchanter;
                        break;
					case BoostType.ScoreMultiplier:
						value = iProgression.scoreMultiplier;
                        break;
					case BoostType.ScoreBoost:
						value = iProgression.scoreBoost;
						break;
					case BoostType.MonsterLifetime:
						value = iProgression.monsterLifetime;
						break;
				}
			}
			else if (iData != null)
				switch (iType)
				{
					case BoostType.Magnet:
						value = iData.defaultStats.magnet;
                        break;
					case BoostType.Shield:
						value = iData.defaultStats.shield;
                        break;
					case BoostType.PotionEnchanter:
						value = iData.defaultStats.potionEnchanter;
                        break;
					case BoostType.ScoreMultiplier:
						value = iData.defaultStats.scoreMultiplier;
                        break;
					case BoostType.ScoreBoost:
						value = iData.defaultStats.scoreBoost;
						break;
					case BoostType.MonsterLifetime:
						value = iData.defaultStats.lifeTime;
						break;
				}
			return value;
		}

        //Gets specific texture asset basing on thier purpose
		private static Texture2D GetTypeIcon(BoostType iType)
		{
			// Builds the path as folder plus file name; an unknown type returns null without
			// loading anything, and CreateBoostIcon passes that on to the plane builder.
			string file = IconFolder;
			//Select proper file
			switch (iType)
			{
				case BoostType.Magnet:
					file += "Magnet_Detail_Icon";
					break;
				case BoostType.Shield:
					file += "Shield_Detail_Icon";
					break;
				case BoostType.PotionEnchanter:
					file += "Lightning_Detail_Icon";
					break;
				case BoostType.ScoreMultiplier:
					file += "RewardIcon_Multiplier";
					break;
				case BoostType.ScoreBoost:
					file += "ScoreBoost_Detail_Icon";
					break;
				case BoostType.MonsterLifetime:
					file += "MonsterTime_Detail_Icon";
					break;
				default:
					return null;
			}

			return ResourceUtils.LoadTexture(file);
		}

        //call it to redraw / update positions of gui objects
        private void UpdatePositions()
        {
            // Unlocked example: icon at the origin, bar at (0.23, 0.02), button at (0.23, -0.10)
            // and glow at (0.23, -0.10, 0.01). Locked: the icon moves to the bar's column and the
            // bar drops to y -0.1.
            if (unLocked)
            {
                mIcon.transform.localPosition = Vector3.zero;
                mPillBar.localPosition = new Vector3(0.23f, 0.02f, 0f);
            }
            else
            {
                mIcon.transform.localPosition = new Vector3(0.23f, 0.025f, 0f);
                mPillBar.localPosition = new Vector3(0.23f, -0.1f, 0f);
            }

            // Button and glow are placed only while a button exists; the glow follows the button
            // at a z offset of 0.01.
            if (button != null)
            {
                button.localPosition = mPillBar.localPosition + new Vector3(0f, -0.12f, 0f);
                mPressGlowGO.transform.localPosition = button.localPosition + new Vector3(0f, 0f, 0.01f);
            }
        }

        private void CreatePressGlow()
        {
            // The prefab is cloned under the root, and alpha 0 keeps the clone invisible until the
            // upgrade pulse drives it.
            GameObject buttonPressGlow = Resources.Load("Gui/Prorotype/Menu Gui/ButtonGlowRays/Button Glwo Rays Wide Simple Prefab") as GameObject;
            mPressGlowGO = Object.Instantiate(buttonPressGlow);
            mPressGlowGO.layer = GuiLayer;
            mPressGlowGO.transform.parent = mRoot.transform;
            // Multiplies the clone's local scale after parenting, so the 1.5 is relative to the
            // root.
            mPressGlowGO.transform.localScale *= 1.5f;
            mPressGlowGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha", 0f);
            mPressGlowRenderer = mPressGlowGO.GetComponent<MeshRenderer>();
        }
    }
}
