/*
 * Builds one wide row of the character window for a single boost type: an icon, a pill bar for the
 * boost level and an optional upgrade button. They are laid out left to right and centred on a
 * root object. Update advances its glow animation by Time.deltaTime, so it is expected to run once
 * per frame with the displayed character's data and progression. Each call refreshes the bar,
 * rebuilds the button only when its parameters differ from the previous call, and runs the glow
 * that AnimateUpgrade starts. A null progression shows default stats, dims the row and removes the
 * button. Layout is redone whenever the button or lock state changes, since the total width
 * depends on which parts exist.
 */
using System.Collections.Generic;

using UnityEngine;

namespace CharacterWindowUI
{
	public class BoostElementWide : IPositionable
	{
		private const string IconFolder = "Gui/Prorotype/CharacterWindow/Boost Icons/";
		
		/// <summary>
		/// Seconds the upgrade glow takes to run.
		/// </summary>
		private const float UpgradeAnimationDuration = 0.4f;

		/// <summary>
		/// The curve rises from 0 to 1 at the halfway point and falls back to 0, so the glow is
		/// brightest mid-animation.
		/// </summary>
		private static readonly AnimationCurve mAnimationCurve = 
			new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
		
		private readonly BoostType mType;
		private readonly GameObject mRoot;
		private readonly GameObject mIcon;
		private readonly MeshRenderer mIconRenderer;
		private readonly PillBar mPillBar;

		/// <summary>
		/// Starts true, so the first Update with a null progression goes through the setter and
		/// dims the icon and bar.
		/// </summary>
		private bool mUnLocked = true;
		private GuiComplexButton mButton;
		private ButtonParameters mButtonParameters;
		
		private GameObject mPressGlowGO;
		private MeshRenderer mPressGlowRenderer;
		private float mUpgradeAnimationTime;
		private bool mUpgradeAnimation;

		public BoostElementWide(BoostType iType, GameObject iRoot, int iLayer)
		{
			mType = iType;
			
			mRoot = new GameObject("Boost Element Wide");
			mRoot.transform.parent = iRoot.transform;
			mRoot.layer = iLayer;
			
			mIcon = CreateBoostIcon(iType, mRoot.gameObject, iLayer, out mIconRenderer);

			mPillBar = new PillBar(mRoot, 15, 0.45f);
		
			// The button is still null here, so this layout places only the icon and bar and does
			// not touch mPressGlowGO, which is created on the next line.
			UpdatePositions();
			
			CreatePressGlow();
		}
		
		public Vector3 position
		{
			get 
			{
				return mRoot.transform.position; 
			}
			set
			{
				mRoot.transform.position = value;
			}
		}

		public Vector3 localPosition
		{
			get
			{
				return mRoot.transform.localPosition;
			}
			set
			{
				mRoot.transform.localPosition = value;
			}
		}

		/// <summary>
		/// Replacing the button destroys the old one first, and layout is redone because the row's
		/// width changes; assigning null just removes it.
		/// </summary>
		private GuiComplexButton button
		{
			get { return mButton;}
			set
			{
				if(mButton == value)
					return;
				
				if(mButton != null)
					mButton.Destroy();
				
				mButton = value;
				UpdatePositions();
			}
		}

