using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

/// <summary>
/// Kept across scene loads, so the countdown to the next interstitial survives them.
/// </summary>
public class InitializeADS : MonoBehaviour
{
    public static InitializeADS globalInit;
    public string appKey;
    public float adCountDownTime;

    public bool isReadyForShowAd
    {
        get { return adCountDownTime <= 0 && AdNetwork.IsInterstitialReady(); }
    }

    void Awake()
    {
        globalInit = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        AdNetwork.Initialize(appKey);
    }

    void Update()
    {
        if (adCountDownTime > 0)
        {
            adCountDownTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// When the interstitial closes, a restart reloads the level and a next level loads the next one.
    /// </summary>
    public void showInterstitialAd(bool isRestart)
    {
        AdNetwork.ShowInterstitial(() =>
        {
            if (isRestart)
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
            else
            {
                LoadAsync.GlobalAsync.TriggerManually();
            }
        });
    }

    // Wired in the scene to the remove-ads button's onPurchaseComplete.
    public void RemoveAds(Product product)
    {
        PlayerPrefs.SetString("freeads", "true");
    }
}
