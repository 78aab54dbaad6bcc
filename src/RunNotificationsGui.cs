/*
 * Shows run-time notifications one at a time below the stats area of a GUI camera: challenges,
 * distance milestones, reward sets and obstacle-destruction counts. Callers push boxed items onto
 * one shared queue. Update dequeues an item only when no display is active and routes it by
 * runtime type to one of four reusable display objects. Those objects then animate each frame
 * until their own duration ends and an end callback clears the active flag. Reward lists are
 * merged into a shown or queued reward notification where possible, and destruction requests are
 * de-duplicated. Placement comes only from UpdateGuiPositions, so the displays need that call to
 * sit under the stats area.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*  
  FILE: RunNotificationsGui.cs
  PURPOSE: Manages a queue of notifications during runs. They will wait for its turn to appear and overlap with ongoing notifications. Enqueing notifications from multiple sources without serialization.
*/
public class RunNotificationsGui
{
    /// <summary>
    /// Scale factor handed to the distance, rewards and destruction displays; it stays 1 in this
    /// class, so their sizes and margins use the base numbers.
    /// </summary>
    float mScale = 1.0f;


    /// <summary>
    /// Unity layer index given to the created backplates, icons and text meshes.
    /// </summary>
    const int Layer = 5;

    /// <summary>
    /// Durations in seconds. Each display fades at the edges of its own display time over
    /// NotificationFadeoutTime, e.g. the challenge starts fading at 5.0 - 0.35 = 4.65 s.
    /// </summary>
    const float ChallengeDisplayTime = 5.0f;
    const float DistanceMilestoneDisplayTime = 4.2f;
    const float NotificationFadeoutTime = 0.35f;
    const float DestructionDisplayTime = 2.0f;

    /// <summary>
    /// One reusable display object per notification kind, all parented under mRoot; only the one
    /// started by DisplayNotification is enabled, and the others return early from Update.
    /// </summary>
    private ChallengeNotificationObject mChallangeNotificationObject = null;
    private DistanceNotificationObject mDistanceNotificationObject = null;
    private RewardsNotificationObject mRewardsNotificationObject = null;
    private DestructionNotificationObject mDestructionNotificationObject = null;

    /// <summary>
    /// Used to place the displays in viewport space; mRoot hangs under this camera's transform.
    /// </summary>
    Camera mGuiCamera = null;
    GameObject mRoot = null;

    /// <summary>
    /// Holds Challenge, DistanceNotification, PriceConstructor[] or DestructionNotification items
    /// in arrival order; DisplayNotification tells them apart by type tests.
    /// </summary>
    Queue<object> mNotificationQueue = new Queue<object>(3);//we'll use boxing to benefit from the Queue's concise functionality
    /// <summary>
    /// True from the moment an item is displayed until that display's end callback runs; while it
    /// is true nothing is dequeued.
    /// </summary>
    bool mNotificationActive = false;

    /// <summary>
    /// The root must exist before the display objects, since each of them parents its own root
    /// under it.
    /// </summary>
    public RunNotificationsGui(Camera iGuiCamera)
    {
        mGuiCamera = iGuiCamera;
        mRoot = CreateRoot(iGuiCamera);

        mChallangeNotificationObject = new ChallengeNotificationObject(mRoot);
        mDistanceNotificationObject = new DistanceNotificationObject(mRoot, mScale, Layer);
        mRewardsNotificationObject = new RewardsNotificationObject(mRoot, mScale, Layer);
        mDestructionNotificationObject = new DestructionNotificationObject(mRoot, mScale, Layer);
    }

    /// <summary>
    /// Dequeues at most one item per call while idle; otherwise it advances the display objects.
    /// The end callback clears the flag inside this call, so the next queued item appears on the
    /// following call.
    /// </summary>
    public void Update(float iDeltaTime)
    {
        if(mNotificationActive == false)
        {
            if(mNotificationQueue.Count > 0)
            {
                DisplayNotification(mNotificationQueue.Dequeue());
            }
        }
        else
        {
            // All four are updated because only the enabled one reacts; the rest return at their
            // enabled check.
            mChallangeNotificationObject.Update(iDeltaTime);
            mDistanceNotificationObject.Update(iDeltaTime);
            mRewardsNotificationObject.Update(iDeltaTime);
            mDestructionNotificationObject.Update(iDeltaTime);
        }
    }

