using UnityEngine;

/// <summary>Copies pixel blocks between pixel buffers (for building a texture atlas).</summary>
public static class ImageMerger
{
	/// <summary>
	/// Copies a w×h block from src (srcWidth pixels a row, from srcX, srcY) into dst (dstWidth
	/// pixels a row, at dstX, dstY).
	/// </summary>
	public static void SetPixels32_src32(Color32[] dst, int dstWidth, int dstX, int dstY, int w, int h, Color32[] src, int srcX, int srcY, int srcWidth)
	{
		for(int y = 0; y < h; ++y)
		{
			System.Array.Copy(src, (srcY + y) * srcWidth + srcX, dst, (dstY + y) * dstWidth + dstX, w);
		}
	}
}
