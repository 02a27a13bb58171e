/*
 * Shows a rewarded video ad and grants the prize the caller picked once the ad plays to the end.
 * ShowAd checks that an ad is ready, stores the prize, mutes audio and raises an input blocker
 * before showing the ad. OnVideoCallback then pays the stored prize only for a finished view,
 * restores audio, refreshes the shop's ad state and clears the blocker half a second later. Awake
 * must have run on the kept instance so that ads are initialized.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using CodeStage.AntiCheat.ObscuredTypes;

public class UnityAdsManager : MonoBehaviour
{
    [HideInInspector]
    public static UnityAdsManager Instance = null;

    private string gameID = string.Empty;
    /// <summary>
    /// Static, so the first instance to wake stays alive and any later copy destroys its own
    /// GameObject.
    /// </summary>
    private static bool _instantiated = false;

    public enum Prize { Coin, Cash, Fuel, Repair }
    /// <summary>
    /// ShowAd sets this and the callback reads it, so it holds only the most recent request.
    /// </summary>
    private Prize adPrize;

    void Awake()
    {
        if (_instantiated)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instantiated = true;
            Instance = this;

            gameID = "YOUR_UNITY_ADS_GAME_ID";

            if (Advertisement.isSupported)
            {
                // The false argument turns off test mode.
                Advertisement.Initialize(gameID, false);
            }
            else
            {
                Debug.Log("Unity Ads: platform not supported");
            }
        }
    }

    public void ShowAd(Prize prize)
    {
        // Closes any open popup first, so the no-ads notice or the ad does not appear on top of
        // it.
        GameManager.Instance.guiElements.customPopup.ForceClosePopup();

        if (!CheckAdReady())
        {
            GameManager.Instance.guiElements.customPopup.Init(() => { GameManager.Instance.guiElements.customPopup.FadeOut(); },
                LanguageManager.Instance.GetLocalizedString("ok"), LanguageManager.Instance.GetLocalizedString("pr_shop_noads"), false);
            return;
        }

        // Stored only after the readiness check, so a failed attempt leaves the previous prize in
        // place.
        adPrize = prize;

        // Turn off music
        AkSoundEngine.PostEvent("master_off", GameManager.Instance.gameObject);

        // Enable input blocker
        GameManager.Instance.guiElements.inputBlocker.SetActive(true);

        ShowOptions options = new ShowOptions();
        options.resultCallback = OnVideoCallback;
        Advertisement.Show("rewardedVideoZone", options);
    }

    public void OnVideoCallback(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            // Lifetime count of completed ads, read and rewritten in one step.
            ObscuredPrefs.SetInt("log_adsAbsolute", ObscuredPrefs.GetInt("log_adsAbsolute") + 1);
            FacebookManager.Instance.LogVideoAd();

            switch (adPrize)
            {
                case Prize.Cash:
                    GetCash();
                    break;
                case Prize.Coin:
                    GetCoin();
                    break;
                case Prize.Fuel:
                    GetFuel();
                    break;
            }
        }

        // Play music
        AkSoundEngine.PostEvent("master_on", GameManager.Instance.gameObject);
        GameManager.Instance.guiElements.shopView.CheckAd();
        // Invoked by method name after 0.5 seconds, so renaming DisableBlocker breaks this call
        // without a compile error.
        Invoke("DisableBlocker", 0.5f);
    }

    public bool CheckAdReady()
    {
        return Advertisement.IsReady("rewardedVideoZone");
    }

    private void DisableBlocker()
    {
        GameManager.Instance.guiElements.inputBlocker.SetActive(false);
    }

    #region Video Prizes

    private void GetCoin()
    {
        // Update coins
        ObscuredPrefs.SetInt("user_coins", ObscuredPrefs.GetInt("user_coins") + 50);
        // The same 50 is added to the spendable balance and to a lifetime total.
        ObscuredPrefs.SetInt("log_coinsAbsolute", ObscuredPrefs.GetInt("log_coinsAbsolute") + 50);
        GameManager.Instance.guiElements.topBar.RefreshCoins();

        // GA
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Coin", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }

    private void GetCash()
    {
        // Update cash
        ObscuredPrefs.SetInt("user_cash", ObscuredPrefs.GetInt("user_cash") + 1);
        ObscuredPrefs.SetInt("log_cashAbsolute", ObscuredPrefs.GetInt("log_cashAbsolute") + 1);
        // Each ad pays 1 cash, which is also recorded as a local transaction of that amount.
        BackendManager.Instance.GenerateLocalTransaction(1);
        GameManager.Instance.guiElements.topBar.RefreshCash();

        // GA
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Cash", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }

    private void GetFuel()
    {
        AkSoundEngine.PostEvent("fuel_play", GameManager.Instance.gameObject);
        FuelManager.Instance.DoRefillOne();
        GoogleAnalyticsV4.instance.LogEvent("Video Ads", "Fuel", GameManager.Instance.GetPlayerLevel().ToString(), 0);
    }

    #endregion
}