		private ButtonParameters buttonParameters
		{
			get { return mButtonParameters;}
			set
			{
				// The default struct Equals compares all five fields, so calls whose parameters
				// are unchanged build no new button.
				if(mButtonParameters.Equals(value))
					return;
				
				mButtonParameters = value;
				
				if(!value.canDisplayButton)
				{
					button = null;
					return;
				}
				
				const float textScale = 0.01f;
				
				// At max level the button shows only the localized MAX label.
				if(value.reachedMaxLevel)
				{
					button = new GuiComplexButton(
						mRoot, ButtonTexture.GreenWide, 
						0.11f, 
						new ButtonConstructionElement[] { new TextElement(TextManager.GetText("Button_MAX")){ scale = 0.011f} },
						0.003f);
				}
				else
				{

					IconElement.IconType t;
					// ScoreMultiplier and ScoreBoost share one icon, and any type not listed falls
					// back to the magnet icon.
					switch (type)
					{
						case BoostType.Magnet:
							t = IconElement.IconType.BoostMagnet;
							break;
						case BoostType.Shield:
							t = IconElement.IconType.BoostShield;
							break;
						case BoostType.PotionEnchanter:
							t = IconElement.IconType.BoostLightning;
							break;
						case BoostType.MonsterLifetime:
							t = IconElement.IconType.Eye;
							break;
						case BoostType.ScoreMultiplier:
						case BoostType.ScoreBoost:
							t = IconElement.IconType.BoostBoost;
							break;
						default:
							t = IconElement.IconType.BoostMagnet;
							break;
					}

					// The label reads currentValue/price followed by the icon, e.g. 120/300. When
					// an upgrade is not possible, the 120 is tinted with Color.red * 0.6f, which
					// also scales alpha to 0.6.
					ButtonConstructionElement[] i = new ButtonConstructionElement[]
					{
						new TextElement(value.currentValue.ToString())
						        {
							        color = (value.canUpgrade ? Color.white : Color.red * 0.6f),
							        scale = textScale
						        },
				
						new TextElement("/")
						        {
							        scale = textScale
						        },

						new TextElement(value.price.ToString())
						        {
							        scale = textScale
						        },
				
						new IconElement(t)
					};
					
					
					// The button still shows when an upgrade is not possible; only its texture
					// changes to the locked one.
					ButtonTexture t2 = value.canUpgrade ? ButtonTexture.Green : ButtonTexture.GreenLocked;
					button = new GuiComplexButton(
						mRoot, t2, 
						0.11f, i,
						0.005f);
					
					button.soundClipOnRaycast = "GUI_Castle_Build";
				}
			}
		}
		
		public BoostType type
		{
			get
			{
				return mType;
			}
		}

		private bool unLocked
		{
			get
			{
				return mUnLocked;
			}
			set
			{
				// Locked rows get half alpha on the icon, and the pill bar gets the same state.
				if(mUnLocked == value)
					return;
				
				mUnLocked = value;
				UpdatePositions();

				float alpha = value ? 1f : 0.5f;
				mIconRenderer.material.SetFloat("_Alpha",alpha);
				
				mPillBar.unLocked = value;
			}
		}
		
