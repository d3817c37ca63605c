// Heyzap ad SDK stand-in (no ad service here): shows no ads, each call prints a log line.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;
        public static void Start(string publisherId, int flags) => Debug.Log("ads stand-in started");
    }

    public static class HZVideoAd { public static void Fetch() => Debug.Log("ads stand-in: video ad fetched"); }
    public static class HZIncentivizedAd { public static void Fetch() => Debug.Log("ads stand-in: incentivized ad fetched"); }
}
