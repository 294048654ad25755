/*
 * Loads sprites from five kinds of source on request: files under the persistent data folder, the
 * Resources folder, asset bundles, or a web address under the server root. GetSprite only queues a
 * request, and Update empties the queue once per frame. Local and Resources loads run at once,
 * while bundle and web loads run as coroutines. Each request's callback receives the sprite array
 * on success; on failure only an error is logged and the callback is never called. Start must set
 * up the shared instance and the bundle manager before bundle requests can succeed.
 */
using AssetBundles;
using VelriNex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DownloadManager : MonoBehaviour
{
    public enum DOWNLOAD_TYPE
    {
        LOCAL,
        RESOURCE,
        RESOURCE_MULTI,
        ASSETBUNDLE,
        ASSETBUNDLE_MULTI,
        WWW
    }
    public static DownloadManager instance   = null;
    public static string          rootPath   = string.Empty;
    /// <summary>
    /// Used as the pivot for every sprite this class creates; the Vector3-to-Vector2 conversion
    /// drops z, so sprites pivot on their centre.
    /// </summary>
    public static Vector3         center     = new Vector3(0.5f, 0.5f);
    public int totalAB = 0;
    public float progressAB = 0;

    private string                             objectName    = "DownloadManager";
    private Queue<DownloadQueue>               downloadQueue = new Queue<DownloadQueue>();

    public class DownloadQueue
    {
        public DOWNLOAD_TYPE  type;
        public string         assetBundleName;
        public string         assetName;
        public Action<Sprite[]> callback;
    }

    /// <summary>
    /// Leaves assetBundleName null, so use this overload for LOCAL, RESOURCE, RESOURCE_MULTI and
    /// WWW, which read only assetName; a null bundle name prints as empty in error logs.
    /// </summary>
    public void GetSprite(DOWNLOAD_TYPE type, string filePath, Action<Sprite[]> callback)
    {
        DownloadQueue dq = new DownloadQueue();
        dq.type            = type;
        dq.callback        = callback;
        dq.assetName       = filePath;
        downloadQueue.Enqueue(dq);
    }

    public void GetSprite(DOWNLOAD_TYPE type, string assetBundleName, string assetName, Action<Sprite[]> callback)
    {
        DownloadQueue dq = new DownloadQueue();
        dq.type            = type;
        dq.callback        = callback;
        dq.assetName       = assetName;
        dq.assetBundleName = assetBundleName;
        downloadQueue.Enqueue(dq);
    }

    /// <summary>
    /// DownloadManager Init.
    /// </summary>
    IEnumerator Start()
    {
        // A second copy destroys itself, so the first DownloadManager stays the one shared
        // instance across scene loads.
        if (instance != null)
        {
            UnityEngine.Object.Destroy(gameObject);
            yield break;
        }
        instance = this;
        gameObject.name = objectName;
        UnityEngine.Object.DontDestroyOnLoad(gameObject);

        rootPath = Application.persistentDataPath + "/";
        yield return StartCoroutine(Initialize());
    }

    /// <summary>
    /// Initialize AssetBundleManager.
    /// </summary>
    IEnumerator Initialize()
    {
        // Set AssetBundlesParentPath.
        AssetBundleManager.SetSourceAssetBundleURL(Server.APP_ROOT + "/");

        var request = AssetBundleManager.Initialize();
        if (request != null)
        {
            yield return StartCoroutine(request);
        }
    }

    /// <summary>
    /// DownloadManager Update.
    /// </summary>
    void Update()
    {
        // progressAB is the sum of the per-download progress values, not an average. For example,
        // two downloads at 0.5 and 0.25 give progressAB 0.75 and totalAB 2. When nothing is
        // downloading, both keep their last values.
        if (AssetBundleManager.m_DownloadingWWWs.Values.Count > 0)
        {
            progressAB = 0;
            foreach (var value in AssetBundleManager.m_DownloadingWWWs.Values)
            {
                progressAB += value.progress;
            }

            totalAB = AssetBundleManager.m_DownloadingWWWs.Values.Count;
            Debug.Log(progressAB + "/" + totalAB);
        }


        // The count is taken before the loop, so requests queued by callbacks during this pass
        // wait until the next frame.
        int dc = downloadQueue.Count;
        for (int i = 0; i < dc; i++)
        {
            Debug.Log("DownloadManager START");
            DownloadQueue dq = downloadQueue.Dequeue();

            switch (dq.type)
            {
                case DOWNLOAD_TYPE.LOCAL:
                    {
                        InstantiateSpriteLocal(dq);
                        break;
                    }
                case DOWNLOAD_TYPE.RESOURCE:
                    {
                        InstantiateSprite(dq);
                        break;
                    }
                case DOWNLOAD_TYPE.RESOURCE_MULTI:
                    {
                        InstantiateSpriteMulti(dq);
                        break;
                    }
                case DOWNLOAD_TYPE.ASSETBUNDLE:
                    {
                        StartCoroutine(InstantiateSpriteAsync(dq));
                        break;
                    }
                case DOWNLOAD_TYPE.ASSETBUNDLE_MULTI:
                    {
                        StartCoroutine(InstantiateSpriteMultiAsync(dq));
                        break;
                    }
                case DOWNLOAD_TYPE.WWW:
                    {
                        StartCoroutine(InstantiateSpriteWWWAsync(dq));
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// 各種メソッド
    /// </summary>
    void InstantiateSpriteLocal(DownloadQueue dq)
    {
        string path = rootPath + dq.assetName;
        if (!System.IO.File.Exists(path))
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            return;
        }
        // The 16x16 size is only a starting size, because LoadImage resizes the texture to match
        // the decoded image.
        Texture2D tex2D = new Texture2D(16, 16, TextureFormat.ARGB32, false);
        tex2D.LoadImage(System.IO.File.ReadAllBytes(path));
        tex2D.filterMode = FilterMode.Trilinear;
        // Each sprite covers the whole texture at 1 pixel per unit, so a 256x128 image gives a
        // sprite 256 by 128 world units.
        Sprite[] sp = { Sprite.Create(tex2D, new Rect(0f, 0f, tex2D.width, tex2D.height), center, 1, 1, SpriteMeshType.FullRect) };
        sp[0].name = dq.assetName;
        dq.callback(sp);
    }

    void InstantiateSprite(DownloadQueue dq)
    {
        Debug.Log("InstantiateSprite");
        // Resources.Load returns null for a missing path, so the check below catches an absent or
        // non-sprite asset.
        Sprite[] sp = { Resources.Load<Sprite>(dq.assetName) };
        if (sp[0] == null)
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            return;
        }
        dq.callback(sp);
    }

    void InstantiateSpriteMulti(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteMulti");
        // An empty result still reaches the callback as a zero-length array.
        Sprite[] sp = Resources.LoadAll<Sprite>(dq.assetName);
        if (sp == null)
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            return;
        }
        dq.callback(sp);
    }

    IEnumerator InstantiateSpriteAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteAsync");
        // Loads the asset as a Texture2D and builds a single sprite from it, so any slicing inside
        // the bundle is ignored here.
        var request = AssetBundleManager.LoadAssetAsync(dq.assetBundleName, dq.assetName, typeof(Texture2D));
        if (request == null)
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        yield return StartCoroutine(request);

        // A null texture means the bundle loaded but held no Texture2D with this name.
        Texture2D tex2D = request.GetAsset<Texture2D>();
        Sprite[] resSprite = new Sprite[1];
        if (tex2D == null)
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        resSprite[0] = Sprite.Create(tex2D, new Rect(0f, 0f, tex2D.width, tex2D.height), center, 1, 1, SpriteMeshType.FullRect);
        resSprite[0].name = dq.assetName;
        dq.callback(resSprite);
    }

    IEnumerator InstantiateSpriteMultiAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteMultiAsync");
        // Unlike the single-asset path, this keeps every Sprite the bundle holds under this name,
        // such as all the slices of one sheet.
        var request = AssetBundleManager.LoadAssetAllAsync(dq.assetBundleName, dq.assetName, typeof(Sprite));
        if (request == null)
        {
            Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
            yield break;
        }
        yield return StartCoroutine(request);

        Debug.Log("DownloadManager GetAssetAll");
        var objs = request.GetAssetAll<Sprite>();
        Debug.Log("DownloadManager O Length" + objs.Length);

        var resSprite = new Sprite[objs.Length];

        for(int i = 0; i < objs.Length; i++)
        {
            // The callback can get an empty array here, because no error is logged when the bundle
            // holds no sprites.
            resSprite[i] = (Sprite)objs[i];
            Debug.Log("sprite" + resSprite[i].name);
        }
        dq.callback(resSprite);
    }

    IEnumerator InstantiateSpriteWWWAsync(DownloadQueue dq)
    {
        Debug.Log("InstantiateSpriteWWWAsync");
        // The using block disposes the WWW after the callback returns, so the texture must be read
        // before the block ends.
        using (WWW www = new WWW(Server.APP_ROOT + "/" + dq.assetName))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.LogError("Failed Load " + dq.type + ":" + dq.assetBundleName + "/" + dq.assetName);
                yield break;
            }

            Texture2D tex2D = www.texture;
            var resSprite = new Sprite[1];
            // Unlike the other paths, this sprite keeps the default name instead of being named
            // after assetName.
            resSprite[0] = Sprite.Create(tex2D, new Rect(0f, 0f, tex2D.width, tex2D.height), center, 1, 1, SpriteMeshType.FullRect);

            dq.callback(resSprite);
        }
    }
}
