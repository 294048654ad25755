/*
 * Shows a debug overlay of frame rate and memory figures on this object's Text component.
 * profileStatus samples garbage-collection and managed-memory state on every frame. The text
 * itself is rebuilt only once every 61 frames, when a new average frame rate is ready. Between
 * refreshes Update returns early, so the overlay keeps its last contents.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using VelriNex;

public class Console : MonoBehaviour {
	private UnityEngine.UI.Text uiText;

	int fpsCnt;
	float fps;
	float fpsSum;
	float fpsAve;

	public const int SIZE_KB = 1024;               //  KiB
	public const int SIZE_MB = SIZE_KB * SIZE_KB;  //  MiB

	long		m_UsedMemSize;      // 最終使用メモリサイズ
	long		m_MaxUsedMemSize;   // 使用メモリ最大サイズ
	long		m_CollectMemSize;   // GC時のメモリ使用量
	float		m_LastCollectTime;  // 最終GC時間
	float		m_LastCollectNum;   // GC回数
	float		m_CollectDeltaTime; // 前回のGC発生からの経過時間
	float		m_LastCollectDeltaTime; // 最後に発生したGC間の経過時間
	long		m_AllocRate;            // メモリ確保率
	long		m_LastAllocMemSize;     // 最終メモリ確保
	/// <summary>
	/// The very negative start value means the first profileStatus call already passes the
	/// 0.3-second allocation check.
	/// </summary>
	float		m_LastAllocSet = -9999; // 最終メモリ確保時間

	void Start () {
		uiText = this.GetComponent<UnityEngine.UI.Text>();
		fpsCnt = 0;
		fps = 0.0f;
		fpsSum = 0.0f;
		fpsAve = 0.0f;
	}


	string data;

	void Update () {
		StringBuilder stb = new StringBuilder();

        // Sampling runs before the early return, so the GC and memory stats are tracked on every
        // frame, not just on refresh frames.
        profileStatus();

		fps = 1.0f / Time.deltaTime;
		fpsCnt++;
		// fpsCnt counts 1 to 60 while it adds samples, and on the 61st frame it divides the sum of
		// those 60 samples by 60. That frame's own fps is not added to the sum.
		if (fpsCnt > 60) {
			fpsAve = fpsSum / 60.0f;
			fpsCnt = 0;
			fpsSum = 0;
		} else {
			fpsSum += fps;
			return;
		}

        stb.AppendLine(fpsAve.ToString("0.000") + " FPS ave");
		stb.AppendLine ("UsedMem:" + ((float)m_UsedMemSize / SIZE_MB).ToString ("0.00") + "MB");
		stb.AppendLine ("MAXUsedMem:" + ((float)m_MaxUsedMemSize / SIZE_MB).ToString ("0.00") + "MB");
		stb.AppendLine ("UsedProgHeap:" + ((float)Profiler.usedHeapSize / SIZE_MB).ToString ("0.00") + "MB");
		stb.AppendLine ("MonoUsed:" + ((float)Profiler.GetMonoUsedSize () / SIZE_MB).ToString ("0.00") + "MB");
		stb.AppendLine ("MonoHeap:" + ((float)Profiler.GetMonoHeapSize () / SIZE_MB).ToString ("0.00") + "MB");
		stb.AppendLine ("TotalAllocMem:" + ((float)Profiler.GetTotalAllocatedMemory () / SIZE_MB).ToString ("0.00") + "MB");

		stb.AppendLine ("TextureSizeOnMem:" + ((float)Util.texAmountSize/( SIZE_MB)).ToString("0.00") + "MB");
		stb.AppendLine ("audioSizeOnMem:" + ((float)SoundManager.soundAmountSize/( SIZE_MB)).ToString ("0.00") + "MB");

		stb.AppendLine ("CollectMemSize:" + m_CollectMemSize);
		stb.AppendLine ("CollectDeltaTime:" + (m_CollectDeltaTime)+"/"+(m_LastCollectDeltaTime));
		stb.AppendLine ("AllocRate:" + m_AllocRate);
		uiText.text = stb.ToString();
	}

	// ステータスを取得する
	void profileStatus()
	{
		// The count of generation-0 collections goes up whenever a collection has happened since
		// the last frame.
		int newCollectNum = System.GC.CollectionCount(0);
		if (m_LastCollectNum != newCollectNum)
		{   // GCを検知
            m_LastCollectNum = newCollectNum;
			m_CollectDeltaTime = Time.realtimeSinceStartup - m_LastCollectTime; // 差分を記録
			m_LastCollectTime = Time.realtimeSinceStartup;
			m_LastCollectDeltaTime = Time.deltaTime;
			// m_UsedMemSize has not been updated yet, so this saves the managed size sampled on
			// the frame before the collection was seen.
			m_CollectMemSize = m_UsedMemSize;
		}

		m_UsedMemSize = System.GC.GetTotalMemory(false);
		if (m_UsedMemSize >= m_MaxUsedMemSize) m_MaxUsedMemSize = m_UsedMemSize;

		if (Time.realtimeSinceStartup - m_LastAllocSet > 0.3f)
		{   // 更新期間(300ms)あける
			// The change in managed memory over at least 300 ms is found here, for example
			// 5,000,000 then 5,200,000 bytes gives 200,000. A drop caused by a collection gives a
			// negative value, which leaves the last rate in place.
			long newAllocSize = m_UsedMemSize - m_LastAllocMemSize; // 差分を記録
            m_LastAllocMemSize = m_UsedMemSize;
			m_LastAllocSet = Time.realtimeSinceStartup;

            if (newAllocSize >= 0)
            {   // プラスの時のみ記録
                m_AllocRate = newAllocSize;
            }
		}
	}

}
