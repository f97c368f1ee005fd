// Stand-in for the ad service (not the service itself): reports each interstitial it is asked
// for and shows nothing.
using UnityEngine;

public class AdmobAds : MonoBehaviour
{
    public static AdmobAds instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ShowInterstitial()
    {
        PlayMode.Report("[ad] interstitial");
    }
}
