/*
 * Shows the character name between a previous and a next arrow button under one root, and reports
 * which arrow a ray hits. UpdateGuiPositions places both arrows near the GUI camera's side edges
 * at a given height. displayArrows enables or disables both arrows together.
 */
using UnityEngine;

namespace CharacterWindowUI
{
	public class CharacterArrowSelector : IPositionable
	{
		public enum ArrowRaycast
		{
			None,
			Left,
			Right
		}

		private const string CharacterArrow = "Gui/Prorotype/Menu Gui/AvatarSelection_SliderArrow";
		
		private const float ArrowSize = 0.1f;
		private const float OffsetBorder = 0.1f;
		
		private readonly Camera mGuiCamera;
		private readonly GameObject mRoot;
		
		private readonly GuiButton mPrevCharacterButton;
		private readonly GuiButton mNextCharacterButton;

		private readonly TextMesh mCharacterNameText;

		private bool mArrowsEnabled = true;
		
		public CharacterArrowSelector(GameObject iRoot, Camera iGuiCamera, int iLayer)
		{
			mGuiCamera = iGuiCamera;
			mRoot = iRoot.CreateChild("Character Selector");
			
			mRoot.layer = iLayer;
			
			CreateArrowButtons(mRoot, out mPrevCharacterButton, out mNextCharacterButton);

			mCharacterNameText = CreateNameText(mRoot);
		}

		public bool displayArrows
		{
			get { return mArrowsEnabled; }
			set
			{
				if (mArrowsEnabled == value) return;

				mArrowsEnabled = value;
				
				mNextCharacterButton.enabled = value;
				mPrevCharacterButton.enabled = value;
			}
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

		public void UpdateGuiPositions(float iYPosition)
		{
			// Viewport point (0, 1, 0) is the left edge, so x is the view's left boundary in world
			// units. The previous arrow sits 0.1 inside it and the next arrow at the mirror
			// position: a left edge of -1.5 gives -1.4 and 1.4.
			Vector3 topRightCorner = mGuiCamera.ViewportToWorldPoint(Vector3.up);
			
			mPrevCharacterButton.localPosition 
				= new Vector3(topRightCorner.x + OffsetBorder, iYPosition, -0.3f);
			
			mNextCharacterButton.localPosition 
				= new Vector3(-topRightCorner.x - OffsetBorder, iYPosition, -0.3f);
			
			mCharacterNameText.transform.localPosition = new Vector3(0, iYPosition, -0.3f);
		}
		
		public void DisplayCharacterName(string iName)
		{
			// Upper-casing uses the current culture.
			mCharacterNameText.text = iName.ToUpper();
		}
		
		public ArrowRaycast Raycast(Ray iRay)
		{
			// The previous arrow is tested first, so if a ray hits both, Left wins.
			if (mPrevCharacterButton.Raycast(iRay))
			{
				return ArrowRaycast.Left;
			}

			if (mNextCharacterButton.Raycast(iRay))
			{
				return ArrowRaycast.Right;
			}
				
			return ArrowRaycast.None;
		}

		private static TextMesh CreateNameText(GameObject iRoot)
		{
			TextMesh text = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
			
			text.gameObject.layer = iRoot.layer;
			text.transform.parent = iRoot.transform;
			text.anchor = TextAnchor.MiddleCenter;
			text.alignment = TextAlignment.Center;
			
			text.transform.localScale = Vector3.one * 0.022f;

			return text;
		}

		/// <summary>
		/// Both buttons share one texture; the only difference in setup is the previous button's
		/// negated size.
		/// </summary>
		private static void CreateArrowButtons(GameObject iRoot, out GuiButton outPrevCharacterButton, out GuiButton outNextCharacterButton)
		{
			Texture2D textureArrows = ResourceUtils.LoadTexture(CharacterArrow);
			
			outPrevCharacterButton = new GuiButton(iRoot);
			outPrevCharacterButton.texture = textureArrows;
			outPrevCharacterButton.size = -ArrowSize;
			outPrevCharacterButton.colliderSizeMuliplyer = 2;
			outPrevCharacterButton.ApplyTextureProportionalSize();
			
			outNextCharacterButton = new GuiButton(iRoot);
			outNextCharacterButton.texture = textureArrows;
			outNextCharacterButton.size = ArrowSize;
			outNextCharacterButton.colliderSizeMuliplyer = 2;
			outNextCharacterButton.ApplyTextureProportionalSize();
		}
	}
}
