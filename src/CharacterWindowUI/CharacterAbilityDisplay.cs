/*
 * Shows a character's ability as a strip made of an icon, an upper and a lower border line, and
 * the ability's localized name in upper case, all under one root. The root starts hidden and is
 * shown only while displayedAbility is not None; setting the ability also sets the text, which
 * redoes the layout. mode swaps the border texture between three preloaded textures, and
 * lockedState dims every part to half alpha. GetModeColor gives callers a tint for each mode.
 */
using System;
using UnityEngine;

namespace CharacterWindowUI
{
	public class CharacterAbilityDisplay
	{
		public enum Mode
		{
			None,
			Blue,
			Purple,
			Gold
		}

		public enum LockedState
		{
			None,
			Locked,
			UnLocked
		}

		private const string IconTextureLocation = "Gui/Prorotype/CharacterWindow/Ability Display/AbilityIcon";
		
		private const string BoarderTextureLocation_Blue = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Blue";
		private const string BoarderTextureLocation_Pink = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Pink";
		private const string BoarderTextureLocation_Gold = "Gui/Prorotype/CharacterWindow/Ability Display/BoarderLine_Gold";
		
		/// <summary>
		/// Tints per mode, handed out by GetModeColor.
		/// </summary>
		private static readonly Color32 ColorBlue = new Color32(67, 203, 252, 110);
		private static readonly Color32 ColorPurple = new Color32(224, 6, 242, 110);
		private static readonly Color32 ColorGold = new Color32(252, 221, 87, 150);
		
		private readonly GameObject mRoot;

		private readonly GameObject mIcon;
		private readonly MeshRenderer mIconRenderer;

		private readonly GameObject mBoarderUpperGO;
		private readonly GameObject mBoarderLowerGO;
		private readonly MeshRenderer mBoarderUpperRenderer;
		private readonly MeshRenderer mBoarderLowerRenderer;

		private readonly TextMeshShadow mText;

		private readonly Texture2D mBorderTextureBlue;
		private readonly Texture2D mBorderTexturePink;
		private readonly Texture2D mBorderTextureGold;

		private string mDisplayedText;
		/// <summary>
		/// Starts true so that the constructor's enabled = false passes the setter's equality check
		/// and really deactivates the root.
		/// </summary>
		private bool mEnabled = true;
		/// <summary>
		/// Defaults to None, so the constructor's switch to UnLocked runs the setter and applies
		/// full alpha.
		/// </summary>
		private LockedState mLockedState;
		private DefaultStats.Ability mDisplayedCharacterAbility;
		/// <summary>
		/// Defaults to None. The setter returns early when the value is unchanged, so None is
		/// accepted only while already current; switching to None from another mode throws.
		/// </summary>
		private Mode mMode;
		
		public CharacterAbilityDisplay(GameObject iRoot, int iLayer)
		{
			mRoot = iRoot.CreateChild("Character Ability Display");
			mRoot.layer = iLayer;
			
			// Load
			mIcon = CreateIcon(mRoot, out mIconRenderer);
			
			mBoarderUpperGO = CreateBoarders(mRoot, out mBoarderUpperRenderer);
			mBoarderLowerGO = CreateBoarders(mRoot, out mBoarderLowerRenderer);
			
			mText = new TextMeshShadow();
			mText.layer = iLayer;
			mText.parent = mRoot.transform;
			mText.localScale = mText.localScale * 0.0178f;
			mText.anchor = TextAnchor.MiddleCenter;
			mText.color = new Color32(163, 255, 69, 255);
			
			UpdateGuiPosition();
			
			lockedState = LockedState.UnLocked;

			// Loaded after the borders are built; until mode is first set, the borders show the
			// blue texture from CreateBoarders.
			mBorderTextureBlue = ResourceUtils.LoadTexture(BoarderTextureLocation_Blue);
			mBorderTexturePink = ResourceUtils.LoadTexture(BoarderTextureLocation_Pink);
			mBorderTextureGold = ResourceUtils.LoadTexture(BoarderTextureLocation_Gold);

			// Hidden until an ability other than None is assigned.
			enabled = false;
		}
		
