/*
 * Scrolls a vertical list of SliderItems held under one root object. Items are stacked downward
 * from the rect's top, and dragging plus release inertia move the whole root up or down within
 * limits taken from the stacked heights. A subclass fills mItems and must then call
 * UpdateItemsPosition, which also computes the scroll limit.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Slider
{
	const float SliderZDepth = 0.2f;

	public Slider(GameObject iRoot)
	{
		mRoot = CreateRoot(iRoot);
	}

	public Rect rect
	{
		get
		{
			return mRect;
		}
		set
		{
			// An unchanged rect returns early, so items are not resized or restacked.
			if (value == mRect)
			{
				return;
			}

			mRect = value;
			mRoot.transform.position = mRect.position;
			mBasePosition = mRect.position;
			OnRectChange();
		}
	}

	protected float sliderShift
	{
		get
		{
			return mSliderShift;
		}
		set
		{
			// mMaxSliderShift is negative only when the items are taller than the rect. In that
			// case the shift is clamped to the range from 0 to the overflow; otherwise scrolling
			// stays pinned at 0.
			if (mMaxSliderShift < 0)
			{
				mSliderShift = Mathf.Clamp(value, 0, -mMaxSliderShift);
			}
			else
			{
				mSliderShift = 0;
			}
		}
	}

	public void Clear()
	{
		if (mItems == null)
		{
			return;
		}

		foreach (SliderItem item in mItems)
		{
			item.Destroy();
		}

		mItems.Clear();
	}

	public void OnInputBegan(Ray iRay)
	{
		mSliderDragInertia = 0;
		mSliderDrag = true;
		mLastDragPosition = iRay.origin;
	}

	public void OnInputDrag(Ray iRay)
	{
		if (mSliderDrag)
		{
			// This equals the ray's upward movement since the last event, so moving the pointer up
			// by 0.1 raises the list by 0.1.
			float lDragDelta = -(mLastDragPosition.y - iRay.origin.y);
			sliderShift += lDragDelta;

			mLastDragPosition = iRay.origin;
			UpdateIconPositions();
		}
	}

	public void OnInputEnded(Ray iRay)
	{
		if (!mSliderDrag)
		{
			return;
		}

		mSliderDrag = false;
		float lDragDelta = -(mLastDragPosition.y - iRay.origin.y);
		// The movement of the final event becomes a per-frame velocity that Update keeps applying
		// after release.
		mSliderDragInertia = lDragDelta;
	}

    public SliderItem OnInputClick(Ray iRay)
    {
        if (mItems == null)
        {
            return null;
        }

        foreach (SliderItem item in mItems)
        {
            // The first item in list order that reports a hit wins.
            SliderItem lClick = item.RaycastButton(iRay);
            if (lClick != null)
            {
                return lClick;
            }
        }
        return null;
    }

	public void Update(float iDeltaTime)
	{
		if (Mathf.Abs(mSliderDragInertia) > 0.01f)
		{
			sliderShift += mSliderDragInertia;
			UpdateIconPositions();
			// Inertia decays each frame, for example from 0.2 to 0.184 at a delta time of 0.02,
			// and stops being applied once it falls to 0.01 or below.
			mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0.0f, iDeltaTime * 4);
		}

		if (mItems == null)
		{
			return;
		}

		foreach (SliderItem item in mItems)
		{
			item.Update(iDeltaTime);
		}
	}

	private void UpdateIconPositions()
	{
		float lShift = 0;
		if (!mSliderShiftDisabled)
		{
			lShift = sliderShift;
		}
		else
		{
			lShift = 0;
		}

		// The root moves relative to the rect position, so a positive shift moves the list up.
		mRoot.transform.position = mBasePosition + new Vector3(0, sliderShift, 0);
	}

	private void OnRectChange()
	{
		if (mItems == null || mItems.Count == 0)
		{
			return;
		}

		foreach (SliderItem item in mItems)
		{
			item.ResetSize(rect.size.x);
		}

		UpdateItemsPosition();
	}

	protected void UpdateItemsPosition()
	{
		// X starts at minus half the width because items lay out their content from 0 to the
		// width, so this centres them on the root.
		float lX = -rect.size.x * 0.5f;
		float lY = 0;
		foreach (SliderItem lItem in mItems)
		{
			lItem.localPosition = new Vector3(lX, lY, SliderZDepth);
			lY -= lItem.height;
		}

		// For example, items totalling 2.15 in height inside a 1.5-high rect give -0.65, which
		// allows shifts from 0 to 0.65.
		mMaxSliderShift = lY + rect.size.y;
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Shop Slider")
		{
			transform = { parent = iRoot.transform },
			layer = 5
		};
	}

	protected readonly GameObject mRoot;

    protected List<SliderItem> mItems;

	private Rect mRect;

	private bool mSliderDrag;
	private float mSliderDragInertia;
	private Vector3 mLastDragPosition;
	private float mSliderShift;
	private float mMaxSliderShift;
	private bool mSliderShiftDisabled;
	private Vector3 mBasePosition;
}
