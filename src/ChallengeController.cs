/*
 * Keeps the profile's three active challenges. During a run, CheckCompletionDurringSession tests
 * the unfinished ones and raises ChallengeCompletedDuringSession for each one that is met. At run
 * end, CheckCompletionOnSessionEnd counts the run and tests again. ProcessCompletedChallenges
 * swaps each completed challenge for a random one of an unused category and grants a key, and
 * SaveChallengesProgression commits cumulative progress; ForceComplete calls these in that order.
 * All state lives in ProfileManager.profile.challenges, not in this object.
 */
using System;
using System.Linq;
using UnityEngine;

public class ChallengeController
{
	public delegate void ChallengeCompletedDuringSessionHandler(Challenge iChallenge);

	private const int NumberOfChallenges = 3;

	/// <summary>
	/// Reads and writes the active profile's array directly, so any change here is a change to the
	/// profile.
	/// </summary>
	public Challenge[] activeChallenges
	{
		get
		{
			return ProfileManager.profile.challenges;
		}
		private set
		{
			ProfileManager.profile.challenges = value;
		}
	}

	public event ChallengeCompletedDuringSessionHandler ChallengeCompletedDuringSession;

	public void CheckCompletionDurringSession(SessionStats iSessionStats)
	{
		foreach (Challenge challenge in activeChallenges)
		{
			if (!challenge.completed)
			{
				if (challenge.CheckCompletion(iSessionStats, Challenge.ComplitionCheckType.DuringSession) && this.ChallengeCompletedDuringSession != null)
				{
					this.ChallengeCompletedDuringSession(challenge);
				}
			}
		}
	}

	/// <summary>
	/// runSessions rises for every entry, completed or not, which is what lets isCanBeSkipped turn
	/// true after three runs; the completion result is not used here.
	/// </summary>
	public void CheckCompletionOnSessionEnd(SessionStats iSessionStats)
	{
		foreach (Challenge challenge in activeChallenges)
		{
			challenge.runSessions++;
			if (!challenge.completed)
			{
				challenge.CheckCompletion(iSessionStats, Challenge.ComplitionCheckType.OnSessionEnd);
			}
		}
	}

	/// <summary>
	/// Returns true if it repaired anything. A null array gets three new random challenges, a wrong
	/// length is resized to three, and each null slot is refilled with a challenge of a category
	/// not already present.
	/// </summary>
	public bool ValidateChallenges()
	{
		bool result = false;
		if (activeChallenges == null)
		{
			Challenge[] array = new Challenge[NumberOfChallenges];
			for (int i = 0; i < NumberOfChallenges; i++)
			{
				array[i] = CreateRandomDistinctChallenge(activeChallenges);
			}
			activeChallenges = array;
			result = true;
		}
		if (activeChallenges.Length != NumberOfChallenges)
		{
			// Resizes the profile field itself because a property cannot be passed by ref; any
			// added slots are null and are filled by the loop below.
			Array.Resize(ref ProfileManager.profile.challenges, NumberOfChallenges);
			result = true;
		}
		for (int j = 0; j < NumberOfChallenges; j++)
		{
			if (activeChallenges[j] == null)
			{
				activeChallenges[j] = CreateRandomDistinctChallenge(activeChallenges);
				result = true;
			}
		}
		return result;
	}

	public void ForceComplete(int iIndex)
	{
		activeChallenges[iIndex].completed = true;
		ProcessCompletedChallenges();
		SaveChallengesProgression();
	}

	public void ProcessCompletedChallenges()
	{
		for (int i = 0; i < activeChallenges.Length; i++)
		{
			if (activeChallenges[i].completed)
			{
				// The completed entry is still in the array while the replacement is drawn, so the
				// new category also differs from the one it replaces.
				activeChallenges[i] = CreateRandomDistinctChallenge(activeChallenges);
				RewardKey();
			}
		}
	}

	/// <summary>
	/// Only cumulative challenges commit progress; per-run ones restart from the session stats
	/// alone.
	/// </summary>
	public void SaveChallengesProgression()
	{
		foreach (Challenge challenge in activeChallenges)
		{
			if (challenge.isShouldSaveAccumulatedValue)
			{
				challenge.SaveSessionValues();
			}
		}
	}

	/// <summary>
	/// Writes a fixed starter set, each with target 1 and each in a different category, into the
	/// given profile rather than the active one.
	/// </summary>
	public static void CreateTutorialChallenges(PlayerProfile iSelectedProfile)
	{
		iSelectedProfile.challenges = new Challenge[3]
		{
			new EnableMutationChallenge(1),
			new DestroyObstacelsInARun(1),
			new CatchIgorChallenge(1)
		};
	}

	private Challenge CreateRandomChallenge()
	{
		// Unity's integer Range excludes its maximum, so this picks 0 to 12; case 0, for example,
		// yields 300, 400 or 500 coins.
		switch (UnityEngine.Random.Range(0, 13))
		{
		case 0:
			return new CollectCoinsInARunChallenge(UnityEngine.Random.Range(3, 6) * 100);
		case 1:
			return new CollectCoinsChallenge(UnityEngine.Random.Range(3, 5) * 500);
		case 2:
			return new RunDistanceChallenge(UnityEngine.Random.Range(5, 10) * 500);
		case 3:
			return new RunDistanceInARunChallenge(UnityEngine.Random.Range(5, 20) * 100);
		case 4:
			return new DestroyObstacels(UnityEngine.Random.Range(30, 50));
		case 5:
			return new DestroyObstacelsInARun(UnityEngine.Random.Range(8, 15));
		case 6:
			return new CatchIgorChallenge(UnityEngine.Random.Range(2, 5));
		case 7:
			return new CrushCarsChallenge(UnityEngine.Random.Range(5, 10));
		case 8:
			return new BounceOffCarsChallenge(UnityEngine.Random.Range(3, 6));
		case 9:
			return new CollectPickUpsChallenge(UnityEngine.Random.Range(5, 10));
		case 10:
			return new CollectGemsChallenge(UnityEngine.Random.Range(2, 5));
		case 11:
			return new EnableMutationChallenge(UnityEngine.Random.Range(3, 6));
		case 12:
			return new CollectResourcesChallenge(UnityEngine.Random.Range(2, 4) * 10);
		default:
			return null;
		}
	}

	private Challenge CreateRandomDistinctChallenge(Challenge[] iChallenges)
	{
		if (iChallenges == null || iChallenges.Length == 0)
		{
			return CreateRandomChallenge();
		}
		Challenge _selectedChallenge;
		do
		{
			_selectedChallenge = CreateRandomChallenge();
		}
		while (iChallenges.FirstOrDefault(_item => _item != null && _item.category == _selectedChallenge.category) != null);
		return _selectedChallenge;
	}

	private void RewardKey()
	{
		ProfileManager.profile.keys++;
		AnalyticsManager.RecordResource(AnalyticsManager.FlowType.Source, Resource.Keys, 1, "Challenge", "Completion");
	}

	/// <summary>
	/// Replaces the slot without granting a key, then saves progression and the whole profile.
	/// </summary>
	public void SkipChallenge(int iIndex)
	{
		activeChallenges[iIndex] = CreateRandomDistinctChallenge(activeChallenges);
		SaveChallengesProgression();
		ProfileManager.SaveActiveProfile();
	}
}
