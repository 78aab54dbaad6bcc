/*
 * Shows one ability as an icon plus a shadowed text label under a child root, and hides it
 * whenever the ability is None. Setting displayedAbility drives everything: it toggles the root
 * through enabled, then sets text, which updates the label and lays out the icon and text again.
 * lockedState dims both icon and label to half alpha unless the state is UnLocked. The constructor
 * sets UnLocked and then hides the root, so a new display stays invisible until an ability other
 * than None is assigned.
 */
using UnityEngine;

namespace CharacterWindowUI
{
	public class MutantAbilityDisplay
	{
		/// <summary>
		/// None is the default value of mLockedState, so the constructor's assignment of UnLocked
		/// is not skipped by the setter's equality check.
		/// </summary>
		public enum LockedState
		{
			None,
			Locked,
			UnLocked
		}
		private const string IconTextureLocation = "Gui/Prorotype/CharacterWindow/Ability Display/AbilityIcon";

		private readonly GameObject mRoot;
		private readonly GameObject mIcon;
		private readonly MeshRenderer mIconRenderer;
		private readonly TextMeshShadow mText;
		private string mDisplayedText;

		private LockedState mLockedState;
		private DefaultStats.Ability mDisplayedCharacterAbility;
		/// <summary>
		/// Starts true to match the freshly created, active root, so the constructor's assignment
		/// of false really deactivates it.
		/// </summary>
		private bool mEnabled = true;
        private Color32 mBorderColor;

        public MutantAbilityDisplay(GameObject iRoot, int iLayer)
        {
			mRoot = iRoot.CreateChild("Mutant Ability Display");
			mRoot.layer = iLayer;

			mIcon = CreateIcon(mRoot, out mIconRenderer);

			mText = new TextMeshShadow(null);
			mText.layer = iLayer;
			mText.parent = mRoot.transform;
			mText.localScale *= 0.018f;

			mText.anchor = TextAnchor.MiddleCenter;
			mText.color = new Color32(163, 255, 69, 255);

			UpdateGuiPosition();

			lockedState = LockedState.UnLocked;
			enabled = false;
        }

        public Vector3 localPosition
        {
			get { return mRoot.transform.localPosition; }
			set { mRoot.transform.localPosition = value; }
		}

		public LockedState lockedState
		{
			get { return mLockedState; }
			set
			{
				if (mLockedState == value) return;
				mLockedState = value;

				// Only UnLocked gives full alpha 1.0; any other state gives 0.5. The value is
				// written to the icon material's _Alpha property and to the label.
				float alphaValue = value == LockedState.UnLocked ? 1.0f : 0.5f;
				mIconRenderer.material.SetFloat("_Alpha", alphaValue);
				mText.alpha = alphaValue;
			}
		}

		public DefaultStats.Ability displayedAbility
		{
			get { return mDisplayedCharacterAbility; }
			set
			{
				if (mDisplayedCharacterAbility == value) return;
				mDisplayedCharacterAbility = value;

				// The root is shown before the text is laid out, since an inactive renderer has
				// empty bounds. The text key is "Ability_" plus the enum name, e.g. "Ability_None"
				// is never looked up because None yields empty text and hides the display.
				enabled = value != DefaultStats.Ability.None;
				text = value == DefaultStats.Ability.None ? string.Empty : TextManager.GetText("Ability_" + mDisplayedCharacterAbility);
			}
		}

		private bool enabled
		{
			get { return mEnabled; }
			set 
			{
				if (mEnabled == value) return;
				mEnabled = value;				
				mRoot.SetActive(value); 
			}
		}

		private string text
		{
			get { return mDisplayedText; }
			set
			{
				// Unchanged text skips both the label update and the relayout.
				if (mDisplayedText == value) return;
				mDisplayedText = value;

				mText.text = value;
				UpdateGuiPosition();
			}
		}		
		
		/// <summary>
		/// Centres icon, gap and text around x = 0. For example, an icon 0.12 wide and text 0.3
		/// wide give a total of 0.45, so the icon's centre lands at -0.225 + 0.06 = -0.165. The
		/// label is then placed at the fixed offset 0.059 in x and -0.3 in z. The text's bounds
		/// depend on its content, which is why text changes call this.
		/// </summary>
		private void UpdateGuiPosition()
		{
			Bounds iconBounds = mIcon.GetComponent<MeshRenderer>().bounds;
			Bounds textBounds = mText.bounds;
			
			const float spaceBetween = 0.03f;
			
			float totalWidth = iconBounds.size.x + textBounds.size.x + spaceBetween;
			float current = - totalWidth * 0.5f;

			current += iconBounds.extents.x;
			mIcon.transform.localPosition = new Vector3(current, 0, 0);
			
			const float iconTextOffset = 0.059f;

			current += iconBounds.extents.x + spaceBetween + textBounds.extents.x;
			mText.localPosition = new Vector3(iconTextOffset, 0, -0.3f);
		}

		private GameObject CreateIcon(GameObject iRoot, out MeshRenderer outMeshRenderer)
		{
			// Uses the GuiAlpha material type, whose _Alpha property lockedState writes, and the
			// icon takes the root's layer.
			GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(IconTextureLocation, ResourceUtils.MaterialType.GuiAlpha, "Ability Icon");
			icon.transform.parent = iRoot.transform;
			icon.layer = iRoot.layer;

			MeshRenderer meshRenderer = icon.GetComponent<MeshRenderer>();
			icon.transform.localScale = new Vector3(0.1248098f, 0.1724067f, 0.1724067f) ;

			outMeshRenderer = meshRenderer; 
			return icon;
		}
	}
}
