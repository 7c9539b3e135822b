/*
 * Fetches asset bundle assortment details once the network is authenticated and indexes them for
 * lookup. Start hands a coroutine to a Task that waits for MSNetwork.IsAuthenticated and then
 * requests details, with AssetBundleAssortmentResponse as the callback. The response is a JSON
 * array. The assortment named PlatformManifest feeds two parallel URL and name lists. Every other
 * assortment is stored or replaced by name, and its assets are indexed by their notes value.
 * Subscribers to OnUpdatedAssetBundleAssortments then receive the whole list, and the getters read
 * these collections.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;
using System.Linq;
using JsonFx.Json;

[System.Serializable]
public class AssetBundleAssortment
{
    public string name;
    public string notes;
    public AssetBundleDetails[] assets;

    /// <summary>
    /// Counts the assets for display, e.g. three assets gives "3 Assets"; a null assets array makes
    /// Count() throw.
    /// </summary>
    public string Amount { get { return assets.Count() + " Assets"; } }
}

[System.Serializable]
public class AssetBundleDetails
{
    public string name;
    public string notes;
    public int id;
    public string url;
}

public class ICAssetBundleManager : MonoBehaviour
{
    public List<AssetBundleAssortment> AssetBundleAssortments = new List<AssetBundleAssortment>();
    /// <summary>
    /// Keyed by each asset's notes value, not by its name or id; a later asset with the same notes
    /// overwrites the earlier entry.
    /// </summary>
    Dictionary<string, string> AssetBundleURLs = new Dictionary<string, string>();
    Dictionary<string, string> AssetBundleNames = new Dictionary<string, string>();

    /// <summary>
    /// Index-aligned with _PlatformManifestNames: entry i of each list describes the same manifest,
    /// so the two lists are always appended together.
    /// </summary>
    List<string> _PlatformManifestURLs = new List<string>();
    public List<string> PlatformManifestURLs { get { return _PlatformManifestURLs; } }
    List<string> _PlatformManifestNames = new List<string>();
    public List<string> PlatformManifestNames { get { return _PlatformManifestNames; } }

    public GenericDelegate<List<AssetBundleAssortment>> OnUpdatedAssetBundleAssortments;

    void Start()
    {
        RequestDetails();
    }

    public void RequestDetails()
    {
        new Task(RequestAssetBundleAssortmentDetails());
    }

    IEnumerator RequestAssetBundleAssortmentDetails()
    {
        yield return new WaitUntil(() => MSNetwork.IsAuthenticated);
        Debug.Log("Network Connection Authenticated! Requesting Asset Bundle Details.");
        MSNetwork.RequestAssetBundleDetails(AssetBundleAssortmentResponse);
    }

    void AssetBundleAssortmentResponse(string json)
    {
        JalvirelDebug.LogVerbose("Got Response: " + json);
        AssetBundleAssortment[] assortments = JsonReader.Deserialize<AssetBundleAssortment[]>(json);

        foreach (AssetBundleAssortment a in assortments)
        {
            if (a.name == "PlatformManifest")
            {
                foreach (AssetBundleDetails d in a.assets)
                {
                    // Skips a manifest already stored with this URL and name at the same index, so
                    // repeated responses don't duplicate it; the same URL under a different name
                    // is still added.
                    if (Enumerable.Range(0, _PlatformManifestURLs.Count).Any(i => _PlatformManifestURLs[i] == d.url && _PlatformManifestNames[i] == d.name))
                        continue;
                    _PlatformManifestURLs.Add(d.url);
                    _PlatformManifestNames.Add(d.name);
                }
            }
            else
            {
                // A later response replaces the assortment of the same name.
                int known = AssetBundleAssortments.FindIndex(x => x.name == a.name);
                if (known >= 0) AssetBundleAssortments[known] = a;
                else AssetBundleAssortments.Add(a);

                foreach (AssetBundleDetails d in a.assets)
                {
                    // Indexer assignment rather than Add, so a repeated notes value replaces the
                    // entry instead of throwing.
                    AssetBundleURLs[d.notes] = d.url;
                    AssetBundleNames[d.notes] = d.name;
                }
            }
        }

        Debug.Log("Found " + AssetBundleAssortments.Count + " Asset Bundle Assortments");

        // Null check so a response that arrives with no subscribers doesn't throw.
        if(OnUpdatedAssetBundleAssortments != null)
        {
            OnUpdatedAssetBundleAssortments(AssetBundleAssortments);
        }
    }

    /// <summary>
    /// Returns null when id is not a known notes key.
    /// </summary>
    public string GetURLFromUniqueID(string id)
    {
        string url = null;

        if (AssetBundleURLs.ContainsKey(id))
        {
            url = AssetBundleURLs[id];
        }
        return url;
    }

    public string GetAssetBundleNameFromUniqueID(string id)
    {
        // Unlike GetURLFromUniqueID, this throws KeyNotFoundException for an unknown id.
        return AssetBundleNames[id];
    }

    public List<string> GetURLsFromAssortmentName(string name)
    {
        List<string> urls = new List<string>();

        // An unknown name leaves assortment null and yields an empty list.
        var assortment = AssetBundleAssortments.FirstOrDefault(a => a.name == name);

        if (assortment != null)
        {
            foreach (var asset in assortment.assets)
            {
                urls.Add(asset.url);
            }
        }
        return urls;
    }

    public Dictionary<string, string> GetNamesAndURLsFromAssortmentName(string name)
    {
        Dictionary<string, string> kvp = new Dictionary<string, string>();

        var assortment = AssetBundleAssortments.FirstOrDefault(a => a.name == name);

        if (assortment != null)
        {
            foreach (var asset in assortment.assets)
            {
                // If two assets share a name, only the later URL is kept.
                kvp[asset.name] = asset.url; 
            }
        }
        return kvp;
    }

}
