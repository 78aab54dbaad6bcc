using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A die whose faces are the indices of the given weights; each face comes up with the chance of
/// its weight in the total. Weights 25, 25, 50 give 0 and 1 a quarter of the rolls each and 2 half.
/// </summary>
public class LoadedDie
{
    private readonly int[] mWeights;
    private readonly int mTotalWeight;

    public LoadedDie(IEnumerable<int> iWeights)
    {
        mWeights = iWeights.ToArray();
        mTotalWeight = mWeights.Sum();
    }

    public int NextValue()
    {
        int lRoll = UnityEngine.Random.Range(0, mTotalWeight);
        for (int i = 0; i < mWeights.Length; i++)
        {
            if (lRoll < mWeights[i])
            {
                return i;
            }
            lRoll -= mWeights[i];
        }
        return mWeights.Length - 1;
    }
}
