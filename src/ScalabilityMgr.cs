using UnityEngine;

/// <summary>
/// Decides whether this is a low-end device: too little system memory, or (measured while the
/// game runs) frames that take far longer than the target frame rate allows. The GPU memory of the
/// device cannot be read here, so it never counts as low.
/// </summary>
public static class ScalabilityMgr
{
	private const int SAMPLE_FRAMES = 120;

	private static bool m_lowEndSystemMemory = false;

	private static bool m_lowEndGPUMemory = false;

	private static bool m_lowEndGPUFillRate = false;

	private static int m_sampledFrames = 0;

	private static float m_sampledTime = 0f;

	public static void Init(int minSystemMemoryMB, int minGPUMemoryMB)
	{
		m_lowEndSystemMemory = SystemInfo.systemMemorySize < minSystemMemoryMB;
		m_lowEndGPUMemory = false;
		m_sampledFrames = 0;
		m_sampledTime = 0f;
		DBG.Log("[Scalability] system memory " + SystemInfo.systemMemorySize + " MB, minimum " + minSystemMemoryMB + " MB");
	}

	public static void GetLowEndDeviceState(out bool lowEndSystem, out bool lowEndSystemMemory, out bool lowEndGPUMemory, out bool lowEndGPUFillRate)
	{
		lowEndSystem = IsLowEndDevice();
		lowEndSystemMemory = m_lowEndSystemMemory;
		lowEndGPUMemory = m_lowEndGPUMemory;
		lowEndGPUFillRate = m_lowEndGPUFillRate;
	}

	public static bool IsLowEndDevice()
	{
		return m_lowEndSystemMemory || m_lowEndGPUMemory;
	}

	/// <summary>
	/// Averages the frame time over SAMPLE_FRAMES frames; an average slower than half the target
	/// frame rate marks the fill rate as low.
	/// </summary>
	public static void Update()
	{
		m_sampledFrames++;
		m_sampledTime += Time.unscaledDeltaTime;
		if (m_sampledFrames < SAMPLE_FRAMES)
		{
			return;
		}
		int target = (Application.targetFrameRate > 0) ? Application.targetFrameRate : 30;
		m_lowEndGPUFillRate = (m_sampledTime / m_sampledFrames) > 2f / target;
		m_sampledFrames = 0;
		m_sampledTime = 0f;
	}
}
