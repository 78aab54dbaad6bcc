/*
 * Builds a timer widget from a frame texture plane and two centred text meshes, a main time
 * readout and an optional supplementary line, all under one root on the GUI layer. The time is
 * shown as hours, minutes and seconds. Setting the supplementary text moves both lines so they
 * stack inside the frame.
 */
using System;
using UnityEngine;

public class GuiTimer
{
    private const string FrameTextureLocation = "Gui/Prorotype/Buttons/Time_Frame";

    private readonly GameObject mFrameBackplate;
    private readonly MeshRenderer mFrameRenderer;
    private readonly GameObject mRoot;
    private readonly TextMesh mTextMesh;
    private readonly TextMesh mSupplementaryTextMesh;

    private TimeSpan mDisplayedTimeSpan;
    private string mSupplementaryText;

    private bool mEnabled = true;

    public GuiTimer(GameObject iRoot)
    {
        // The root must be created first, because CreateTextMesh parents each text to mRoot.
        mRoot = CreateRoot(iRoot);
        mFrameBackplate = ResourceUtils.AssemblePlaneGOFromTexture(FrameTextureLocation, ResourceUtils.MaterialType.Gui, "Timer Frame Backplate");
        mFrameBackplate.transform.parent = mRoot.transform;
        mFrameBackplate.transform.localScale *= 0.115f;
        mFrameBackplate.layer = GuiCamera.GuiLayerIdx;

        mFrameRenderer = mFrameBackplate.GetComponent<MeshRenderer>();
        mTextMesh = CreateTextMesh();
        mTextMesh.text = string.Empty;

        // The main text starts empty. A TimeSpan.Zero assignment matches the default stored value
        // and is skipped, so the text stays empty until a non-zero span arrives.
        mTextMesh.color = new Color32(232,224,2,255);

        mSupplementaryTextMesh = CreateTextMesh();
        // Overrides the 0.0155 scale set in CreateTextMesh, so the supplementary line is drawn
        // slightly smaller.
        mSupplementaryTextMesh.transform.localScale = new Vector3(0.015035f, 0.015035f, 0.015035f);
        mSupplementaryTextMesh.color =new Color32(232, 224, 2, 255);

        UpdateGuiPosition();
    }

    public Bounds bounds
    {
        get { return mFrameRenderer.bounds; }
    }

    public Vector3 position
    {
        set { mRoot.transform.position = value; }
    }

    public Vector3 localPosition
    {
        set { mRoot.transform.localPosition = value;  }
    }

    public float scale
    {
        set
        {
            // Scales the frame and both texts together, uniformly on every axis.
            mRoot.transform.localScale = Vector3.one * value;
        }
    }

    public bool enabled
    {
        set
        {
            if (value == mEnabled)
            {
                return;
            }
            mEnabled = value;
            mRoot.SetActive(value);
        }

        get
        {
            return mEnabled;
        }
    }

    public TimeSpan displayedTimeSpan
    {
        set
        {
            if (mDisplayedTimeSpan == value)
            {
                return;
            }

            mDisplayedTimeSpan = value;
            // Hours come from TotalHours cast to int, so they do not wrap at a day. For example, 1
            // day 2 h 3 m 4 s shows as 26:03:04.
            mTextMesh.text = ((int)value.TotalHours).ToString("00") + ":" + value.Minutes.ToString("00") + ":" + value.Seconds.ToString("00");
        }

        get
        {
            return mDisplayedTimeSpan;
        }
    }

    public string supplementaryText
    {
        set
        {
            // Repeats are skipped only when a non-null value is already stored. Assigning null
            // again still writes the text and redoes the layout.
            if (mSupplementaryText != null && mSupplementaryText.Equals(value))
            {
                return;
            }

            mSupplementaryText = value;
            mSupplementaryTextMesh.text = value;
            UpdateGuiPosition();
        }
    }

    private GameObject CreateRoot(GameObject iRoot)
    {
        return new GameObject("Timer Root")
               {
                   transform = {
                       parent = iRoot.transform
                   },
                   layer = GuiCamera.GuiLayerIdx
               };
    }

    private TextMesh CreateTextMesh(string iFountLocation = null)
    {
        TextMesh textMesh;
        if (string.IsNullOrEmpty(iFountLocation))
        {
            textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            textMesh = ResourceUtils.CreateTextMesh(iFountLocation);
        }
        textMesh.gameObject.layer = GuiCamera.GuiLayerIdx;
        textMesh.transform.parent = mRoot.transform;
        textMesh.transform.localScale = Vector3.one * 0.0155f;
        textMesh.alignment = TextAlignment.Center;
        textMesh.anchor = TextAnchor.MiddleCenter;

        return textMesh;
    }

    private void UpdateGuiPosition()
    {
        if (string.IsNullOrEmpty(mSupplementaryText))
        {
            // With no supplementary text, the time is centred in the frame. The supplementary mesh
            // is left where it is, but it holds no text.
            mTextMesh.transform.localPosition = Vector3.zero;
        }
        else
        {
            // Places the supplementary line above centre and the time below it.
            mSupplementaryTextMesh.transform.localPosition = new Vector3(0, 0.0262f, 0);
            mTextMesh.transform.localPosition = new Vector3(0, -0.0228f, 0);
        }
    }
}
