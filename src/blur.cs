using UnityEngine;

/// <summary>
/// Grows and blurs the road of a road map. The road is the alpha channel; the colour is copied from
/// the source.
/// </summary>
[System.Serializable]
public class blur : MonoBehaviour {

	/// <summary>
	/// Each pixel of target takes the highest source alpha within width pixels, so the road grows by
	/// width pixels on every side.
	/// </summary>
	public virtual void ExpandTexture(int width, Texture2D target, Texture2D source) {
		Filter(width, target, source, true);
	}

	/// <summary>
	/// Each pixel of target takes the mean source alpha within level pixels.
	/// </summary>
	public virtual void SmoothTexture(int level, Texture2D target, Texture2D source) {
		Filter(level, target, source, false);
	}

	// One pass along x, then one along y, over a window of radius pixels either side.
	private void Filter(int radius, Texture2D target, Texture2D source, bool max) {
		int w = source.width;
		int h = source.height;
		Color[] pixels = source.GetPixels();
		float[] alpha = new float[w * h];
		for (int i = 0; i < alpha.Length; i++) alpha[i] = pixels[i].a;
		alpha = Pass(Pass(alpha, w, h, radius, max, 1, w), w, h, radius, max, w, 1);
		for (int i = 0; i < alpha.Length; i++) pixels[i].a = alpha[i];
		target.SetPixels(pixels);
		target.Apply();
	}

	// step is the index distance between neighbours in the pass; line, between lines.
	private float[] Pass(float[] alpha, int w, int h, int radius, bool max, int step, int line) {
		float[] result = new float[alpha.Length];
		int length = step == 1 ? w : h;
		int lines = step == 1 ? h : w;
		for (int l = 0; l < lines; l++) {
			for (int i = 0; i < length; i++) {
				float value = 0;
				int from = Mathf.Max(0, i - radius);
				int to = Mathf.Min(length - 1, i + radius);
				for (int k = from; k <= to; k++) {
					float a = alpha[l * line + k * step];
					value = max ? Mathf.Max(value, a) : value + a;
				}
				result[l * line + i * step] = max ? value : value / (to - from + 1);
			}
		}
		return result;
	}
}
