// Plain stand-in for the ad network: a rewarded video is there or not (setVideoAvailable);
// a video shown is watched to its end; interstitials are only printed.
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour {
    public const int videoCoins = 20;
    bool available;

    public bool videoAvailable() {
        return available;
    }

    // the stand-in's own: the network has a video or not
    public void setVideoAvailable(bool value) {
        if (value != available) {
            available = value;
            NotificationCenter.DefaultCenter.PostNotification(this, "OnVideoUpdated");
        }
    }

    public void showVideo(int kind) {
        Console.WriteLine("[ads] video " + kind + " watched");
        if (kind == 0) {
            PlayerPrefs.SetInt("zombieCoins", PlayerPrefs.GetInt("zombieCoins", Constants.defaultCoins) + videoCoins);
            PlayerPrefs.Save();
            NotificationCenter.DefaultCenter.PostNotification(this, "OnCoinsUpdated");
        } else {
            NotificationCenter.DefaultCenter.PostNotification(this, "OnLivesUpdated");
        }
    }

    public void prepareInterstitial() {
        Console.WriteLine("[ads] interstitial prepared");
    }

    public void showInterstitial() {
        Console.WriteLine("[ads] interstitial shown");
    }

    public int getAdsInterval() {
        return 3;
    }
}