		public void Update(CharacterData iData, ICharacterProgression iProgression)
		{
			// Pill bar
			int value = ExtractValue(iData, iProgression, mType);
			
			mPillBar.displayedValue = value;
			
			
			// Button
			ButtonParameters buttonParameters = new ButtonParameters();
			
			// A null progression means no button and the locked look; the bar then shows the
			// character's default stats.
			buttonParameters.canDisplayButton = iProgression != null;
			
			unLocked = iProgression != null;
			
			if(buttonParameters.canDisplayButton)
			{
				// A value of 10 or more counts as max: 10 shows the MAX label, 9 shows the price
				// button.
				buttonParameters.reachedMaxLevel = value >= 10;

				Resource currency;
				// The price's currency comes back as an out value, and currentValue is what the
				// player holds of that currency.
				buttonParameters.price = ShopManager.GetCharacterUpgradePrice(iData.characterName, mType, out currency);

				buttonParameters.currentValue = ShopManager.GetPlayerResource(currency);

				List<CastleManager.PriceConstructor> l;
				// The price list returned here is not used; only the yes/no answer is.
				buttonParameters.canUpgrade = ShopManager.CheckCanUpgradeCharacter(iData.characterName, mType, out l);
			}
			// Goes through the property so the button is rebuilt only when the parameters changed.
			this.buttonParameters = buttonParameters;
			
			
			// Animation
			if(mUpgradeAnimation)
			{
				// With a 0.4 s duration, after 0.2 s progress is 0.5, the curve gives 1 and alpha
				// is (1 + 1) * 0.5 = 1. At the start and end the curve gives 0, so alpha is 0.5
				// before the glow is hidden.
				mUpgradeAnimationTime += Time.deltaTime;
				
				float progress = mUpgradeAnimationTime / UpgradeAnimationDuration;
				
				const float minScale = 1f;
				float scale = minScale + mAnimationCurve.Evaluate(progress);
				
				mPressGlowRenderer.material.SetFloat("_Alpha", scale * 0.5f);
				if(progress >= 1f)
				{
					mUpgradeAnimation = false;
					mPressGlowGO.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Restarts from zero even if an animation is already running.
		/// </summary>
		public void AnimateUpgrade()
		{
			mUpgradeAnimation = true;
			mPressGlowGO.SetActive(true);
			mUpgradeAnimationTime = 0f;
		}
		
		/// <summary>
		/// The glow is created active with alpha 0, so it stays invisible until an animation runs.
		/// It uses layer 5, not the layer passed to the constructor.
		/// </summary>
		private void CreatePressGlow()
		{
			const string vfx = "Gui/Prorotype/Menu Gui/ButtonGlowRays/Button Glwo Rays Wide Simple Prefab";
			
			GameObject prefab = Resources.Load(vfx) as GameObject;
			
			mPressGlowGO = Object.Instantiate(prefab);
			
			mPressGlowGO.layer = 5;
			mPressGlowGO.transform.parent = mRoot.transform;
			mPressGlowGO.transform.localScale = mPressGlowGO.transform.localScale * 1.5f;
			mPressGlowGO.GetComponent<MeshRenderer>().material.SetFloat("_Alpha",0f);
			
			mPressGlowRenderer = mPressGlowGO.GetComponent<MeshRenderer>();
		}

		public bool Raycast(Ray iRay)
		{
			// Without a button there is nothing to hit, so the result is false.
			return (button != null) && (button.Raycast(iRay));
		}
		
		private static TextMeshShadow CreateText(GameObject iRoot, int iLayer)
		{
			TextMeshShadow text = new TextMeshShadow();
			
			text.parent = iRoot.transform;
			text.localScale = Vector3.one * 0.02f;
			text.layer = iLayer;
			
			return text;
		}
		
		/// <summary>
		/// Reads the progression's field when there is one, else the character's default stats;
		/// MonsterLifetime reads lifeTime from the defaults. A type not listed returns 0.
		/// </summary>
		private static int ExtractValue(CharacterData iData, ICharacterProgression iProgression, BoostType iType)
		{
			int value = 0;
			
			// Get the value
			if(iProgression != null)
			{
				switch(iType)
				{
					case	BoostType.Magnet:
						value = iProgression.magnet;
						break;
						
					case	BoostType.Shield:
						value = iProgression.shield;
						break;
						
					case	BoostType.PotionEnchanter:
						value = iProgression.potionEnchanter;
						break;
						
					case	BoostType.ScoreMultiplier:
						value = iProgression.scoreMultiplier;
						break;
						
					case	BoostType.ScoreBoost:
						value = iProgression.scoreBoost;
						break;
						
					case BoostType.MonsterLifetime:
						value = iProgression.monsterLifetime;
						break;
				}
			}
			else
			{
				switch(iType)
				{
					case	BoostType.Magnet:
						value = iData.defaultStats.magnet;
						break;
						
					case	BoostType.Shield:
						value = iData.defaultStats.shield;
						break;
						
					case	BoostType.PotionEnchanter:
						value = iData.defaultStats.potionEnchanter;
						break;
					
					case	BoostType.ScoreMultiplier:
						value = iData.defaultStats.scoreMultiplier;
						break;
						
					case	BoostType.ScoreBoost:
						value = iData.defaultStats.scoreBoost;
						break;
					
					case BoostType.MonsterLifetime:
						value = iData.defaultStats.lifeTime;
						break;
				}
			}
			
			return value;
		}
		
		private static GameObject CreateBoostIcon(BoostType iType, GameObject iRoot, int iLayer, out MeshRenderer outRenderer)
		{
			Texture2D texture = GetTypeIcon(iType);
			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture(texture, ResourceUtils.MaterialType.GuiAlpha, "Boost Icon");
			
			
			go.layer = iLayer;
			go.transform.localScale = Vector3.one * 0.16f;
			go.transform.parent = iRoot.transform;
			
			outRenderer = go.GetComponent<MeshRenderer>();
			outRenderer.material.SetFloat("_Alpha", 1);
			
			return go;
		}
		
		/// <summary>
		/// A type not listed returns null before any load.
		/// </summary>
		private static Texture2D GetTypeIcon(BoostType iType)
		{
			string path = IconFolder;
			
			switch(iType)
			{
				case BoostType.Magnet:
					path += "Magnet_Detail_Icon";
					break;
				case BoostType.Shield:
					path += "Shield_Detail_Icon";
					break;
				case BoostType.PotionEnchanter:
					path += "Lightning_Detail_Icon";
					break;
				case BoostType.ScoreMultiplier:
					path += "RewardIcon_Multiplier";
					break;
				case BoostType.ScoreBoost:
					path += "ScoreBoost_Detail_Icon";
					break;
				case BoostType.MonsterLifetime:
					path += "MonsterTime_Detail_Icon";
					break;
				default:
					return null;
			}
			
			return ResourceUtils.LoadTexture(path);
		}

		/// <summary>
		/// Total width is icon + bar + button + two 0.03 gaps, or icon + bar + one gap. Each part
		/// is then placed by walking right from -total/2 by half-widths. Example with no button,
		/// icon width 0.16 and bar width 0.5: total is 0.69, so the icon sits at -0.345 + 0.08 =
		/// -0.265 and the bar at -0.265 + 0.08 + 0.03 + 0.25 = 0.095, which puts the bar's right
		/// edge at 0.345.
		/// </summary>
		private void UpdatePositions()
		{
			Bounds iconBounds = mIcon.GetComponent<MeshRenderer>().bounds;
			Bounds pillBounds = mPillBar.bounds;

			float totalWidth;
			if(button != null)
			{
				totalWidth = iconBounds.size.x + pillBounds.size.x + button.bounds.size.x + 0.06f;//0.06f - padding
			}
			else
			{
				totalWidth = iconBounds.size.x + pillBounds.size.x + 0.03f; //0.03f - padding
			}
			
			float xShift = -totalWidth * 0.5f;
			
			// Icon
			xShift += iconBounds.extents.x;
			mIcon.transform.localPosition = new Vector3(xShift,0f,0f);
			
			// Pill
			xShift += iconBounds.extents.x + 0.03f + pillBounds.extents.x; //0.03f - padding
			mPillBar.localPosition = new Vector3(xShift,0f,0f);
			
			// Button
			if(button != null)
			{
				xShift += pillBounds.extents.x + 0.03f + button.bounds.extents.x; //0.03f - padding
				button.localPosition = new Vector3(xShift, 0f, 0f);
				
				// The glow follows the button, set 0.01 further along z.
				mPressGlowGO.transform.localPosition = button.localPosition + new Vector3(0f,0f,0.01f);
			}
		}
		
		/// <summary>
		/// Compared as a whole from one call to the next, so any changed field triggers a new
		/// button.
		/// </summary>
		private struct ButtonParameters
		{
			public int price;
			public int currentValue;
			
			public bool canUpgrade; // false if character won't have enough currency or has not reached level yet
			public bool canDisplayButton; // false if character is not unlock
			public bool reachedMaxLevel;

			public ButtonParameters(int iPrice, int iCurrentValue, bool iCanUpgrade, 
				bool iCanDisplayButton, bool iReachedMaxLevel)
			{
				price = iPrice;
				currentValue = iCurrentValue;
				canUpgrade = iCanUpgrade;
				canDisplayButton = iCanDisplayButton;
				reachedMaxLevel = iReachedMaxLevel;
			}
		}
	}
}
