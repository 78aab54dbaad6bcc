/*
 * Draws a row of pill segments that fill from the left to show a level, stretched to a fixed
 * overall width. The constructor loads both textures once, builds iCount pills with the empty
 * texture, records the first pill's scale and lays the pills out. After that, displayedValue swaps
 * textures per pill and unLocked changes their alpha. bounds gives the combined extent of all
 * pills to callers placing the bar.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CharacterWindowUI
{
	public class PillBar
	{
		private const float SpaceBetweenPills = 0.003f;
		private const string TextureFull = "Gui/Prorotype/CharacterWindow/Boost Bar/Bar_PillFull";
		private const string TextureEmpty = "Gui/Prorotype/CharacterWindow/Boost Bar/Bar_PillEmpty";

		private readonly GameObject mRoot;
		private readonly Texture2D mFullTexture;
		private readonly Texture2D mEmptyTexture;
		private readonly GameObject[] mPillsGO;
		private readonly MeshRenderer[] mPillsRenderers;
		private readonly float mWidth;
		private readonly Vector3 mOriginalPillScale;

		/// <summary>
		/// Starts at 0, matching the empty textures the pills are built with, so a first assignment
		/// of 0 does nothing.
		/// </summary>
		private int mDisplayedValue;
		private bool mUnLocked = true;
		/// <summary>
		/// iCount must be at least 1: First throws on an empty sequence, and bounds reads element
		/// 0.
		/// </summary>
		public PillBar(GameObject iRoot, int iCount, float iWidth)
		{
			mWidth = iWidth;
			mRoot = new GameObject("Pill Bar");
			mRoot.transform.parent = iRoot.transform;
			mRoot.layer = iRoot.layer;

			mFullTexture = ResourceUtils.LoadTexture(TextureFull);
			mEmptyTexture = ResourceUtils.LoadTexture(TextureEmpty);

			mPillsGO = CreatePills(mRoot, iCount, mEmptyTexture, out mPillsRenderers);
			mOriginalPillScale = mPillsGO.First().transform.localScale;
			
			UpdateGuiPositions();
		}

		public Vector3 localPosition
		{
			get { return mRoot.transform.localPosition; }
			set { mRoot.transform.localPosition = value; }
		}

		public int displayedValue
		{
			get { return mDisplayedValue; }
			set
			{
				if (mDisplayedValue == value) return;
				mDisplayedValue =value;

				for (int index = 0; index < mPillsRenderers.Length; index++)
				{
					// Pills with an index below value get the full texture, so a value of 3 on a
					// 5-pill bar fills indices 0 to 2. Zero or a negative value empties every
					// pill, and a value above the count fills them all.
					bool showFull = index < value;
					Texture2D texture = showFull ? mFullTexture : mEmptyTexture;
					mPillsRenderers[index].material.SetTexture("_MainTex", texture);
				}
			}
		}		
		
		public bool unLocked
		{
			get { return mUnLocked; }
			set
			{
				if (mUnLocked == value) return;
				mUnLocked = value;

                // Locked pills are drawn at half alpha.
                float alphaValue = value ? 1.0f : 0.5f;
				foreach (MeshRenderer mPillsRenderer in mPillsRenderers)
				{
					mPillsRenderer.material.SetFloat("_Alpha", alphaValue);
				}
			}
		}

        public Bounds bounds
        {
            get
            {
                // Seeds the result with the first pill's bounds rather than a default Bounds, so
                // the union does not take in the world origin.
                Bounds result = mPillsRenderers[0].bounds;
                foreach(MeshRenderer r in mPillsRenderers)
                {
                    result.Encapsulate(r.bounds);
                }

                return result;
            }
        }
		
		/// <summary>
		/// Scales every pill by one factor so that pill widths plus gaps equal mWidth. With 5
		/// pills, a width of 1.0 and pills summing 0.5 wide, the gaps take 4 × 0.003 = 0.012 and
		/// the factor is 0.988 / 0.5 = 1.976. The pills are then placed left to right from
		/// -mWidth/2, each centred at the running edge plus its half width.
		/// </summary>
		private void UpdateGuiPositions()
		{
			float totalWidth = mPillsRenderers.Sum(_item => _item.bounds.size.x);
			// Holds the number of gaps between pills, one less than the pill count.
			int pillCount = mPillsRenderers.Length - 1;
			float inBetweenPillsWidth = pillCount * SpaceBetweenPills;

			float missingSpace = mWidth - inBetweenPillsWidth;
			float scaleFactor = missingSpace / totalWidth;

			foreach (GameObject pillGO in mPillsGO)
			{
				pillGO.transform.localScale = mOriginalPillScale * scaleFactor;
			}

			float current = - mWidth * 0.5f;
			foreach (MeshRenderer renderer in mPillsRenderers)
			{
				// Bounds are read after rescaling, so positions use the new widths; z -0.01 moves
				// the pills slightly off the root plane.
				renderer.transform.localPosition = new Vector3(current + renderer.bounds.extents.x, 0, -0.01f);
				current += renderer.bounds.size.x + SpaceBetweenPills;
			}
		}
		
		private GameObject[] CreatePills(GameObject iRoot, int iCount, Texture2D iBaseTexture, out MeshRenderer[] outPillsRenderers)
		{
			List<GameObject> createdPills = new List<GameObject>(iCount);

			for (int index = 0; index < iCount; index++)
			{
				GameObject pill = ResourceUtils.AssemblePlaneGOFromTexture(iBaseTexture, ResourceUtils.MaterialType.GuiAlpha, "Pill");
				pill.transform.parent = iRoot.transform;
				pill.layer = iRoot.layer;
				
				createdPills.Add(pill);
			}

			outPillsRenderers = createdPills.Select(_pill => _pill.GetComponent<MeshRenderer>()).ToArray();

			foreach (MeshRenderer mPillsRenderer in outPillsRenderers)
			{
				// Starts every pill at full alpha, consistent with mUnLocked being true.
				mPillsRenderer.material.SetFloat("_Alpha", 1.0f);
			}

			return createdPills.ToArray();
		}
	}
}
