/*
 * Owns the main menu's root object and one window per State, and routes frames and input to the
 * window of the current state. Windows switch screens through a callback that sets state. Each
 * real change disables every window, enables the chosen one, lays it out, runs it once with zero
 * time and raises StateChange. Turning enable off hides the root and drops to State.None, and
 * while enabled, Update moves None on to Main. Screen size is checked every frame, and a change
 * lays out every window again on the next Update.
 */
using System;
using CharacterWindowUI;

using UnityEngine;

public class MainMenuGui {
    private readonly GameObject mRoot;

    public readonly Action mStartSession;
    public readonly MenuWindow[] mMenuWindows;

    private State mState = State.None;
    private bool mEnable = false;
    private bool mSplashScreenActive;

    public enum State {
        None = 0,
        Main,
        Challenges,
        Network,
        Avatars,
        ProfileEditor,
        Shop,
        EndGameMenu,
        Options,
        Event,
        Stats,
        Monsters,
        StateCount
    }

    public MainMenuGui(Action iStartSession) {
        mStartSession = iStartSession;
        mRoot = CreateRoot();
        // Handed to every window so they change screens through the state setter and its
        // OnStateChange path.
        Action<State> tSwitchState = iState => state = iState;


        // Indexed by State. The calls below fill every slot from None to Monsters, so the foreach
        // loops and activeWindow never meet a null entry.
        mMenuWindows = new MenuWindow[(int) State.StateCount];
        mMenuWindows[(int) State.None] = new NoneWindow(tSwitchState, this);
        mMenuWindows[(int) State.Main] = new MainWindow(mRoot, tSwitchState, iStartSession, this);
        mMenuWindows[(int) State.Challenges] = new DebugChallangesWindow(mRoot, tSwitchState, this);
        mMenuWindows[(int) State.Network] = new DebugNetworkWindow(mRoot, tSwitchState, this);
        mMenuWindows[(int) State.ProfileEditor] = new DebugProfileEditorWindow(mRoot, tSwitchState, this);
        mMenuWindows[(int) State.Shop] = new ShopWindow(mRoot, tSwitchState, this);
        CharacterManagementFacade tCharacterFacade = new CharacterManagementFacade();
        mMenuWindows[(int) State.Avatars] = new CharacterWindow(mRoot, tSwitchState, this, tCharacterFacade);
        mMenuWindows[(int) State.Monsters] = new MonsterWindow(mRoot, tSwitchState, this, tCharacterFacade);
        mMenuWindows[(int) State.EndGameMenu] = new EndGameWindow(mRoot, tSwitchState, iStartSession, this);
        mMenuWindows[(int) State.Options] = new OptionsWindow(mRoot, tSwitchState, this);
        mMenuWindows[(int) State.Event] = new EventWindow(mRoot, tSwitchState, this);
        mMenuWindows[(int) State.Stats] = new StatsWindow(mRoot, tSwitchState, this);

        foreach (MenuWindow window in mMenuWindows) {
            window.UpdateGuiPositions();
        }

        mLastScreenSize = new Vector2(Screen.width, Screen.height);

        // A profile change sends an enabled menu back to Main; a disabled menu keeps its state.
        ProfileManager.ProfileChanged += () => {
            if (this.enable == false)
                return;
            this.state = State.Main;
        };

        this.enable = false;
    }

    public State state {
        get { return mState; }
        set {
            // Setting the current state again does nothing, so OnStateChange and StateChange fire
            // only on real changes.
            if (mState == value)
                return;

            mState = value;
            this.OnStateChange(mState);
        }
    }

    public bool enable {
        private get { return mEnable; }
        set {
            if (mEnable == value)
                return;
            mEnable = value;
            if (value) {
                this.OnEnable();
            }
            else {
                this.OnDisable();
            }
        }
    }

    public bool splashScreenActive {
        get { return mSplashScreenActive; }
        set {
            mSplashScreenActive = value;
            if (SplashScreenChangedState != null)
                SplashScreenChangedState(value);
        }
    }

    public event Action<State> StateChange;
    public event Action<bool> SplashScreenChangedState;

    private Vector2 mLastScreenSize;
    private bool mUpdateGuiElementsPositions;
    public MenuWindow activeWindow {
        get { return mMenuWindows[(int) state]; }
    }

    public void Update(float iDeltaTime) {
        if (enable) {
            // Enabling only shows the root; the first Update after that opens Main.
            if (state == State.None) {
                state = State.Main;
            }
        }

        // Set by a resize detected on an earlier frame, so a new screen size is applied to all
        // windows one frame after it is seen.
        if (mUpdateGuiElementsPositions) {
            mUpdateGuiElementsPositions = false;
            foreach (MenuWindow window in mMenuWindows) {
                window.UpdateGuiPositions();
            }
        }

        activeWindow.Update(iDeltaTime);

        if (CheckScreenResize())
            mUpdateGuiElementsPositions = true;
    }

    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction) {
        activeWindow.ProcessInput(iTouch, iInterpretedAction);
    }

    public void DisplayEndGameMenu(SessionStats iSessionStats) {

        if (iSessionStats == null) {
            Debug.LogError("Unable to load EndGameWindow: Session stats is null");
            return;
        }

        // Stats are loaded before the state change, so the window already holds them when it is
        // enabled and updated.
        EndGameWindow tWindow = mMenuWindows[(int) State.EndGameMenu] as EndGameWindow;
        if (tWindow == null) {
            Debug.LogError("Unable to load EndGameWindow: State Window is not initialized");
            return;
        }

        tWindow.LoadSessionStats(iSessionStats);
        state = State.EndGameMenu;
    }

    #region private

    private GameObject CreateRoot() {
        return new GameObject("Main Menu Root") {layer = 5};
    }

    private void OnDisable() {
        foreach (MenuWindow window in mMenuWindows) {
            window.enable = false;
        }

        mRoot.SetActive(false);
        // Runs after the windows are disabled. Leaving any other state for None runs
        // OnStateChange, which records the change and enables the None window.
        state = State.None;
    }

    private void OnEnable() {
        mRoot.SetActive(true);
    }

    private void OnStateChange(State iState) {
        foreach (MenuWindow window in mMenuWindows) {
            window.enable = false;
        }

        if(iState == State.Main){
            CommonObjects.menuEnvironment.Enable(false, true);
        }

        AnalyticsManager.RecordMenuState(iState);

        // Enabled after all others are disabled, so exactly one window is active. Laying it out
        // and updating it with zero time gives it a correct first frame.
        mMenuWindows[(int) iState].enable = true;
        mMenuWindows[(int) iState].UpdateGuiPositions();
        mMenuWindows[(int) iState].Update(0);

        if (StateChange != null)
            StateChange(iState);
    }

    private bool CheckScreenResize() {
        if (mLastScreenSize != new Vector2(Screen.width, Screen.height)) {
            mLastScreenSize = new Vector2(Screen.width, Screen.height);
            return true;
        }
        return false;
    }

    #endregion
}
