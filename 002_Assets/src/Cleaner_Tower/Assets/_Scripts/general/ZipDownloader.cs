/*
 * Fetches each named archive from Server.APP_ROOT/zip/ in turn, saves it under
 * persistentDataPath/zip/ and extracts it, then calls done. The progress fields are public and
 * update after each archive, so other code can read them while the coroutine runs. A failed
 * download is logged and still counted, so progress still reaches 1 and done still runs.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.IO.Compression;
using VelriNex;

// サーバのZIPをダウンロードして persistentDataPath/<name>/ に展開する
public class ZipDownloader : MonoBehaviour
{
    public static ZipDownloader instance = null;

    public float progress = 0;              // 0..1
    public int downloadProgress = 0;        // 済んだZIPの数
    public int downloadProgressMax = 0;     // 頼まれたZIPの数

    void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public IEnumerator DownloadZIP(string[] names, System.Action done)
    {
        progress = 0;
        downloadProgress = 0;
        // With an empty names array the loop never runs, so done is called at once and the
        // division below never sees a zero maximum.
        downloadProgressMax = names.Length;
        Directory.CreateDirectory(Application.persistentDataPath + "/zip");

        foreach (string zipName in names)
        {
            using (WWW www = new WWW(Server.APP_ROOT + "/zip/" + zipName + ".zip"))
            {
                yield return www;
                if (www.error != null)
                {
                    Debug.LogError(zipName + ".zip 読み込み失敗:" + www.error);
                }
                else
                {
                    string zipPath = Application.persistentDataPath + "/zip/" + zipName + ".zip";
                    File.WriteAllBytes(zipPath, www.bytes);
                    Extract(zipPath, Application.persistentDataPath + "/" + zipName);
                }
            }
            downloadProgress++;
            // For example, with 4 names, progress is 2/4 = 0.5 after the second archive.
            progress = (float)downloadProgress / downloadProgressMax;
        }
        done();
    }

    // 上書きで展開
    private void Extract(string zipPath, string dir)
    {
        using (ZipArchive zip = ZipFile.OpenRead(zipPath))
        {
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string path = Path.Combine(dir, entry.FullName);
                // ExtractToFile does not create missing folders, so each entry's parent folder is
                // made first.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Entries with an empty Name are directory entries. For those, only the folder is
                // created.
                if (entry.Name != string.Empty) entry.ExtractToFile(path, true);
            }
        }
    }
}