		public Mode mode
		{
			get { return mMode; }
			set
			{
				if (mMode == value) return;

				mMode = value;

				Texture2D t;
				switch (value)
				{
					case Mode.Blue:
						t = mBorderTextureBlue;
						break;
					case Mode.Purple:
						t = mBorderTexturePink;
						break;
					case Mode.Gold:
						t = mBorderTextureGold;
						break;
					default:
						// None has no border texture, so it throws here.
						throw new ArgumentOutOfRangeException("value", value, null);
				}
				
				mBoarderUpperRenderer.material.SetTexture("_MainTex", t);
				mBoarderLowerRenderer.material.SetTexture("_MainTex", t);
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

		public LockedState lockedState
		{
			get
			{
				return mLockedState;
			}
			set
			{
				if(mLockedState == value) return;
				
				mLockedState = value;

				// Locked and None both dim to 0.5; only UnLocked gives full alpha.
				float alpha = value == LockedState.UnLocked ? 1f : 0.5f;
				
				mBoarderUpperRenderer.material.SetFloat("_Alpha",alpha);
				mBoarderLowerRenderer.material.SetFloat("_Alpha",alpha);
				mIconRenderer.material.SetFloat("_Alpha",alpha);
				mText.alpha = alpha;
			}
		}
		
		public static Color32 GetModeColor(Mode iMode)
		{
			switch(iMode)
			{
				case Mode.Blue:
					return ColorBlue;
				case Mode.Purple:
					return ColorPurple;
				case Mode.Gold:
					return ColorGold;
				// None and any unknown value fall back to blue.
				case Mode.None:
					return ColorBlue;
				default:
					return ColorBlue;
			}
		}

		public DefaultStats.Ability displayedAbility
		{
			get
			{
				return mDisplayedCharacterAbility;
			}
			set
			{
				if(mDisplayedCharacterAbility == value)
					return;
				
				mDisplayedCharacterAbility = value;
				
				// Shown before the text is laid out, since an inactive renderer has empty bounds.
				enabled = (value != DefaultStats.Ability.None);

				if(value != DefaultStats.Ability.None)
					text = TextManager.GetText("Ability_" + mDisplayedCharacterAbility);
				else
					text = string.Empty;
			}
		}

		private bool enabled
		{
			get
			{
				return mEnabled;
			}
			set
			{
				if(mEnabled == value)
					return;
				
				mEnabled = value;
				// Deactivating the root hides every child part together.
				mRoot.SetActive(value);
			}
		}
		
		private string text
		{
			get
			{
				return mDisplayedText;
			}
			set
			{
				if(mDisplayedText == value)
					return;
				
				mDisplayedText = value;
				
				// The text is upper-cased before display, and layout is redone because the text
				// width changes.
				mText.text = value.ToUpperInvariant();
				UpdateGuiPosition();
			}
		}
	
		/// <summary>
		/// A name wider than 0.42 shifts right by half the excess. With the middle-centre anchor
		/// this keeps its left edge at -0.21, so long names grow away from the icon. Example: width
		/// 0.52 gives an offset of 0.05.
		/// </summary>
		private void UpdateGuiPosition()
		{
			// Icon
			mIcon.transform.localPosition = new Vector3(-0.28f,0f,-0.3f);
			
			// Text
			float nameOffset = 0f;
			
			const float maxMenuCharacterNameWidth = 0.42f;
			
			if(mText.bounds.size.x > maxMenuCharacterNameWidth)
			{
				nameOffset = (mText.bounds.size.x - maxMenuCharacterNameWidth) / 2f;
			}
			
			mText.localPosition = new Vector3(nameOffset,0f,-0.3f); // -0.3f, constant Z buffer for all child
			
			// Bounder
			mBoarderUpperGO.transform.localPosition = new Vector3(0f, -0.105f, -0.3f);
			mBoarderLowerGO.transform.localPosition = new Vector3(0f, 0.105f, -0.3f);
		}
		
		private GameObject CreateIcon(GameObject iRoot, out MeshRenderer outMeshRenderer)
		{
			GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(IconTextureLocation, 
				ResourceUtils.MaterialType.GuiAlpha, "Ability Icon");
			
			icon.transform.parent = iRoot.transform;
			icon.layer = iRoot.layer;
				
			icon.transform.localScale = new Vector3(0.1248098f ,0.1724067f ,0.1724067f);
	
			outMeshRenderer = icon.GetComponent<MeshRenderer>();
			
			return icon;
		}
		
		private GameObject CreateBoarders(GameObject iRoot, out MeshRenderer outMeshRenderer)
		{
			// Both borders start with the blue texture; the mode setter replaces it.
			GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(BoarderTextureLocation_Blue, 
				ResourceUtils.MaterialType.GuiAlpha, "Ability Icon");
			
			icon.transform.parent = iRoot.transform;
			icon.layer = iRoot.layer;
			
			icon.transform.localScale = icon.transform.localScale * 0.075f;
			
			outMeshRenderer = icon.GetComponent<MeshRenderer>();
			
			return icon;
		}
	}
}
