/*
 * Shows two toggle buttons, one for sound effects and one for music, each a GuiButton under a
 * shared root. They reflect and flip the sfxEnabled and musicEnabled flags of
 * ProfileManager.profile.audioOptions. Each button has a two-texture array, index 0 for off and 1
 * for on, chosen by the private state setters. UpdateState reads the profile into those setters,
 * and Raycast flips the matching flag on a hit, then calls UpdateState so the texture follows. The
 * owner places the buttons through soundButtonPosition and musicButtonPosition.
 */
using UnityEngine;


public class GuiSoundButtons
{
    /// <summary>
    /// None is the starting value, so the first UpdateState always counts as a change and assigns a
    /// texture.
    /// </summary>
    private enum ButtonState
    {
        None,
        Off,
        On
    }

    private const int Layer = 5;
    private const float ButtonSize = 0.125f;


    private GameObject mRoot;
    private GuiButton mSoundSwitchButton;
    private GuiButton mMusicSwitchButton;
    private Texture2D[] mSoundStateTextures;
    private Texture2D[] mMusicStateTextures;
    private ButtonState mSoundState;
    private ButtonState mMusicState;
    /// <summary>
    /// The root is created active while this flag starts false. The first effective change is
    /// therefore to true; assigning false before that returns early and leaves the root visible.
    /// </summary>
    private bool mEnabled = false;

    //*************************************************************************************************
    public GuiSoundButtons(GameObject iRoot)
    {
        mRoot = CreateRoot(iRoot);
        mSoundStateTextures = LoadSoundTextures();
        mMusicStateTextures = LoadMusicTextures();

        // Texture is assigned before size, and both are set before ApplyTextureProportionalSize
        // below, which reads them.
        mSoundSwitchButton = new GuiButton(mRoot.gameObject)
        {
            texture = mSoundStateTextures[0],
            size = ButtonSize,
            layer = Layer
        };

        // The aspect ratio comes from the off texture; later texture swaps keep this scale.
        mSoundSwitchButton.ApplyTextureProportionalSize();

        mMusicSwitchButton = new GuiButton(mRoot.gameObject)
        {
            texture = mMusicStateTextures[0],
            size = ButtonSize,
            layer = Layer
        };

        mMusicSwitchButton.ApplyTextureProportionalSize();

        // If no profile is loaded yet, both states stay None and both buttons keep the off texture
        // until UpdateState is called again.
        UpdateState();
    }

    //*************************************************************************************************
    public bool enabled
    {
        get { return mEnabled; }

        set
        {
            if (mEnabled == value)
            {
                return;
            }

            mEnabled = value;
            mRoot.SetActive(value);
        }
    }

    //*************************************************************************************************
    public Bounds bounds
    {
        // Returns only the sound button's bounds.
        get { return mSoundSwitchButton.bounds; }
    }

    //*************************************************************************************************
    public Vector3 soundButtonPosition
    {
        get { return mSoundSwitchButton.position; }

        set { mSoundSwitchButton.position = value; }
    }

    //*************************************************************************************************
    public Vector3 musicButtonPosition
    {
        get { return mMusicSwitchButton.position; }

        set { mMusicSwitchButton.position = value; }
    }

    //*************************************************************************************************
    private ButtonState soundState
    {
        get { return mSoundState; }

        set
        {
            if (mSoundState == value)
            {
                return;
            }

            mSoundState = value;
            // Both Off and None show index 0.
            if (value == ButtonState.On)
            {
                mSoundSwitchButton.texture = mSoundStateTextures[1];
            }
            else
            {
                mSoundSwitchButton.texture = mSoundStateTextures[0];
            }
        }
    }

    //*************************************************************************************************
    private ButtonState musicState
    {
        get { return mMusicState; }

        set
        {
            if (mMusicState == value)
            {
                return;
            }

            mMusicState = value;
            if (value == ButtonState.On)
            {
                mMusicSwitchButton.texture = mMusicStateTextures[1];
            }
            else
            {
                mMusicSwitchButton.texture = mMusicStateTextures[0];
            }
        }
    }

    //*************************************************************************************************
    public void UpdateState()
    {
        // Without a profile or audio options, the buttons keep their current textures.
        if (ProfileManager.profile == null || ProfileManager.profile.audioOptions == null)
        {
            return;
        }

        soundState = ProfileManager.profile.audioOptions.sfxEnabled ? ButtonState.On : ButtonState.Off;
        musicState = ProfileManager.profile.audioOptions.musicEnabled ? ButtonState.On : ButtonState.Off;
    }

    //*************************************************************************************************
    private Texture2D[] LoadSoundTextures()
    {
        var lOffVariant = Resources.Load("Gui/Prorotype/Buttons/Button_Sound_Off") as Texture2D;
        var lOnVariant = Resources.Load("Gui/Prorotype/Buttons/Button_Sound_On") as Texture2D;
        // Index 0 is off and 1 is on. A missing resource leaves a null entry, and that null is
        // what GuiButton later applies as the material texture.
        return new Texture2D[2] { lOffVariant, lOnVariant };
    }

    //*************************************************************************************************
    private Texture2D[] LoadMusicTextures()
    {
        var lOffVariant = Resources.Load("Gui/Prorotype/Buttons/Button_Music_Off") as Texture2D;
        var lOnVariant = Resources.Load("Gui/Prorotype/Buttons/Button_Music_On") as Texture2D;
        return new Texture2D[2] { lOffVariant, lOnVariant };
    }

    //*************************************************************************************************
    private GameObject CreateRoot(GameObject iRoot)
    {
        GameObject lRoot = new GameObject("Sound Buttons Root");
        lRoot.layer = Layer;
        lRoot.transform.parent = iRoot.transform;
        return lRoot;
    }

    //*************************************************************************************************
    public bool Raycast(Ray iRay)
    {
        // No hit test runs without a profile, so neither button toggles or plays its click sound.
        if (ProfileManager.profile == null || ProfileManager.profile.audioOptions == null)
        {
            return false;
        }

        // The sound button is tested first and a hit returns at once, so one ray toggles at most
        // one option; GuiButton.Raycast has already played the click sound.
        if (mSoundSwitchButton.Raycast(iRay))
        {
            // Only the stored flag is flipped here; UpdateState then mirrors it into the button
            // texture.
            ProfileManager.profile.audioOptions.sfxEnabled = !ProfileManager.profile.audioOptions.sfxEnabled;
            UpdateState();
            return true;
        }

        if (mMusicSwitchButton.Raycast(iRay))
        {
            ProfileManager.profile.audioOptions.musicEnabled = !ProfileManager.profile.audioOptions.musicEnabled;
            UpdateState();
            return true;
        }

        return false;
    }
}
