/*
 * Holds Main's encoded server address tables, promo splash prefetching, the game-wide switch and
 * state enums, and the code that keeps fixed world features such as the embassy, league dock,
 * museum, crown dock and forest map expansions present and at their configured positions.
 * GetPromoSplashes collects splash URLs and sizes from the game config, removes duplicates, hands
 * them to PromoSplashManager, and then applies the event_loc download permission.
 * AddNewFeatureObjectsCheck chooses its work from the current play state. At peaceful home it
 * writes new or moved entities into the saved model through InsertEntity or UpdateEntity. When
 * attacking, visiting, replaying or in a friendly battle it only adds them to the running
 * simulation. Map expansion then builds forest borders with FillInExpansions and AddForest and
 * tidies them with RemoveOverlappingForests, gated on a staged stat counter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using UnityEngine;

using Debug = UnityEngine.Debug;
using Screen = UnityEngine.Screen;
using Time = UnityEngine.Time;

/// <summary>
/// Sets the library GC divisor as soon as it is constructed and sets it back when disposed, so it
/// is meant to be used in a using statement. For example, new SetLibGCDivisorScope(4, 2) applies 4
/// at once and 2 on Dispose. A restoreValue of 0 or less leaves 4 in place after the scope ends. A
/// default-constructed instance changes nothing and also restores nothing.
/// </summary>
public struct SetLibGCDivisorScope : IDisposable
{
	/// <summary>
	/// The divisor written back on Dispose. It is checked there, and only values above zero are
	/// applied.
	/// </summary>
	private int restoreValue;
	
	/// <summary>
	/// The new value is applied inside the constructor, before the using block body runs. The
	/// restore value is only stored here and is not used until Dispose.
	/// </summary>
	public SetLibGCDivisorScope(int newValue, int restoreValue)
	{
		Main.SetLibGCDivisor(newValue);
		this.restoreValue = restoreValue;
	}
	
	public void Dispose()
	{
		// A zero or negative restoreValue means no restore is done, so the divisor set in the
		// constructor stays in effect.
		if (restoreValue > 0)
		{
			Main.SetLibGCDivisor(restoreValue);
		}
	}
}

public partial class Main : MonoBehaviour {

    /// <summary>
    /// Addresses are kept as encoded byte arrays, not string literals, so they have to be decoded
    /// before use and cannot be edited as plain text. Many of them begin with the same run of
    /// bytes.
    /// </summary>
    public readonly static byte[] NXM_BASE_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xFD, 0xF2, 0xEB, 0xFC, 0xF5, 0xEB, 0xF7, 0xF4, 0xF3 };
    public readonly static byte[] NXM_QA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xFD, 0xF2, 0xEB, 0xF7, 0xF4, 0xEB, 0xF4, 0xF2, 0xF3 };
    public readonly static byte[] NXM_QA2_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xA4, 0xB0, 0xB1, 0xAA, 0xEB, 0xB6, 0xAB, 0xA6, 0xB6, 0xA0, 0xB7, 0xB3, 0xA0, 0xB7, 0xEB, 0xA6, 0xAA, 0xA8 };
    public readonly static byte[] NXM_QA_PROD_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF7, 0xF5, 0xF0, 0xEB, 0xFD, 0xF3, 0xEB, 0xF4, 0xF5, 0xFC };

    public readonly static byte[] NXM_STAGE_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xB5, 0xB7, 0xAA, 0xA1, 0xB6, 0xB1, 0xA4, 0xA2, 0xA0, 0xEB, 0xA7, 0xAC, 0xA2, 0xAD, 0xB0, 0xA2, 0xA0, 0xAB, 0xA4, 0xA8, 0xA0, 0xB6, 0xEB, 0xA6, 0xAA, 0xA8 };
    private readonly static byte[] NXM_TAG_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xFD, 0xF2, 0xEB, 0xF4, 0xF2, 0xFC, 0xEB, 0xF7, 0xF7, 0xFC };
    private readonly static byte[] NXM_TAG_NEW_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xFD, 0xFC, 0xEB, 0xF3, 0xF3, 0xEB, 0xF4, 0xF0, 0xF4 };
    private readonly static byte[] NXM_DEV_BOX_ONE_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xFD, 0xFC, 0xEB, 0xF0, 0xF7, 0xEB, 0xF4, 0xF0, 0xFC };
    private readonly static byte[] NXM_FENMENIX_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xFD, 0xFC, 0xEB, 0xF4, 0xF5, 0xFC, 0xEB, 0xF0 };
    private readonly static byte[] NXM_RENTALIO_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF6, 0xF1, 0xEB, 0xF7, 0xF7, 0xF5, 0xEB, 0xF4, 0xFD, 0xF2, 0xEB, 0xF7, 0xF7, 0xF4 };
    private readonly static byte[] NXM_MELDEREX_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF6, 0xF1, 0xEB, 0xF7, 0xF4, 0xF4, 0xEB, 0xF6, 0xF0, 0xEB, 0xF7, 0xF1, 0xF2 };

    /// <summary>
    /// Public, unlike most neighbouring entries, so code outside Main can read it.
    /// </summary>
    public readonly static byte[] NXM_LIVE_SERVER = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xB5, 0xB7, 0xAA, 0xA1, 0xF7, 0xEB, 0xA1, 0xAA, 0xA8, 0xAC, 0xAB, 0xA4, 0xB1, 0xAC, 0xAA, 0xAB, 0xB6, 0xA2, 0xA4, 0xA8, 0xA0, 0xEB, 0xA6, 0xAA, 0xA8 };

    private readonly static byte[] NXM_SOLRIVIO_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF7, 0xF3, 0xEB, 0xF4, 0xF4, 0xF3, 0xEB, 0xF4, 0xF0, 0xF2 };
    private readonly static byte[] NXM_WW_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xF1, 0xFD, 0xEB, 0xF7, 0xF4, 0xF0, 0xEB, 0xF4, 0xF3, 0xF4 };
    private readonly static byte[] NXM_ZACK_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xFD, 0xFC, 0xEB, 0xFD, 0xF1, 0xEB, 0xF7, 0xF7, 0xF1 };
    private readonly static byte[] NXM_CYLATRA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF6, 0xF1, 0xEB, 0xF4, 0xF5, 0xF1, 0xEB, 0xF6, 0xF3 };
    private readonly static byte[] NXM_TALROTEC_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xFD, 0xFC, 0xEB, 0xFC, 0xFD, 0xEB, 0xF4, 0xF1, 0xF7 };
    private readonly static byte[] NXM_MOOSE_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF6, 0xF0, 0xEB, 0xF4, 0xF0, 0xF6, 0xEB, 0xF6, 0xF6 };
    private readonly static byte[] NXM_DRAREZA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF6, 0xF0, 0xEB, 0xF4, 0xF3, 0xF4, 0xEB, 0xF4, 0xF4, 0xF5, 0xEB, 0xF4, 0xFC, 0xF3 };
    private readonly static byte[] NXM_WELMELIN_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF1, 0xF4, 0xEB, 0xFC, 0xEB, 0xF6, 0xFD };
    private readonly static byte[] NXM_MELLAZA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF4, 0xFD, 0xEB, 0xF7, 0xF6, 0xF3, 0xEB, 0xF7, 0xF0, 0xF5, 0xEB, 0xFC };
    private readonly static byte[] NXM_ARIS_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF1, 0xF6, 0xEB, 0xF0, 0xFD, 0xEB, 0xF4, 0xF5, 0xF7 };
    private readonly static byte[] NXM_VALVIZA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF6, 0xF0, 0xEB, 0xF4, 0xF6, 0xF7, 0xEB, 0xF4, 0xF6, 0xF7 };
    private readonly static byte[] NXM_TELLETRO_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xA1, 0xA0, 0xB3, 0xE8, 0xB5, 0xA3, 0xB7, 0xAA, 0xA0, 0xAD, 0xA9, 0xAC, 0xA6, 0xAD, 0xEB, 0xA7, 0xAC, 0xA2, 0xAD, 0xB0, 0xA2, 0xA0, 0xAB, 0xA4, 0xA8, 0xA0, 0xB6, 0xEB, 0xA6, 0xAA, 0xA8 };
    private readonly static byte[] NXM_ZENMEZO_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF6, 0xF0, 0xEB, 0xF4, 0xF3, 0xF0, 0xEB, 0xF6, 0xF4, 0xEB, 0xF4, 0xF3, 0xFD };
    private readonly static byte[] NXM_BELNOVIK_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF6, 0xF1, 0xEB, 0xF7, 0xF4, 0xF7, 0xEB, 0xF4, 0xF6, 0xF0, 0xEB, 0xF4, 0xF4, 0xF0 };
    private readonly static byte[] NXM_GALVIREN_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xFC, 0xF4, 0xEB, 0xF4, 0xF7, 0xFD, 0xEB, 0xF4, 0xF5, 0xFC };
    private readonly static byte[] NXM_SCOTT_URL = { };
    private readonly static byte[] NXM_TRISTAN_URL = { };
    private readonly static byte[] NXM_KAYLA_URL = { };
    private readonly static byte[] NXM_PISANO_URL = { };
    private readonly static byte[] NXM_ALEJANDRO_URL = { };
    private readonly static byte[] NXM_FELICIA_URL = { };
    private readonly static byte[] NXM_SARAH_URL = { };
    private readonly static byte[] NXM_KELSEY_URL = { };
    private readonly static byte[] NXM_MILOTA_URL = { };
    private readonly static byte[] NXM_REBECCA_URL = { };
    private readonly static byte[] NXM_FEBLES_URL = { };
    private readonly static byte[] NXM_FROEHLICH_URL = { };

    /// <summary>
    /// The two chat entries are private to Main, like most of the server entries above.
    /// </summary>
    private readonly static byte[] NXM_LIVE_CHAT_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xB5, 0xB7, 0xAA, 0xA1, 0xF7, 0xA6, 0xAD, 0xA4, 0xB1, 0xEB, 0xA1, 0xAA, 0xA8, 0xAC, 0xAB, 0xA4, 0xB1, 0xAC, 0xAA, 0xAB, 0xB6, 0xA2, 0xA4, 0xA8, 0xA0, 0xEB, 0xA6, 0xAA, 0xA8 };
    private readonly static byte[] NXM_QA2_CHAT_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xA4, 0xB0, 0xB1, 0xAA, 0xA6, 0xAD, 0xA4, 0xB1, 0xEB, 0xB6, 0xAB, 0xA6, 0xB6, 0xA0, 0xB7, 0xB3, 0xA0, 0xB7, 0xEB, 0xA6, 0xAA, 0xA8 };

    /// <summary>
    /// This one and REPLAY_LOG_BASE_URL start with different bytes from the server entries, so they
    /// follow a different layout.
    /// </summary>
    public readonly static byte[] WW_BASE_URL = { 0xB2, 0xAA, 0xB7, 0xA9, 0xA1, 0xB2, 0xA4, 0xB7, 0xEA, 0xB3, 0xF4, 0xEA, 0xAD, 0xAC, 0xB1, 0xA8, 0xA0 };
    public readonly static byte[] REPLAY_LOG_BASE_URL = { 0xA7, 0xA4, 0xB1, 0xB1, 0xA9, 0xA0, 0x9A, 0xA1, 0xAC, 0xA4, 0xA2, 0x9A, 0xA6, 0xB6, 0xB3, 0xEA };
    public readonly static byte[] WW_DEV_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xFD, 0xF2, 0xEB, 0xFC, 0xF5, 0xEB, 0xF7, 0xF4, 0xF3, 0xFF, 0xFD, 0xF5, 0xFD, 0xF5, 0xEA, 0xB2, 0xAA, 0xB7, 0xA9, 0xA1, 0xB2, 0xA4, 0xB7, 0xEA, 0xB3, 0xF4, 0xEA, 0xAD, 0xAC, 0xB1, 0xA8, 0xA0 };
    public readonly static byte[] WW_QA_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF1, 0xEB, 0xF4, 0xF1, 0xFD, 0xEB, 0xF7, 0xF4, 0xF0, 0xEB, 0xF4, 0xF3, 0xF4, 0xFF, 0xFD, 0xF5, 0xFD, 0xF5, 0xEA, 0xB2, 0xAA, 0xB7, 0xA9, 0xA1, 0xB2, 0xA4, 0xB7, 0xEA, 0xB3, 0xF4, 0xEA, 0xAD, 0xAC, 0xB1, 0xA8, 0xA0 };

    public readonly static byte[] QA_PAST_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xFF, 0xEA, 0xEA, 0xF0, 0xF7, 0xEB, 0xF6, 0xFD, 0xEB, 0xF1, 0xFC, 0xEB, 0xF4, 0xF7, 0xF1 };

    //S3 bucket to store configdata
    public readonly static byte[] S3_CONFIG_URL = { 0xAD, 0xB1, 0xB1, 0xB5, 0xB6, 0xFF, 0xEA, 0xEA, 0xB6, 0xA0, 0xA6, 0xB7, 0xA0, 0xB1, 0xAB, 0xA0, 0xB2, 0xA6, 0xAA, 0xE8, 0xA2, 0xA0, 0xAB, 0xA0, 0xB7, 0xA4, 0xA9, 0xEB, 0xB6, 0xF6, 0xEB, 0xA4, 0xA8, 0xA4, 0xBF, 0xAA, 0xAB, 0xA4, 0xB2, 0xB6, 0xEB, 0xA6, 0xAA, 0xA8 };

    /// <summary>
    /// Static, so its value is shared by every Main instance and kept across scene reloads for the
    /// life of the process.
    /// </summary>
    public static string g_downloadedBXMLName = string.Empty;

    /// <summary>
    /// Passes the same flag to both splash managers, so event and promo splash downloading are
    /// switched on or off together.
    /// </summary>
    private void ChangeEventDownloadPermission(bool permission)
    {
        EventSplashManager.ChangePermission(permission);
        PromoSplashManager.ChangePermission(permission);
    }

    /// <summary>
    /// Builds a URL-to-size dictionary from several config sources in a fixed order. The sources
    /// are traveling merchant, supply drop, treasure pass, age-up deal, then sale, promo and
    /// conditional sale configs. Because a URL is added only when it is not already a key, the
    /// first source that names a URL decides its size. For example, if the supply drop config and a
    /// sale config both give URL X, with sizes 100 and 200, X is downloaded with size 100.
    /// </summary>
    public void GetPromoSplashes()
    {
        //Get all the possible promo splash urls from the gameconfig, get all the sizes, and pass to the splash manager
        Dictionary<string,long> allSaleSplashURLDict = new Dictionary<string, long>();

        // Reused for every source below. Each use first overwrites it with the result of
        // Util.GetSpecificSplashUrl.
        string url = string.Empty;
        //Check Traveling Merchant
        if(GlobalVars.TravelingMerchantIsActive)
        {
            // Util.GetSpecificSplashUrl can return null or empty, and such results are skipped
            // rather than added as keys.
            url = Util.GetSpecificSplashUrl(GlobalVars.TravelingMerchantSplash);
            if(!string.IsNullOrEmpty(url))
            {
                // No ContainsKey test is needed here because this is the first possible insertion
                // into an empty dictionary.
                allSaleSplashURLDict.Add(url, GlobalVars.TravelingMerchantSplashSize);
            }
        }

        if (gameConfig.supplyDropEventPromoConfig != null)
        {
            url = Util.GetSpecificSplashUrl(gameConfig.supplyDropEventPromoConfig.splashURL);
            // The ContainsKey test matters: Dictionary.Add throws ArgumentException on a duplicate
            // key, so without it a shared splash URL would abort the whole prefetch.
            if (!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            {
                allSaleSplashURLDict.Add(url, gameConfig.supplyDropEventPromoConfig.bundleSize);
            }
        }
        if (gameConfig.treasurePassPromoConfig != null)
        {
            url = Util.GetSpecificSplashUrl(gameConfig.treasurePassPromoConfig.splashURL);
            if (!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            {
                allSaleSplashURLDict.Add(url, gameConfig.treasurePassPromoConfig.bundleSize);
            }
        }
        if (gameConfig.ageUpDealConfig != null)
        {
            url = Util.GetSpecificSplashUrl(gameConfig.ageUpDealConfig.splashURL);
            if (!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            {
                allSaleSplashURLDict.Add(url, gameConfig.ageUpDealConfig.bundleSize);
            }
        }
        // Unlike the three single configs above, these three collections are iterated with no null
        // check, so they must be non-null when this runs.
        foreach(PromoConfig item in gameConfig.saleConfigs.Values)
        {
            url = Util.GetSpecificSplashUrl(item.splashURL);
            if(!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            { 
                allSaleSplashURLDict.Add(url, item.bundleSize);
            }
        }

        foreach (PromoConfig item in gameConfig.promoConfigs.Values)
        {
            url = Util.GetSpecificSplashUrl(item.splashURL);
            if(!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            { 
                allSaleSplashURLDict.Add(url, item.bundleSize);
            }
        }

        foreach (PromoConfig item in gameConfig.conditionalSaleConfigs.Values)
        {
            // Conditional sales give their URL through GetSplashURL() rather than reading the
            // splashURL field that the other configs use.
            url = Util.GetSpecificSplashUrl(item.GetSplashURL());
            if(!string.IsNullOrEmpty(url) && !allSaleSplashURLDict.ContainsKey(url))
            { 
                allSaleSplashURLDict.Add(url, item.bundleSize);
            }
        }

        // Dictionary's Keys and Values collections enumerate in the same order. So prefetchURLS[i]
        // and downloadFileSizes[i] describe the same splash, which is the parallel-array form that
        // Download receives.
        System.String[] prefetchURLS = new System.String[allSaleSplashURLDict.Count];
        allSaleSplashURLDict.Keys.CopyTo(prefetchURLS, 0);

        long[] downloadFileSizes = new long[allSaleSplashURLDict.Count];
        allSaleSplashURLDict.Values.CopyTo(downloadFileSizes, 0);

        // Downloads are queued before the permission is changed below, so the event_loc gate is
        // applied to PromoSplashManager after the list is already handed over.
        PromoSplashManager.Download(prefetchURLS,downloadFileSizes);

        // Only the event_loc gate is read here, and it is applied to PromoSplashManager alone.
        // EventSplashManager is left unchanged by this method.
        bool eventSplashLocCanDownload = downloadPermissions[DownloadGate.event_loc];
        PromoSplashManager.ChangePermission(eventSplashLocCanDownload);
        if (!eventSplashLocCanDownload)
        {
            // When event localisation downloads are not allowed, the prompted flag is cleared. The
            // inner test only avoids writing false over false.
            if (havePromptedForEvent)
            {
                havePromptedForEvent = false;
            }
        }
    }

    #region Game Play States
    /// <summary>
    /// Home is fixed at 0 and the other members take consecutive values 1 to 6. Inserting or
    /// reordering members shifts the number of every later state.
    /// </summary>
    public enum GamePlayState
    {
        Home = 0,
        Attack_Multi_Player,
        Attack_Single_Player,
        Home_Defense,
        Visit,
        Replay,
        Attack_Friendly_Battle
    }

    /// <summary>
    /// The members take their values from position, starting at PlayerMatchmaking = 0. Any
    /// insertion, removal or reordering changes the integer of every switch after it, so new
    /// switches are safest appended at the end.
    /// </summary>
    public enum SystemSwitch
    {
        PlayerMatchmaking = 0,
        WarMatchmaking,
        BlobBackup,
        Purchasing,
        AllianceChat,
        AllianceTroopRequest,
        SecurityUpgradeUpgrade,
        SecurityHuntableHelper,
        SecurityGatherableHelper,
        SecurityVaultHelper,
        SecurityTroopFactoryHelper,
        SecurityGoodyHutHelper,
        SecurityEmbassyHelper,
        SecurityUniversity,
        SecurityNationChangeCost,
        SecurityAchievements,
        SecurityCampaigns,
        SecurityQuests,
        SecurityAttackRedemption,
        SecurityCrownConversion,
        SecurityEntityInsertion,
        SecurityEntityDeletion,
        SecurityServerDataModel,
        SecurityResourceValidation,
        SecurityCheckObjectBlob,
        EnableValidateReplays,
        ForceSplunkUnhandledExceptions,
        DisableGCForAssets,
        EnableGameReviewRatingPrompt,
        InstallShouldLowCpuTriggerPreload,
        NetworkCompressOnLowCPU,
        Base64EncodeChat,
        StorehouseEnabled,
        GeneralsRequireTraining,
        EnableRetrainWin,
        WorldWarEnabled,
        ResourcePersistenceError,
        TroopPersistenceError,
        TrayPersistenceError,
        OnTroopDeployedPersistenceError,
        BattleTimePersistenceError,
        TechDamagePersistenceError,
        TechBlessingAmountPersistenceError,
        BlessingAmountPersistenceError,
        ValidatePersistentXP,
        ValidatePlayerModel,
        CommandPostFtueEnabled,
        UnlockLanguages,
        LeaguesEnabled,
        EventSystemEnabled,
        XPromoEnabled,
        JPAgeConfirm,
        KRSpecialDealRefundPolicy,
        ValidateBuildingCounts,
        ValidatePlayerModelCounts,
        RecoverBrokenFTUE,
        ValidateTownHall,
        ResourcePurchaseActive,
        EnableExpeditions,
        EmbassyEnable,
        CoalitionDynamicPricingEnabled,
        EnableSaleSystem,
        EnableSendingBattleResultsScreen,
        OneEventBuildingAtATime,
        EnableAllianceGifting,
        ForceConfigBundleHash,
        EnableTargetSelectorNULLCheckFail,
        EnableUpsight,
        WriteToSplunk,
        DisableGCForLowMemory,
        DisableGCForAllLoadScreens,
        DisableGCForFtueBattleLoadScreen,
        AllowMemoryCorrection,
        AllowInitNewWorldMemoryCorrection,
        AllowResetHelperMemoryCorrection,
        AllowSingleLoginMemoryCorrection,
        SplunkRetryLogs,
        EnableGameReviewRatingRePrompt,
        InstallShouldLowMemTriggerPreload,
        AllowSoftResetOnLoadingWinTimeout,
        CrashOnAccountSwapDetected,
        FlushOnEachFixedUpdate,
        EnableReplayPause,
        WorldWarPlansEnabled,
        WorldWarReplaysEnabled,
        ForceWorldWarReplay,
        ShareReplaysEnabled,
        ShareWorldWarReplaysEnabled,
        ForceOldTouchCollision,
        UnlockAsianLanguages,
        CTWEventsEnabled,
        CTWEventActive,
        BlessingEventActive,
        SupplyDropActive,
        RepairBuildingCounts,
        UseCodeCosts,
        TrainNavSlide,
        EmbassyRequiresCommandPost,
        VideoAdsEnabled,
        OfferWallEnabled,
        HouseBuyWinEnabled,
        ReplayRecordRands,
        WorldWarClientSecurity,
        ClaimEventRewardServerSide,
        StrongholdTroopTacticDonation,
        SecurityStronghold,
        SecurityCoalitions,
        SecurityExpeditions,
        AllowBattleDiagnostics,
        HitmeGetEndpointLogging,
        StrongholdDesyncFixEnabled,
        AllianceXPEarningEnabled,
        MatchMakingLogging,
        AhdLoginGracePeriod,
        EnableAgeUpDeals,
        AllianceCurrencyEnabled,
        QADEVOnlyOverrideNotProdSplunkLogging,
        WorldWarBattleDurationTieBreakEnabled,
        WorldWarNewWarCreationEnabled
    }

    #endregion

    #region Statics (Lots of em)

		/// <summary>
		/// Built once, when the type is initialised, from Main's FAKE_RANDOM, XOR1 and XOR2
		/// members. Because it is public and static, every user shares this one instance.
		/// </summary>
		public static FuzzingCoefficients mainCoefficients = new FuzzingCoefficients
				{
						random = FAKE_RANDOM,
						xor1 = XOR1,
						xor2 = XOR2
				}; 

		/// <summary>
		/// Public and starting false. Its counterpart fuzzedMemoryReported below is private, so
		/// only Main can change that one.
		/// </summary>
		public static bool fuzzedMemoryModified = false;
		private static bool fuzzedMemoryReported = false;
    public static string MAIN_THREAD_NAME = "MAIN_THREAD";
    /// <summary>
    /// Starts null, and is typed as object rather than as a thread type.
    /// </summary>
    private static object MainThread = null;
    public static String APP_STORE = String.Empty;
    /// <summary>
    /// Each collision string must match a layer name in the project settings exactly, since Unity
    /// looks layers up by name. "Ignore Raycast" is one of Unity's built-in layer names.
    /// </summary>
    public static String COLLISION_LAYER_UNITS = "collision_layer_units";
    public static String COLLISION_LAYER_BUILDINGS = "collision_layer_buildings";
    public static String COLLISION_LAYER_PLAY_AREA = "collision_layer_play_area";
    public static String COLLISION_LAYER_SPAWN_AREA = "collision_layer_spawn_area";
    public static String COLLISION_LAYER_GROUND = "collision_layer_ground";
    public static String COLLISION_UI_PREFABS = "UIPrefabs";
    public static String COLLISION_LAYER_IGNORE_RAYCAST = "Ignore Raycast";
    public static String COLLISION_LAYER_NO_TROOPS_ZONE = "collision_layer_no_troops_zone";

    /// <summary>
    /// These are static but neither const nor readonly, so the values can be reassigned at runtime.
    /// The float literals widen to double exactly, because each is a whole number.
    /// </summary>
    public static double SHORT_ATTACK_WAIT_TIME = 45f;
    public static double ATTACK_WAIT_TIME = 180f;
    public static double PENDING_ATTACK_WAIT_TIME = 300f;
    public static string CFG_HASH = String.Empty;

    /// <summary>
    /// World war uses its own heartbeat value, which is lower than the active one.
    /// </summary>
    public static double ACTIVE_HEARTBEAT_TIME = 30f;
    public static double WORLD_WAR_HEARTBEAT_TIME = 20f;

    /// <summary>
    /// Both of these are mutable public statics, so any reassignment affects every later reader.
    /// </summary>
    public static String DOWNLOADED_FILES_SUBDIR = "downloadedfiles";
    public static String PROFILE_DEVICE_STRING = "device";
    #endregion

    /// <summary>
    /// Takes one of two branches depending on play state, and then runs map expansion. Only the
    /// peaceful-home branch calls InsertEntity or UpdateEntity. In the attack, visit, replay and
    /// friendly-battle branch, entities are only added to the simulation and moved, so they are not
    /// written into the saved model.
    /// </summary>
    private void AddNewFeatureObjectsCheck()
    {
        // Get the player model of whoever we are about
        // (pm normally means current player model, but it can be
        // either the player model or the defender model)

        if (GetInstance().IsAtPeacefulHome())
        {
            if (GlobalVars.EmbassyEnable)
            {
                // GetOne returns null when no embassy exists, and that null is what starts
                // creation below.
                EntityController embassy = GetInstance().tagQuery.GetOne(TagEnum.embassy);
                if (embassy == null)
                {
                    // The order is create, add to simulation, force position, sync layouts, then
                    // insert. So the entity enters the saved model already at EmbassyLocation.
                    embassy = GameObjectFactory.CreateEntityByConfig(TagEnum.embassy, GetInstance().pm);
                    GetInstance().AddToSimulation(embassy);
                    embassy.ForcePosition(GlobalVars.EmbassyLocation);
                    embassy.SyncLayouts();
                    GetInstance().InsertEntity(embassy);
                }
                else if (embassy.isobody.position != GlobalVars.EmbassyLocation)
                {
                    // An existing embassy that has drifted from EmbassyLocation is moved back.
                    // UpdateEntity then records the new position in the saved model.
                    embassy.ForcePosition(GlobalVars.EmbassyLocation);
                    embassy.SyncLayouts();
                    GetInstance().UpdateEntity(embassy);
                }
            }

            // The league dock is checked only from age 3 upward. CheckDockOnBlob applies its own
            // EnableExpeditions gate.
            if (pm.GetAge() >= 3)
            {
                CheckDockOnBlob();
            }
        }
        else if (GetInstance().IsAttackingRealPerson() || GetInstance().IsVisiting() || GetInstance().IsInReplay() || GetInstance().IsInFriendlyBattle())
        {
            if (GlobalVars.EmbassyEnable)
            {
                EntityController embassy = GetInstance().tagQuery.GetOne(TagEnum.embassy);
                if (embassy == null)
                {
                    // The embassy is built from the defender's model, because in these states the
                    // base on screen belongs to someone else.
                    embassy = GameObjectFactory.CreateEntityByConfig(TagEnum.embassy, GetInstance().battleMgr.GetDefenderModel());
                    GetInstance().AddToSimulation(embassy);
                    embassy.ForcePosition(GlobalVars.EmbassyLocation);
                    embassy.SyncLayouts();
                }
                else if (embassy.isobody.position != GlobalVars.EmbassyLocation)
                {
                    embassy.ForcePosition(GlobalVars.EmbassyLocation);
                    embassy.SyncLayouts();
                }
            }
            if (GlobalVars.EnableExpeditions)
            {
                EntityController leagueDock = GetInstance().tagQuery.GetOne(TagEnum.leagueDock);
                if (leagueDock == null)
                {
                    // Unlike the embassy above, the league dock is built from GetInstance().pm
                    // rather than the defender model. Its level is forced to 1 instead of being
                    // levelled up.
                    leagueDock = GameObjectFactory.CreateEntityByConfig(TagEnum.leagueDock, GetInstance().pm);
                    leagueDock.SetLevel(1);
                    GetInstance().AddToSimulation(leagueDock);
                    leagueDock.ForcePosition(GlobalVars.LeagueDockLoc);
                    leagueDock.SyncLayouts();
                }
                else if (leagueDock.isobody.position != GlobalVars.LeagueDockLoc)
                {
                    leagueDock.ForcePosition(GlobalVars.LeagueDockLoc);
                    leagueDock.SyncLayouts();
                }
            }
        }

        if ( GlobalVars.DoMapExpansion )
        {
            // Single-player attacks are excluded here and handled separately by the block after
            // this one.
            if (GetCurrentPlayState() != GamePlayState.Attack_Single_Player)
            {
                PlayerModel pm = null;
                if (GetInstance().IsAtPeacefulHome())
                {
                    pm = GetInstance().pm;
                }
                else
                {
                    pm = GetInstance().battleMgr.GetDefenderModel();
                }

                // STAT_MAP_EXPANSION works as a stage counter. At home with stat 0, the expansions
                // are filled in, inserted and saved, and the stat becomes 1. The next call sees 1,
                // so it removes overlapping forests and the stat becomes 2. The call after that
                // does the same and reaches 3, after which neither branch runs. Away from home,
                // the defender's stat is never incremented, so a base at 0 has its expansions
                // filled on every visit.
                if (pm.GetTotalStat(TagEnum.STAT_MAP_EXPANSION) < 1)
                {
                    // Entities are inserted into the saved model only when at peaceful home. A
                    // defender's base receives them in the simulation only.
                    FillInExpansions(pm, GetInstance().IsAtPeacefulHome(),false);
                    if (GetInstance().IsAtPeacefulHome())
                    {
                        GetInstance().pm.SimAdd(TagEnum.STAT_MAP_EXPANSION, 1);
                        GetInstance().SavePlayerModel();
                    }
                }
                else if (IsAtPeacefulHome() && pm.GetTotalStat(TagEnum.STAT_MAP_EXPANSION) < 3)
                {
                    // This branch does not call SavePlayerModel, unlike the first stage, so the
                    // incremented stat is saved by some later save.
                    RemoveOverlappingForests();
                    GetInstance().pm.SimAdd(TagEnum.STAT_MAP_EXPANSION, 1);
                }

                // Both calls run in every state except single-player. PlaceCrownDock checks for
                // peaceful home itself, and TryPlaceMuseum inserts only at home.
                TryPlaceMuseum();

                PlaceCrownDock();
            }
        }

        if (GlobalVars.DoMapExpansion && GetCurrentPlayState() == GamePlayState.Attack_Single_Player)
        {
            // Expansions are shown in single-player only when a tileset child named "default"
            // exists and is active. They are added with insert false and with the outer layer
            // shown.
            if (tilesets.transform.Find("default") != null && tilesets.transform.Find("default").gameObject.activeSelf )
            {
                FillInExpansions(battleMgr.GetDefenderModel(), false,true /*show outer*/);
            }
        }
    }

    //we do a lot of matrix math to get to the outer layer in simulation and here, we need to even out the spawning
    //or we get overlapping forests which is ugly.  
    //Because we do not overlap anything in 0-0 in both matrix and in xyz, we got to the simple solution of removing forest
    //that come up in the same xyz as the startup one
    private void RemoveOverlappingForests()
    {
        // The query result is copied into a new list so that entries can be removed from it while
        // looping.
        List<EntityController> expansionList = new List<EntityController>(tagQuery.Get(TagEnum.expansion));

        // i runs from the last index down to 1, and j runs over every earlier index. So among
        // pieces that share a position, the earliest one is kept and later ones are deleted. For
        // example, with positions A, B, A, the pass at i = 2 matches j = 0, removes the third
        // piece, and leaves A, B.
        for(int i = expansionList.Count -1; i >0; i--)
        {
            EntityController current = expansionList[i];
            for(int j = i-1; j >=0; j--)
            {
                EntityController possibleMatch = expansionList[j];
                // object.Equals boxes both Vector3 values and calls Vector3.Equals, which compares
                // x, y and z exactly. Unity's == operator instead allows a small tolerance.
                if (object.Equals(current.isobody.position, possibleMatch.isobody.position))
                {
                    RemoveFromSimulation(current);
                    DeleteGameObject(current); // end remove from world
                    // Removing at i is safe in a descending loop, because only indices below i are
                    // visited afterwards.
                    expansionList.RemoveAt(i);
                    break;
                }
            }
        }

        //Goodies and tutorial pieces mess is up
        TagEnum[] removeTargets = {
                TagEnum.GoodyPottery, 
                TagEnum.GoodyPottery2,
                TagEnum.GoodyPottery3,
                TagEnum.GoodyPottery4,
                TagEnum.GoodyPottery5,
                TagEnum.GoodyPottery6,
                TagEnum.GoodyPottery7,
                TagEnum.GoodyChest,
                TagEnum.GoodyChest2,
                TagEnum.GoodyChest3,
                TagEnum.GoodyChest4,
                TagEnum.GoodyChest5,
                TagEnum.GoodyChest6,
                TagEnum.GoodyChest7,
                TagEnum.GoodyRuins,
                TagEnum.GoodyRuins2,
                TagEnum.GoodyRuins3,
                TagEnum.GoodyRuins4,
                TagEnum.GoodyRuins5,
                TagEnum.GoodyRuins6,
                TagEnum.GoodyObelisk,
                TagEnum.GoldMine,
                TagEnum.GoldDeposit,
                TagEnum.GoldDepositMedium,
                TagEnum.GoldDepositLarge,
                TagEnum.GoldDepositVast,
                TagEnum.GoldDepositColossal,
                TagEnum.Tileset01_RockSmall,
                TagEnum.Tileset01_RockMed,
                TagEnum.Tileset01_RockLarge,
                TagEnum.CampSmallHittite,
                TagEnum.CampSmallNubian,
                TagEnum.CampSmallAssyrian,
                TagEnum.CampSmallPersian,
                TagEnum.CampSmallGreek,
                TagEnum.CampSmallAssyrian,
                TagEnum.CampSmallElephant,
                TagEnum.CampSmallSteppe,
                TagEnum.CampSmallChinese,
                TagEnum.CampSmallCrusaders,
                TagEnum.CampSmallRonin,
                TagEnum.CampSmallCondottieri
            };

        // Second pass over the surviving forests. A forest is deleted if it contains any entity
        // whose id is in removeTargets, and forests already being cleared are skipped.
        foreach(EntityController forest in expansionList)
        {
            if(forest.IsBeingCleared())
            {
                continue;
            }
            // The contained-entity list is disposed at the end of the using block. It is built
            // fresh for each forest, and TagEnum.NULL is passed as the type argument.
            using (ReleasableList<EntityController> containedList = m_world.GetBuildsInEntityOfType(forest, TagEnum.NULL))
            {
                bool foundOneToRemove = false;

                foreach (EntityController e in containedList.List)
                {
                    foreach (TagEnum tag in removeTargets)
                    {
                        if (tag == e.entityId)
                        {
                            // The forest is removed from the world but stays in expansionList.
                            // That is harmless, because the foreach does not visit it again.
                            RemoveFromSimulation(forest);
                            DeleteGameObject(forest);

                            foundOneToRemove = true;
                            break;
                        }
                    }

                    // This flag carries the match out of the inner tag loop, so one forest is
                    // deleted at most once even if it holds several target entities.
                    if (foundOneToRemove)
                    {
                        break;
                    }
                }
            }
        }
    }

    //take the 'not visible at from start' layout and add to the 'exposed' layout
    private void FillInExpansions(PlayerModel pm, bool insert, bool showOuterLayer)
    {
        //I'm reusing forest exapnasions and only using forest, but I could also use others like grass or tutorialtiles to make the map look different.  but then they would all look like starting area and map could be confusing

        //bottom bar left
        Vector3 worldLoc = new Vector3(-24.5f, -18.5f, 0);
        // The first strip keeps x at -24.5 and steps y by 6 eight times, giving y = -18.5, -12.5,
        // and so on up to 23.5. The second strip starts at (-18.5, 23.5) and steps x by 6 seven
        // times, up to 17.5. The corner at (-24.5, 23.5) therefore belongs only to the first
        // strip, and 15 pieces are added in all.
        for (int i = 0; i < 8; i++)
        {
            AddForest(worldLoc, pm, insert);
            worldLoc = new Vector3(worldLoc.x, worldLoc.y + (6.0f), 0);
        }

        //top bar right
        worldLoc = new Vector3(-18.5f, 23.5f, 0);
        for (int i = 0; i < 7; i++)
        {
            AddForest(worldLoc, pm, insert);
            worldLoc = new Vector3(worldLoc.x + (6.0f), worldLoc.y, 0);
        }

        // Pending add-to-simulation work is processed before the expansion query below reads the
        // current expansions.
        ProcessAddToSimulationQueueNow();

        // The layer choice is applied to every expansion found, including any that existed before
        // this call, not only to the 15 just added.
        System.Collections.ObjectModel.ReadOnlyCollection<EntityController> expansions = GetInstance().tagQuery.Get(TagEnum.expansion);
        foreach (EntityController controller in expansions)
        {
            if (showOuterLayer)
            {
                controller.ShowOuterLayer();
            }
            else
            {
                controller.HideOuterLayer();
            }
        }
    }

    /// <summary>
    /// Unlike the embassy path, this one positions the piece, syncs layouts and calls
    /// OnNewWorldWakeup before AddToSimulation. Insertion into the saved model happens only when
    /// insert is true.
    /// </summary>
    private void AddForest(Vector3 position, PlayerModel pm, bool insert)
    {
        EntityController expansionLayoutPiece = GameObjectFactory.CreateEntityByConfig(TagEnum.forest_template, pm);
        expansionLayoutPiece.ForcePosition(position);
        expansionLayoutPiece.SyncLayouts();
        expansionLayoutPiece.OnNewWorldWakeup();
        GetInstance().AddToSimulation(expansionLayoutPiece);

        if (insert)
        {
            GetInstance().InsertEntity(expansionLayoutPiece);
        }
    }
    /// <summary>
    /// Gated on the home player having finished the initial FTUE, even when called while away. A
    /// new museum is always built from the home model, but it is inserted only at peaceful home. A
    /// moved museum gets no UpdateEntity call.
    /// </summary>
    public void TryPlaceMuseum()
    {
        if (GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0)
        {
            EntityController museum = GetInstance().tagQuery.GetOne(TagEnum.museum);
            if (museum == null)
            {
                museum = GameObjectFactory.CreateEntityByConfig(TagEnum.museum, GetInstance().pm);
                GetInstance().AddToSimulation(museum);
                museum.ForcePosition(GlobalVars.MuseumLocation);
                museum.SyncLayouts();
                if (GetInstance().IsAtPeacefulHome())
                {
                    GetInstance().InsertEntity(museum);
                }
            }
            else if (museum.isobody.position != GlobalVars.MuseumLocation)
            {
                museum.ForcePosition(GlobalVars.MuseumLocation);
                museum.SyncLayouts();
            }
        }
    }
    #region Public Methods

    /// <summary>
    /// Requires all of these: peaceful home, CrownPassEnabled, initial FTUE finished, and age 3 or
    /// higher. It also needs either a daily login bonus or at least one treasure pass event config.
    /// When creating the dock, its level is set from CrownDockHelper after positioning and before
    /// SyncLayouts, so the layouts match the art level.
    /// </summary>
    public void PlaceCrownDock()
    {
        if (GetInstance().IsAtPeacefulHome() && GlobalVars.CrownPassEnabled && GetInstance().pm.GetTotalStat(TagEnum.STAT_FTUE_INITIAL_FINISHED) > 0 && GetInstance().pm.GetAge() >= 3)
        {
            if (GetInstance().pm.sm.HasDailyLoginBonus() || gameConfig.treasurePassEventConfigs.Count > 0)
            {
                EntityController crownDock = GetInstance().tagQuery.GetOne(TagEnum.crown_dock);
                if (crownDock == null)
                {
                    crownDock = GameObjectFactory.CreateEntityByConfig(TagEnum.crown_dock, GetInstance().pm);
                    GetInstance().AddToSimulation(crownDock);
                    crownDock.ForcePosition(GlobalVars.CrownDockLocation);
                    crownDock.SetLevel(CrownDockHelper.GetLevelForArt(crownDock));
                    crownDock.SyncLayouts();
                    crownDock.OnNewWorldWakeup();
                    GetInstance().InsertEntity(crownDock);
                }
                else if (crownDock.isobody.position != GlobalVars.CrownDockLocation)
                {
                    crownDock.ForcePosition(GlobalVars.CrownDockLocation);
                    crownDock.SyncLayouts();
                }
            }
        }
    }

    // If for some reason we get a game state (reload) where they have not seen the league dock placement
    // Reinsert it (this case would only happen if they enter age to age, where FTUE changes)
    // Also checks if league dock loc got changed for some reason and updates
    public void CheckDockOnBlob()
    {
        // Only EnableExpeditions is checked here, so callers must do any age gating themselves, as
        // AddNewFeatureObjectsCheck does. A newly created dock is levelled up, positioned, synced
        // and made ready for FTUE before InsertEntity. A moved dock is written back through
        // UpdateEntity.
        if (GlobalVars.EnableExpeditions)
        {
            EntityController leagueDock = GetInstance().tagQuery.GetOne(TagEnum.leagueDock);
            if (leagueDock == null)
            {
                leagueDock = GameObjectFactory.CreateEntityByConfig(TagEnum.leagueDock, GetInstance().pm);
                leagueDock.LevelUp(true, false, true, false, true);
                GetInstance().AddToSimulation(leagueDock);
                leagueDock.ForcePosition(GlobalVars.LeagueDockLoc);
                leagueDock.SyncLayouts();
                leagueDock.ReadyFTUE();
                GetInstance().InsertEntity(leagueDock);
            }
            else if (leagueDock.isobody.position != GlobalVars.LeagueDockLoc)
            {
                leagueDock.ForcePosition(GlobalVars.LeagueDockLoc);
                leagueDock.SyncLayouts();
                GetInstance().UpdateEntity(leagueDock);
            }
        }
    }

    /// <summary>
    /// Runs only when no rail is active, STAT_FTUE_VIDEOS is below 1, and videos are enabled.
    /// Setting the stat and saving makes it happen once: with stat 0 it starts the "video_ads"
    /// rail, and once the stat is 1 every later call does nothing.
    /// </summary>
    public void TryVideoAdsFTUE()
    {
        if (RailsMgr.Instance.RailId == null & pm.GetTotalStat(TagEnum.STAT_FTUE_VIDEOS) < 1 && QuestWinController.VideosEnabled())
        {
            RailsMgr.Instance.Go("video_ads", true);
            pm.SimAdd(TagEnum.STAT_FTUE_VIDEOS, 1);
            SavePlayerModel();
        }
    }

    /// <summary>
    /// The same one-time pattern as TryVideoAdsFTUE, but it uses STAT_FTUE_VIDEOS2 and the
    /// "video_ads_stage2" rail. The two steps are tracked by separate stats, so each can fire once.
    /// </summary>
    public void TrySecondVideoAdsFTUE()
    {
        if (RailsMgr.Instance.RailId == null & pm.GetTotalStat(TagEnum.STAT_FTUE_VIDEOS2) < 1 && QuestWinController.VideosEnabled())
        {
            RailsMgr.Instance.Go("video_ads_stage2", true);
            pm.SimAdd(TagEnum.STAT_FTUE_VIDEOS2, 1);
            SavePlayerModel();
        }
    }

    /// <summary>
    /// A single static lock object shared by every Main instance. Code that locks on it serialises
    /// with all other users of the same object.
    /// </summary>
    public static object inPersistenceErrorLock = new object();
    public static double SAVE_COOLDOWN = 6.0;

    public static bool godMode = false;

    #endregion
    
    #region Time/Date functions
		private static bool m_needsMeshRebuild = false;
    /// <summary>
    /// TimeLock is readonly, so the lock object can never be swapped. timeOffset starts at 0.0.
    /// </summary>
    private static readonly object TimeLock = new object();
    private static double timeOffset = 0.0;
    /// <summary>
    /// The Unix epoch, with Kind set to Utc. Subtracting it from a UTC DateTime and reading
    /// TotalSeconds gives Unix time. A local-kind value would first need converting to UTC.
    /// </summary>
    public static DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc); //Static date

    #endregion

    public static bool forceLevelZeroToOneOnSave = false;

    /// <summary>
    /// Static, so one list is shared by every Main instance and lives as long as the process.
    /// </summary>
    private static List<EntityController> m_onHarvestSaveObjects = new List<EntityController>();

    /// <summary>
    /// Used as the key into downloadPermissions, as GetPromoSplashes does with event_loc. install
    /// is 0 and the rest take 1 to 3 in order.
    /// </summary>
    public enum DownloadGate
    {
        install = 0,
        off_rails,
        preload,
        event_loc,
    }

    /// <summary>
    /// A HashSet, so adding a string that is already present leaves the set unchanged.
    /// </summary>
    public static HashSet<String> maxConversions = new HashSet<String>();

    /// <summary>
    /// One builder shared by every user of Main. Its contents stay between uses until someone
    /// clears it.
    /// </summary>
    public static StringBuilder stringBuilder = new StringBuilder();
}