    /// <summary>
    /// iStatsMinYBound is the lower edge of the stats area; the displays are placed below it, and
    /// the rewards row sits 0.01 lower than the rest.
    /// </summary>
    public void UpdateGuiPositions(float iStatsMinYBound)
    {
        mChallangeNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound);
        mDistanceNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound);
        mRewardsNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound - 0.01f);
        mDestructionNotificationObject.UpdatePosition(mGuiCamera, iStatsMinYBound);
    }

    /// <summary>
    /// The flag and queue are cleared here because the display objects' Reset methods only hide
    /// their visuals and never invoke their end callbacks.
    /// </summary>
    public void Reset()
    {
        mNotificationActive = false;
        mNotificationQueue.Clear();

        mChallangeNotificationObject.Reset();
        mDistanceNotificationObject.Reset();
        mRewardsNotificationObject.Reset();
        mDestructionNotificationObject.Reset();
    }

    /// <summary>
    /// Tries three things in order: add to the reward set already on screen if it has the same
    /// types, merge a single reward into a queued set that holds its type, and otherwise queue the
    /// array. A null list is ignored.
    /// </summary>
    public void QueueNotification(CastleManager.PriceConstructor[] iRewardList )
    {
        if (iRewardList == null)
            return;

        // Merging into the on-screen set needs that display to be active and showing; its icons
        // then get the new values added and pulse, instead of a second notification appearing.
        if(mNotificationActive == true &&
            mRewardsNotificationObject.enabled == true &&
            mRewardsNotificationObject.CheckIfTheSameReward(iRewardList) == true)
        {
            mRewardsNotificationObject.AddRewardCounter(iRewardList);
            return; //no new notification needed. Old one will be updated
        }

        // Only single rewards are merged into queued sets; a list of two or more always reaches
        // the queue, after the skip below when something is showing.
        if(iRewardList.Length == 1 && TryUpdateNotification(iRewardList[0]) == true)
        {
            return;//No actual queueing needed - the reward was added to the already queued reward notification
        }
        else if(mNotificationActive == true && //Here's why we're here:
                iRewardList.Length > 1)//We'll currently be displaying a animation. 
                //At this point we'll know that multiple rewards must be displayed which means we'll want to start with the next display with a full animation cycle. We can force this by ending the active notification (skipping it) and putting the new set on the queue.
        {
            // 100 s exceeds the challenge (5 s) and distance (4.2 s) durations and the reward
            // duration for lists of up to 243 icons. Whichever of these is enabled reaches its
            // end, removes its visuals and runs its callback, which clears mNotificationActive.
            // The destruction display is not advanced here, so an active one runs out normally.
            mChallangeNotificationObject.Update(100f);
            mDistanceNotificationObject.Update(100f);
            mRewardsNotificationObject.Update(100f);
        }

        //Until now we didn't find any prior notification that we might have updated so, enque the new rewards:
        mNotificationQueue.Enqueue(iRewardList);
    }
    /// <summary>
    /// Scans the queue front to back for the first reward array containing an entry of iReward's
    /// resource type. It returns false when there is none; otherwise it adds iReward.value onto
    /// prior, the matching entry taken from that array, and returns true so the caller skips
    /// queuing.
    /// </summary>
    bool TryUpdateNotification(CastleManager.PriceConstructor iReward)
    {
        // The type test skips challenge, distance and destruction items before the cast. Example:
        // with a queue of [Challenge, [A, B]] and a reward of type B, the second item is found.
        object notification = mNotificationQueue.FirstOrDefault(
            _item => _item is CastleManager.PriceConstructor[]//Has to be a set of rewards
                        && (((CastleManager.PriceConstructor[])_item)//Take the list and 
                                                                                                   .Any(_reward => _reward.resourceType == iReward.resourceType)));//..Check if any of the rewards of the notification 
                                                                                                                                                                                   //matches the one we're trying to add to the queue and
        if (notification == null) //no notification found that we could add to.
            return false;

        //Now we know for sure, this notification holds a reard of the same type as we'd want to add so we're going to find the actual object:
        CastleManager.PriceConstructor prior = ((CastleManager.PriceConstructor[])notification).First(_reward => _reward.resourceType == iReward.resourceType);
        prior.value += iReward.value; // and

        return true;//update it's counter
    }

    /// <summary>
    /// Challenges are queued as they are, with no merging; each one shows for 5 s.
    /// </summary>
    public void QueueNotification(Challenge iChallenge)
    {
        mNotificationQueue.Enqueue(iChallenge);
    }

    /// <summary>
    /// Each milestone becomes its own queued item, even if one for the same distance is already
    /// waiting.
    /// </summary>
    public void QueueDistanceNotification(int iDistance)
    {
        mNotificationQueue.Enqueue(new DistanceNotification(iDistance));
    }

    /// <summary>
    /// A destruction display reads the live destroyed-obstacle count every frame, so one showing or
    /// queued item is enough and further requests are dropped.
    /// </summary>
    public void QueueEventDestructionNotification()
    {
        if (mNotificationActive == true && mDestructionNotificationObject.enabled == true)
            return;

        if (mNotificationQueue.Any(_object => _object is DestructionNotification))
            return;

        mNotificationQueue.Enqueue(new DestructionNotification());
    }

    /// <summary>
    /// Dispatches by runtime type. Each branch sets the flag before Display and passes a callback
    /// that clears it. An item of none of these types leaves the flag false, so the Update(0f) call
    /// below immediately dequeues the next item.
    /// </summary>
    private void DisplayNotification(object iBoxedNotification)
    {
        if(iBoxedNotification is Challenge)
        {
            mNotificationActive = true;
            mChallangeNotificationObject.Display(iBoxedNotification as Challenge, () => { mNotificationActive = false; });
        } else if(iBoxedNotification is DistanceNotification)
        {
            mNotificationActive = true;
            mDistanceNotificationObject.Display(iBoxedNotification as DistanceNotification, () => { mNotificationActive = false; });
        } else if(iBoxedNotification is IEnumerable<CastleManager.PriceConstructor>)
        {
            mNotificationActive = true;
            // The rewards branch only ever receives PriceConstructor[] from the queue, so the
            // as-cast to an array yields the queued array.
            mRewardsNotificationObject.Display(iBoxedNotification as CastleManager.PriceConstructor[], () => { mNotificationActive = false; });
        } else if(iBoxedNotification is DestructionNotification)
        {
            mNotificationActive = true;
            mDestructionNotificationObject.Display(() => { mNotificationActive = false; });
        }

        // A zero-time update applies the first animation frame in the same call (e.g. alpha 0 for
        // the fading displays) instead of waiting a frame.
        Update(0f);
    }

    /// <summary>
    /// Parented under the camera transform, so all notifications move with the camera.
    /// </summary>
    private GameObject CreateRoot(Camera iGuiCamera)
    {
        return new GameObject("Gui Notification Root")
        {
            transform = { parent = iGuiCamera.transform }
        };
    }

    #region Notification Objects

    /// <summary>
    /// Creates a GuiChallengeDisplay for each notification and destroys it at the end; unlike the
    /// other displays, it keeps no visuals between notifications.
    /// </summary>
    private class ChallengeNotificationObject
    {
        private GameObject mRoot = null;

        GuiChallengeDisplay mActiveChallengeDisplay = null;
        System.Action OnEndingCallback = null;
        private float mActivityTime = 0f;

        private bool enabled { get; set; }

        public ChallengeNotificationObject(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
        }

        /// <summary>
        /// Restarts the timer, builds a new display at the root's origin and plays the collect
        /// sound; the callback is kept until Update reaches the end.
        /// </summary>
        public void Display(Challenge iChallenge, System.Action OnEndDisplayCallback)
        {
            enabled = true;
            mActivityTime = 0f;
            mActiveChallengeDisplay = new GuiChallengeDisplay(mRoot, iChallenge, true, false);
            mActiveChallengeDisplay.localPosition = Vector3.zero;

            OnEndingCallback = OnEndDisplayCallback;
            SoundSystem.PlayAudioClipGroup("GUI_CollectReward", 1f);
        }
        
        /// <summary>
        /// Fade example: at 4.825 s the transparency is 1 - (4.825 - 4.65) / 0.35 = 0.5. At 5 s or
        /// later the display is destroyed and the callback runs; a large step such as 100 jumps
        /// straight there, writing a negative transparency just before.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            if(enabled == false)
                return;

            mActivityTime += iDeltaTime;

            mActiveChallengeDisplay.Update(iDeltaTime);

            float fadeoutStarts = ChallengeDisplayTime - NotificationFadeoutTime;
            if (fadeoutStarts < mActivityTime)
            {
                float notificationLifetime = (mActivityTime - fadeoutStarts) / NotificationFadeoutTime;
                mActiveChallengeDisplay.backpalteGroupTransparency = 1f - notificationLifetime;
                mActiveChallengeDisplay.iconTransparency = 1f - notificationLifetime;
                mActiveChallengeDisplay.textTransparency = 1f - notificationLifetime;
            }

            if (mActivityTime >= ChallengeDisplayTime)
            {
                enabled = false;
                mActiveChallengeDisplay.Destroy();
                mActiveChallengeDisplay = null;

                if (OnEndingCallback != null)
                    OnEndingCallback();
            }
        }

        /// <summary>
        /// Horizontally centered in the camera view, 0.11 below the stats bound, at depth -0.4.
        /// </summary>
        public void UpdatePosition(Camera iGuiCamera, float iMinYBound)
        {
            Vector3 center = iGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.0f, 0f));
            mRoot.transform.position = new Vector3(center.x, iMinYBound - 0.11f, -0.4f);
        }

        GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Gui Notification Challenge Root")
            {
                transform = { parent = iRoot.transform }
            };
        }
        /// <summary>
        /// Hides and destroys the display without calling the end callback; the outer Reset clears
        /// the active flag itself.
        /// </summary>
        public void Reset()
        {
            enabled = false;
            if(mActiveChallengeDisplay != null)
            {
                mActiveChallengeDisplay.Destroy();
                mActiveChallengeDisplay = null;
            }
        }
    }

    /// <summary>
    /// Keeps a backplate, icon and shadowed text that are created once and toggled. Each display
    /// counts the number up to the milestone distance during its 4.2 s lifetime.
    /// </summary>
    private class DistanceNotificationObject
    {
        private readonly float mScale;
        /// <summary>
        /// Static, so the curve is loaded by the first instance and shared by later ones.
        /// </summary>
        private static AnimationCurve mIconScaleAnimation;
        private GameObject mBackplate = null;
        private MeshRenderer mBackplateRenderer = null;

        private float mActivityTime = 0f;
        /// <summary>
        /// Starts true so that the constructor's enabled = false passes the equality guard and
        /// really hides the objects; likewise mAlpha starts at -1 and mTextScale at 0 so their
        /// first assignment is applied.
        /// </summary>
        private bool mEnabled = true;
        private float mAlpha = -1f;

        private TextMeshShadow mDescriptionTM = null;
        private GameObject mRoot = null;
        private System.Action OnEndingCallback = null;
        private GameObject mIcon = null;
        private MeshRenderer mIconRenderer = null;

        private float mIconPulseAnimation = 0f;

        /// <summary>
        /// mDisplayedDistance counts up toward mTargetDistance, one step per 0.2 s tick.
        /// </summary>
        private int mTargetDistance = 0;
        private int mDisplayedDistance = 0;
        
        private float mCounterTickTime = 0f;
        private float mTextScale = 0f;

        public DistanceNotificationObject(GameObject iRoot, float iScale, int iLayer)
        {
            if(mIconScaleAnimation == null)
                mIconScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display IconAnimation");



            mScale = iScale;
            mRoot = CreateRoot(iRoot);
            mBackplate = CreateBackplate(mRoot, iLayer, iScale, out mBackplateRenderer);
            mIcon = CreateIcon(mRoot, iLayer, iScale, out mIconRenderer);

            mDescriptionTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionTM.parent = mRoot.transform;
            mDescriptionTM.layer = Layer;
            mDescriptionTM.anchor = TextAnchor.MiddleCenter;
            mDescriptionTM.alignment = TextAlignment.Center;
            // The text offset is scaled with iScale and sits 0.1 in front of the backplate.
            mDescriptionTM.localPosition = new Vector3(0.0991f, 0.0003f, -0.1f) * iScale;

            textScale = 1f;

            enabled = false;
        }

        public Bounds bounds { get { return mBackplateRenderer.bounds; } }
        public Vector3 position { set { mRoot.transform.position = value; } }
        /// <summary>
        /// Hiding also forces alpha to 0, so the next display fades in from transparent.
        /// </summary>
        private bool enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                if (mEnabled == value)
                    return;

                mEnabled = value;

                mBackplate.SetActive(value);
                mDescriptionTM.enable = value;
                mIcon.SetActive(value);
                if (value == false)
                    alpha = 0f;
            }
        }
        /// <summary>
        /// Writes the same value to the text and to the "_Alpha" float of both materials; repeated
        /// equal values are skipped.
        /// </summary>
        private float alpha
        {
            get
            {
                return mAlpha;
            }
            set
            {
                if (mAlpha == value)
                    return;

                mAlpha = value;

                mDescriptionTM.alpha = value;
                mBackplateRenderer.material.SetFloat("_Alpha", value);
                mIconRenderer.material.SetFloat("_Alpha", value);
            }
        }
        /// <summary>
        /// The text is rewritten only when the number changes, e.g. 495 becomes "495m".
        /// </summary>
        private int displayedDistance
        {
            get { return mDisplayedDistance; }
            set
            {
                if (value == mDisplayedDistance)
                    return;
                mDisplayedDistance = value;
                mDescriptionTM.text = value + "m";
            }
        }
        /// <summary>
        /// Multiplied by 0.01, so a textScale of 1.3 gives a local scale of 0.013.
        /// </summary>
        private float textScale
        {
            get { return mTextScale; }
            set
            {
                if (mTextScale == value)
                    return;

                mTextScale = value;

                mDescriptionTM.localScale = Vector3.one * 0.01f *value;
            }
        }
        /// <summary>
        /// The value is clamped to 0..1 and used as the curve time; changes below 0.0001 are
        /// ignored. Icon scale = 0.22 * mScale * curve(value).
        /// </summary>
        private float iconPulseAnimation
        {
            get
            {
                return mIconPulseAnimation;
            }
            set
            {
                float clampedValue = Mathf.Clamp01(value);
                if (Mathf.Abs(clampedValue - mIconPulseAnimation) < 0.0001f)
                    return;
                mIconPulseAnimation = clampedValue;
                mIcon.transform.localScale = Vector3.one *0.22f* mScale * mIconScaleAnimation.Evaluate(clampedValue);
            }
        }

        /// <summary>
        /// Timeline: fade in with the icon pulse over 0–0.35 s, full alpha until 3.85 s, then fade
        /// out until 4.2 s. For example, at 4.025 s alpha is 1 - (4.025 - 3.85) / 0.35 = 0.5.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            if(enabled == false)
                return;

            mActivityTime += iDeltaTime;

            if (mActivityTime < NotificationFadeoutTime)
            {
                float animationTime = mActivityTime / NotificationFadeoutTime;
                alpha = animationTime;
                iconPulseAnimation = animationTime;
            }
            else if(DistanceMilestoneDisplayTime - NotificationFadeoutTime < mActivityTime)
            {
                float animationTime = (mActivityTime - (DistanceMilestoneDisplayTime - NotificationFadeoutTime)) / NotificationFadeoutTime;
                alpha = 1f - animationTime;
            }
            else
            {
                alpha = 1f;
            }

            // The tick time accumulates and resets to 0 once it exceeds 0.2 s, so the five steps
            // from Display take a little over 1 s. The last step pops the text to 1.3.
            if(mTargetDistance > displayedDistance)
            {
                mCounterTickTime += iDeltaTime;
                if(mCounterTickTime > 0.2f)
                {
                    mCounterTickTime = 0f;
                    displayedDistance++;

                    if(mTargetDistance == displayedDistance)
                    {
                        textScale = 1.3f;
                    }
                }
            }

            // A lerp with t = deltaTime closes that share of the gap each frame, so the pop decays
            // roughly like e^-t: about 37% of the extra 0.3 remains after one second.
            textScale = Mathf.Lerp(textScale, 1f, iDeltaTime * 1f);

            if (mActivityTime >= DistanceMilestoneDisplayTime)
            {
                enabled = false;
                if (OnEndingCallback != null)
                    OnEndingCallback();
            }
        }

        /// <summary>
        /// Puts the backplate's top edge a margin below the stats bound: y = minY - half height -
        /// 0.035 * mScale. Example: minY 0.5, half height 0.04, scale 1 gives 0.425. The icon's
        /// local position is also set on each call.
        /// </summary>
        public void UpdatePosition(Camera iGuiCamera, float iMinYBound)
        {
            const float standardMargin = 0.035f;
            float actualMargin = standardMargin * mScale;

            Vector3 center = iGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.0f, 0f));
            position = new Vector3(center.x, iMinYBound - bounds.extents.y - actualMargin, -0.4f);
            
            mIcon.transform.localPosition = new Vector3(- 0.14f, 0f, -0.1f);
        }

        /// <summary>
        /// Starts 5 below the target so the counter runs up, e.g. 500 shows "495m" and then counts
        /// to 500. Resetting textScale discards any pop left over from the previous display.
        /// </summary>
        public void Display(DistanceNotification iDistanceNotification, System.Action OnEndDisplayCallback)
        {
            enabled = true;
            mActivityTime = 0f;
            textScale = 1f;
            mTargetDistance = iDistanceNotification.distance;
            displayedDistance = iDistanceNotification.distance - 5;
            OnEndingCallback = OnEndDisplayCallback;
        }

        /// <summary>
        /// Only hides the visuals; the end callback is not called.
        /// </summary>
        public void Reset()
        {
            enabled = false;
        }

        /// <summary>
        /// Builds a textured plane, sets its layer and parent, multiplies its local scale by 0.155
        /// * iScale and returns its renderer through the out parameter for bounds and alpha.
        /// </summary>
        GameObject CreateBackplate(GameObject iRoot, int iLayer, float iScale, out MeshRenderer outBackplateRenderer)
        {
            GameObject result = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Distance Display Backpalte", ResourceUtils.MaterialType.GuiAlpha, "Meter Notification Backplate");

            result.layer = iLayer;

            result.transform.parent = iRoot.transform;
            result.transform.localScale *= 0.155f * iScale;

            outBackplateRenderer = result.GetComponent<MeshRenderer>();

            return result;
        }
        /// <summary>
        /// Built the same way at 0.22 * iScale; iconPulseAnimation later overwrites this scale.
        /// </summary>
        GameObject CreateIcon(GameObject iRoot, int iLayer, float iScale, out MeshRenderer outBackplateRenderer)
        {
            GameObject result = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Challange Display/Distance Display Icon", ResourceUtils.MaterialType.GuiAlpha, "Meter Notification Icon");

            result.layer = iLayer;

            result.transform.parent = iRoot.transform;
            result.transform.localScale *= 0.22f * iScale;

            outBackplateRenderer = result.GetComponent<MeshRenderer>();
            return result;
        }
        GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Gui Notification Dustance Root")
            {
                transform = { parent = iRoot.transform }
            };
        }
    }

    /// <summary>
    /// Shows a backplate with the session's destroyed-obstacle count, read from the run stats every
    /// frame. Each change restarts the 2 s timer with a text pop, so the display stays up while
    /// obstacles keep being destroyed.
    /// </summary>
    private class DestructionNotificationObject
    {
        private readonly float mScale;
        private static AnimationCurve mIconScaleAnimation;
        private GameObject mBackplate = null;
        private MeshRenderer mBackplateRenderer = null;

        private float mActivityTime = 0f;
        /// <summary>
        /// Starts true and mAlpha at -1 for the same reason as in the distance display: the
        /// constructor's first assignments must pass the equality guards.
        /// </summary>
        private bool mEnabled = true;
        private float mAlpha = -1f;

        private TextMeshShadow mDescriptionTM = null;
        private GameObject mRoot = null;
        private System.Action OnEndingCallback = null;

        private int mDisplayedDestruction = 0;

        private float mTextScale = 0f;

        public DestructionNotificationObject(GameObject iRoot, float iScale, int iLayer)
        {
            mRoot = CreateRoot(iRoot);
            mBackplate = CreateBackplate(mRoot, iLayer, iScale, out mBackplateRenderer);

            mDescriptionTM = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mDescriptionTM.parent = mRoot.transform;
            mDescriptionTM.layer = Layer;
            mDescriptionTM.anchor = TextAnchor.MiddleCenter;
            mDescriptionTM.alignment = TextAlignment.Center;
            mDescriptionTM.localPosition = new Vector3(0.0864f, 0.0012f, -0.1f);

            textScale = 1f;

            enabled = false;
        }

        public Bounds bounds { get { return mBackplateRenderer.bounds; } }
        public Vector3 position { set { mRoot.transform.position = value; } }
        /// <summary>
        /// The public getter lets the outer class drop duplicate requests; only this class can set
        /// it.
        /// </summary>
        public bool enabled
        {
            get
            {
                return mEnabled;
            }
            private set
            {
                if (mEnabled == value)
                    return;

                mEnabled = value;

                mBackplate.SetActive(value);
                mDescriptionTM.enable = value;
                if (value == false)
                    alpha = 0f;
            }
        }
        private float alpha
        {
            get
            {
                return mAlpha;
            }
            set
            {
                if (mAlpha == value)
                    return;

                mAlpha = value;

                mDescriptionTM.alpha = value;
                mBackplateRenderer.material.SetFloat("_Alpha", value);
            }
        }
        /// <summary>
        /// Any change restarts the timer and pops the text to 1.5. Update computes alpha before
        /// reading the stats, so the restart shows on the next frame as a new fade-in from near 0.
        /// </summary>
        private int displayedDestruction
        {
            get { return mDisplayedDestruction; }
            set
            {
                if (value == mDisplayedDestruction)
                    return;
                mDisplayedDestruction = value;

                mDescriptionTM.text = value.ToString();

                //restart animation
                mActivityTime = 0f;
                textScale = 1.5f;
            }
        }
        private float textScale
        {
            get { return mTextScale; }
            set
            {
                if (mTextScale == value)
                    return;

                mTextScale = value;

                mDescriptionTM.localScale = Vector3.one *0.01f* value;
            }
        }
        
        /// <summary>
        /// Timeline: fade in over 0–0.35 s, full alpha until 1.65 s, fade out until 2.0 s; e.g. at
        /// 1.825 s alpha is 0.5.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            if(enabled == false)
                return;

            mActivityTime += iDeltaTime;

            if (mActivityTime < NotificationFadeoutTime)
            {
                float animationTime = mActivityTime / NotificationFadeoutTime;
                alpha = animationTime;
            }
            else if(DestructionDisplayTime - NotificationFadeoutTime < mActivityTime)
            {
                float animationTime = (mActivityTime - (DestructionDisplayTime - NotificationFadeoutTime)) / NotificationFadeoutTime;
                alpha = 1f - animationTime;
            }
            else
            {
                alpha = 1f;
            }

            // mDisplayedDestruction is kept between displays, so the first frame restarts the
            // timer only when the count differs from the last shown value.
            displayedDestruction = CommonObjects.runnerController.sessionStats.destroyedObstacles;

            textScale = Mathf.Lerp(textScale, 1f, iDeltaTime * 1f);

            if (mActivityTime >= DestructionDisplayTime)
            {
                enabled = false;
                if (OnEndingCallback != null)
                    OnEndingCallback();
            }
        }

        /// <summary>
        /// Same placement as the distance display: the backplate's top sits a margin below the
        /// stats bound, with the margin taken from mScale.
        /// </summary>
        public void UpdatePosition(Camera iGuiCamera, float iMinYBound)
        {
            const float standardMargin = 0.035f;
            float actualMargin = standardMargin * mScale;

            Vector3 center = iGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.0f, 0f));
            position = new Vector3(center.x, iMinYBound - bounds.extents.y - actualMargin, -0.4f);
        }

        /// <summary>
        /// Carries no payload; the count comes from the stats in Update.
        /// </summary>
        public void Display(System.Action OnEndDisplayCallback)
        {
            enabled = true;
            mActivityTime = 0f;
            textScale = 1f;
            OnEndingCallback = OnEndDisplayCallback;
        }

        public void Reset()
        {
            enabled = false;
        }

        /// <summary>
        /// Same construction as the distance backplate, scaled by 0.22 * iScale.
        /// </summary>
        GameObject CreateBackplate(GameObject iRoot, int iLayer, float iScale, out MeshRenderer outBackplateRenderer)
        {
            GameObject result = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Event Gui/DestroyIndicatorBackplate", ResourceUtils.MaterialType.GuiAlpha, "Destruction Notification Backplate");

            result.layer = iLayer;

            result.transform.parent = iRoot.transform;
            result.transform.localScale *= 0.22f * iScale;

            outBackplateRenderer = result.GetComponent<MeshRenderer>();

            return result;
        }
        
        GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Gui Notification Destruction Root")
            {
                transform = { parent = iRoot.transform }
            };
        }
    }

    /// <summary>
    /// Shows one GuiPriceIcon per reward in a centered row. Each icon starts 0.4 s after the
    /// previous one and animates for 3 s through three loaded curves, and the display ends once the
    /// last icon finishes.
    /// </summary>
    private class RewardsNotificationObject
    {
        const float RewardIconScale = 0.24f;
        const float AdditionalElementTimeOffset = 0.4f;
        const float IndividualAnimationDuration = 3.0f;

        GameObject mRoot = null;
        private float mScale;
        private int mLayer;
        /// <summary>
        /// Non-null only while the display is enabled; the enabled setter destroys and clears it.
        /// </summary>
        private GuiPriceIcon[] mActiveElements = null;
        private bool mEnabled = false;
        private float mActivityTime = 0f;
        private System.Action OnEndingCallback = null;
        /// <summary>
        /// The last bound passed to UpdatePosition, used only when Display lays out the icons.
        /// </summary>
        private float mStatusMinYBound = 0f;
        private AnimationCurve mScaleInAnimation;
        private AnimationCurve mScaleYAnimation;
        private AnimationCurve mTransparencyAnimation;
        private CastleManager.PriceConstructor[] mDisplayedRewards;


        public RewardsNotificationObject(GameObject iRoot, float iScale, int iLayer)
        {
            mRoot = CreateRoot(iRoot);
            mScale = iScale;
            mLayer = iLayer;

            mScaleInAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_ScaleIn");
            mTransparencyAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_Transparency");
            mScaleYAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/Notification_Reward_ScaleY");
        }

        /// <summary>
        /// Starts false, so a Reset before any Display hits the equality guard and never iterates a
        /// null array.
        /// </summary>
        public bool enabled
        {
            get
            {
                return mEnabled;
            }
            private set
            {
                if (mEnabled == value)
                    return;

                mEnabled = value;
                if(value == false)
                {
                    foreach(GuiPriceIcon element in mActiveElements)
                        element.Destroy();

                    mActiveElements = null;
                }
            }
        }

        /// <summary>
        /// Example with 3 icons at t = 1.0: icon 0 is at progress 1/3, icon 1 at 0.6/3 = 0.2 and
        /// icon 2 at 0.2/3 ≈ 0.067. Icons that have not started yet are held at progress 0 by the
        /// clamp.
        /// </summary>
        public void Update(float iDeltaTime)
        {
            if (enabled == false)
                return;

            mActivityTime += iDeltaTime;
            
            for(int i = 0; i < mActiveElements.Length; i++)
            {
                float individualElementTime = mActivityTime - (AdditionalElementTimeOffset * i);
                float animationProgress = Mathf.Clamp01(individualElementTime / IndividualAnimationDuration);

                mActiveElements[i].scale = new Vector3(1f, mScaleYAnimation.Evaluate(animationProgress), 1f) * mScaleInAnimation.Evaluate(animationProgress);

                float transparency = mTransparencyAnimation.Evaluate(animationProgress);
                // The sound plays on the frame an icon's transparency leaves exactly 0, i.e. when
                // its curve first returns a positive value.
                bool becameVisible = mActiveElements[i].transparency == 0f && transparency > 0f;
                if (becameVisible)
                    SoundSystem.PlayAudioClip("menu-progress-fill1", 1f);
                mActiveElements[i].transparency = transparency;
                //passing on the update:
                mActiveElements[i].Update(iDeltaTime);
            }

            // The display ends at 3 + 0.4 * (n - 1) s, e.g. 3.8 s for 3 icons. Disabling destroys
            // the icons before the callback runs.
            if (mActivityTime >= IndividualAnimationDuration + AdditionalElementTimeOffset * (mActiveElements.Length - 1))
            {
                enabled = false;
                if (OnEndingCallback != null)
                    OnEndingCallback();
            }
        }

        /// <summary>
        /// Only stores the bound: icons already shown don't move, and this root is not positioned
        /// here.
        /// </summary>
        public void UpdatePosition(Camera iGuiCamera, float iStatsMinYBound)
        {
            mStatusMinYBound = iStatsMinYBound;
        }

        public void Reset()
        {
            enabled = false;
        }


        

        /// <summary>
        /// Keeps the array for later same-reward checks, builds the icons and lays them out using
        /// the stored bound.
        /// </summary>
        public void Display(CastleManager.PriceConstructor[] iRewards, System.Action OnEndDisplayCallback)
        {
            enabled = true;
            mActivityTime = 0f;
            OnEndingCallback = OnEndDisplayCallback;
            mDisplayedRewards = iRewards;
            mActiveElements = iRewards.Select(_resource => new GuiPriceIcon(mRoot, _resource.resourceType, _resource.value, RewardIconScale, true)).ToArray();
            UpdateElementsPosition(mActiveElements);
        }

        /// <summary>
        /// True only while a non-empty set is showing, the list lengths match and every incoming
        /// type occurs in the shown set. Types are checked in one direction only, so [A, A] matches
        /// a shown [A, B].
        /// </summary>
        public bool CheckIfTheSameReward(CastleManager.PriceConstructor[] iRewardList)
        {
            if (enabled == false)
                return false;

            if (mDisplayedRewards == null || mDisplayedRewards.Length == 0)
                return false;

            if (iRewardList.Length != mDisplayedRewards.Length)
                return false;

            foreach(CastleManager.PriceConstructor _reward in iRewardList)
            {
                if (mDisplayedRewards.Any(_item => _item.resourceType == _reward.resourceType) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each incoming reward adds its value to the first icon of its type and pulses it; types
        /// without an icon are ignored. mDisplayedRewards keeps the original values.
        /// </summary>
        public void AddRewardCounter(CastleManager.PriceConstructor[] iRewardList)
        {
            foreach(CastleManager.PriceConstructor _reward in iRewardList)
            {
                GuiPriceIcon _element = mActiveElements.FirstOrDefault(_element => _element.resource == _reward.resourceType);

                if (_element != null)
                {
                    _element.displayedUnformatedValue += _reward.value;
                    _element.AnimateValuePulsation();
                }
            }

            // Within the first 0.5 s the timer moves back 0.3 s, which delays every icon and the
            // end: e.g. 0.2 becomes -0.1, where the clamp holds progress at 0. Repeated additions
            // can push it back further.
            if (mActivityTime < 0.5f) //quick fix
                mActivityTime -= 0.3f;
        }

        /// <summary>
        /// Uses the first icon's bounds for every icon. Width = n * w + 0.05 * (n - 1), and the
        /// first center is -width / 2 + w / 2, so the row is centered on x = 0. Example: w = 0.1, n
        /// = 3 gives width 0.4 and centers -0.15, 0, 0.15.
        /// </summary>
        private void UpdateElementsPosition(GuiPriceIcon[] iElements)
        {
            if (iElements == null || iElements.Length==0)
                return;

            float totalWidth = 0f;
            Bounds elementsBounds = iElements[0].bounds;

            // For a single icon this gives the same width the loop would.
            if (iElements.Length==1)
            {
                totalWidth = elementsBounds.size.x;
            }
            else
            {
                for(int i=0; i<iElements.Length; i++)
                {
                    totalWidth += elementsBounds.size.x;

                    if (i < iElements.Length - 1)
                        totalWidth += 0.05f;
                }
            }

            float rightOffSet = -totalWidth*0.5f + elementsBounds.extents.x;

            for(int i=0; i<iElements.Length; i++)
            {
                // Icon tops line up with the stored bound: y = bound - half height, at depth -0.1.
                iElements[i].position = new Vector3(rightOffSet, mStatusMinYBound - elementsBounds.extents.y, -0.1f);

                rightOffSet += elementsBounds.size.x + 0.05f;
            }
        }

        GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Gui Notification Rewards Root")
            {
                transform = { parent = iRoot.transform }
            };
        }
    }

    #endregion
    #region Notification Types

    /// <summary>
    /// Queued payload with the milestone distance and a preformatted string of the distance
    /// followed by "m".
    /// </summary>
    private class DistanceNotification
    {
        public readonly int distance;
        public DistanceNotification(int iDistance)
        {
            distance = iDistance;
            disntanceString = iDistance.ToString() + "m";
        }

        public string disntanceString { get; set; }
    }
    
    /// <summary>
    /// Carries no data; only its type matters, both for dispatch and for the duplicate check.
    /// </summary>
    private class DestructionNotification
    {
        public DestructionNotification()  {}
    }

    #endregion
}
