// Stand-in for Google Mobile Ads: an interstitial that loads at once, shows (printing that it did)
// and stays on screen until the player closes it, which raises AdClosed.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        /// <summary>The ad on screen, if any.</summary>
        public static InterstitialAd Showing;

        private bool _loaded;

        public event EventHandler<EventArgs> AdClosed;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request) => _loaded = true;

        public bool IsLoaded() => _loaded;

        public void Show()
        {
            _loaded = false;
            Showing = this;
            Console.WriteLine("[Ads] interstitial shown");
        }

        /// <summary>The player closes the ad.</summary>
        public void Close()
        {
            Showing = null;
            AdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() => _loaded = false;
    }
}
