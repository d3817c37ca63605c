/*
 * Creates a single persistent GlobalManager from a Resources prefab on first access. That first
 * access also starts the Heyzap ad SDK and prefetches video and rewarded ads. On Start it caps the
 * frame rate at 60 and signs in the local Social user, logging whether that worked.
 */
using UnityEngine;

public class GlobalManager : MonoBehaviour {

    static private GlobalManager instance;
    static public Canvas canvas;

    private enum Scenes
    {
        MainScene = 0,
        CharSelectionScene,
        RouletteScene
    }

    public GlobalManager()
    {

    }
    
    public static GlobalManager GetInstance()
    {
        if (!instance)
        {
            Heyzap.HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", Heyzap.HeyzapAds.FLAG_NO_OPTIONS);

            Debug.Log("creating singleton instance____________++++++");
            instance = Instantiate(Resources.Load("GlobalManager", typeof(GlobalManager))) as GlobalManager;
            // Keeps the instance across scene loads, so later calls return the same object and its
            // Purchaser.
            DontDestroyOnLoad(instance);

            Heyzap.HZVideoAd.Fetch();
            Heyzap.HZIncentivizedAd.Fetch();
        }
        return instance;
    }
	
	// Use this for initialization
	void Start () {
        Debug.Log("GlobalManager START");
        Application.targetFrameRate = 60;
        UnityEngine.SocialPlatforms.ILocalUser localUser = Social.localUser;
        
        
        localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                Debug.Log("Authentication successful");
            }
            else
            {
                Debug.Log("Authentication failed");
            }
        });
    }
}
