/*
 * Drives the resurrection offer: it keeps the scene animating while a GUI offers a gem-paid
 * revive, a rewarded-video revive, a free revive tied to the session's token, or a return to the
 * menu. The gem price grows with each resurrection this session. A failed gem payment opens a
 * suggestion popup whose actions retry the payment once they complete. A watched video only sets a
 * flag, which Update consumes later.
 */
using System.Collections.Generic;
using UnityEngine;

public class RunSubstateResurrection : RunSubstate {
    private readonly RunSuperState mStateManager;
    private readonly ResurrectionGui mResurrectionGui;
    /// <summary>
    /// Set by the rewarded-video callback when the video was watched. Update clears it and
    /// resurrects, and each wake resets it to false.
    /// </summary>
    private bool mRVResurrectionToken = false;

    public RunSubstateResurrection(RunSuperState iStateManager) : base(iStateManager) {
        mStateManager = iStateManager;
        mResurrectionGui = new ResurrectionGui();
        mResurrectionGui.ReturnToMenu += () => { mStateManager.EndSession(); };
        mResurrectionGui.ResurrectRunner += TryResurrect;
        mResurrectionGui.ResurrectWithRV += TryResurrectWithRV;
        mResurrectionGui.FreeResurrect += FreeResurrect;
        mResurrectionGui.Update(0f);
    }

    private SessionConfig sessionConfig {
        get { return mStateManager.sessionConfig; }
    }

    public override void Initialize() {
        mState = State.Initialized;
    }

    public override void AwakeAfterSuspension()
    {
        mResurrectionGui.Start(
            GetResurrectionPrice(),
            GetRewardWithCharge(),
            sessionConfig.freeResurrectionToken
        );

        mState = State.Initialized;
        
        // With the tutorial's instant-blink override the runner is resurrected at once without any
        // gem payment, still passing the first-resurrection flag.
        if( CommonObjects.tutorialController.resurrectionOverride == TutorialController.ResurrectionOverride.InstantBlink )
        {
        	// forcing resurreciton for tutorial
			mStateManager.ResurrectRunner( GetRewardWithCharge(), false );
        }
        
        // During the resurrection tutorial step, if the gem price can't be afforded, the check's
        // excluded list is passed to ProfileManager.SaveResources and one zero-delta Update runs.
        if (ProfileManager.tutorialState == TutorialController.TutorialState.Resurrection) {
            var gemPrice = new CastleManager.PriceConstructor(Resource.Gems, GetResurrectionPrice());
            List<CastleManager.PriceConstructor> excluded;
        	if (!ShopManager.CheckCanAffordPrice(new CastleManager.Price(new[] { gemPrice }), out excluded, ShopManager.PriceCheck.AllValues)) {
        		ProfileManager.SaveResources(excluded);
                Update( 0f );
        	}
        }
        
        mRVResurrectionToken = false;
    }

    public override void Update(float iDeltaTime)
    {
        mState = State.Running;
        
        CommonObjects.sceneCamera.Update( iDeltaTime );
        CommonObjects.runnerController.Update( iDeltaTime );
        CommonObjects.catchRunner.Update( iDeltaTime );
        CommonObjects.pathController.Update( iDeltaTime );
        CommonObjects.pickupManager.Update( iDeltaTime );
        CommonObjects.fxManager.Update( iDeltaTime );
        
        mResurrectionGui.Update( iDeltaTime );        
        
        if( mRVResurrectionToken )
        {
        	mRVResurrectionToken = false;
        	mStateManager.ResurrectRunner( GetRewardWithCharge(), true );
        }
    }

    public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro) {
        mResurrectionGui.ProcessInput( iTouch );
    }

    public override void Suspend() 
    {
        mResurrectionGui.enable = false;
        mState = State.Suspended;
    }

    private int GetResurrectionPrice() {
        // Gem price: 2 for the first resurrection, then 4, 6 and so on. With one resurrection
        // already made, (1 + 1) * 2 = 4.
        return (mStateManager.sessionStats.resurrections + 1) * 2;
    }


    private void TryResurrect() {
        // On a successful payment the runner is revived at once; otherwise a suggestion popup for
        // the same gem price opens.
        bool payFor = ShopManager.TryResurrect(GetResurrectionPrice());
        if( payFor )
        {
            mStateManager.ResurrectRunner(GetRewardWithCharge(), false);
        }
        else //not enough gems, taking resurrection price, as if it's a full-priced item
        {
            // Retries payment with a freshly computed price after a popup action completes. If it
            // fails again, nothing more happens.
            System.Action RepeatResurrection = () =>
            {
                bool paidFor = ShopManager.TryResurrect(GetResurrectionPrice());
                if (paidFor)
                {
                    mStateManager.ResurrectRunner(GetRewardWithCharge(), false);
                }
            };

            // Routes each popup choice to its purchase, video, like or rate handler, passing the
            // retry as completion. Other action types are ignored.
            SuggestionPopup.ProcessActionHandler actionHandler = iAction => {
                if (iAction is SuggestionBuyInApp) {
                    var buyInApp = (SuggestionBuyInApp)iAction;
                    ShopManager.TryPurchaseInApp(buyInApp.product, mResurrectionGui.mGuiCamera, RepeatResurrection);
                }
                else if (iAction is SuggestionWatchRV) {
                    SuggestionWatchRV.ProcessAction(mResurrectionGui.mGuiCamera, (SuggestionWatchRV)iAction, RepeatResurrection);
                }
                else if (iAction is SuggestionLikeFacebook) {
                    SuggestionLikeFacebook.ProcessAction(mResurrectionGui.mGuiCamera, (SuggestionLikeFacebook)iAction, RepeatResurrection);
                }
                else if (iAction is SuggestionRateGame) {
                    SuggestionRateGame.ProcessAction(mResurrectionGui.mGuiCamera, (SuggestionRateGame)iAction, RepeatResurrection);
                }
            };

            var price = new CastleManager.Price(new[] {
                new CastleManager.PriceConstructor(Resource.Gems, GetResurrectionPrice())
            });
            new SuggestionPopup(mResurrectionGui.mGuiCamera, price, actionHandler, SuggestionPopup.Context.Resurrection);
        }
    }

    private void FreeResurrect()
    {
        // Clears the session's token before reviving, so the free option is used up. This revive
        // passes false for the first argument.
        sessionConfig.freeResurrectionToken = false;
        mStateManager.ResurrectRunner( false, false );
    }

    private bool GetRewardWithCharge() {
        // True only before any resurrection this session, so only the first revive passes true to
        // ResurrectRunner.
        return mStateManager.sessionStats.resurrections == 0;
    }
	
	private void TryResurrectWithRV() {
        // The resurrection is not triggered from the video callback directly;
        // a token is set instead and the resurrect is called from Update after the video has finished playing
        AdController adController = CommonObjects.adController;
        Debug.Log("RV Hunt: TryResurrectWithRV call");
        if(!adController.isRewardedVideoAvailable) {
            Debug.LogWarning("Resurrection for RV Button was pressed while there is no reward video loaded");
            return;
        }
        System.Action<bool> action = ( bool iWatched ) => {
	        // A false result leaves the token unset, so no revive happens.
	        if( !iWatched ) return;
	        mRVResurrectionToken = true;
        };
        adController.ShowRewardedVideo(AdController.Placement.Resurrection, action );
    }
}
