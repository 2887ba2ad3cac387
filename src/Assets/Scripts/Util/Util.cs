/*
 * Shared helpers: callback delegate types, easing functions with AnimationFunction's (t, b, c, d)
 * signature, hex colour conversion, int-array comparison, time formatting and id generation. Each
 * easing function clamps t to [0, d], so every one of them gives b at t = 0 and b + c at t = d.
 */
using UnityEngine;
using System;
using System.Globalization;

public static class Util {

	public delegate void GenericCallback();
	public delegate float AnimationFunction(float t, float b, float c, float d);

	// Penner's easing: time, begin, change, duration (time is held within the duration)
	public static float EaseInOut(float t, float b, float c, float d) {
		// t is scaled to [0, 2]. The first half accelerates and the second decelerates. For
		// example, t = d/4 becomes 0.5 and gives b + 0.125c.
		t = Mathf.Clamp(t, 0, d) / (d * 0.5f);
		if(t < 1) {
			return c * 0.5f * t * t + b;
		}
		t -= 1;
		return -c * 0.5f * (t * (t - 2) - 1) + b;
	}

	public static float ElasticEaseIn(float t, float b, float c, float d) {
		t = Mathf.Clamp(t, 0, d) / d;
		if(t <= 0) {
			return b;
		}
		if(t >= 1) {
			return b + c;
		}
		// The period is 0.3 of the duration. The quarter-period shift makes the sine -1 at the
		// end, so the curve meets b + c.
		float p = d * 0.3f;
		t -= 1;
		return -(float)(c * Math.Pow(2, 10 * t) * Math.Sin((t * d - p * 0.25f) * (2 * Math.PI) / p)) + b;
	}

	public static float ElasticEaseOut(float t, float b, float c, float d) {
		t = Mathf.Clamp(t, 0, d) / d;
		if(t <= 0) {
			return b;
		}
		if(t >= 1) {
			return b + c;
		}
		float p = d * 0.3f;
		return (float)(c * Math.Pow(2, -10 * t) * Math.Sin((t * d - p * 0.25f) * (2 * Math.PI) / p)) + c + b;
	}

	public static float BounceEaseOut(float t, float b, float c, float d) {
		t = Mathf.Clamp(t, 0, d) / d;
		// Four parabolic segments end at 1, 2 and 2.5 over 2.75. 7.5625 is 2.75 squared, so the
		// first segment reaches c at t = 1/2.75.
		if(t < 1 / 2.75f) {
			return c * (7.5625f * t * t) + b;
		}
		if(t < 2 / 2.75f) {
			t -= 1.5f / 2.75f;
			return c * (7.5625f * t * t + 0.75f) + b;
		}
		if(t < 2.5f / 2.75f) {
			t -= 2.25f / 2.75f;
			return c * (7.5625f * t * t + 0.9375f) + b;
		}
		t -= 2.625f / 2.75f;
		return c * (7.5625f * t * t + 0.984375f) + b;
	}

	// "RRGGBB"
	public static Color FromHex(string hex) {
		// Alpha is always 1. For example, "FF8000" gives (1, 0.502, 0).
		return new Color(HexByte(hex, 0), HexByte(hex, 2), HexByte(hex, 4), 1f);
	}

	private static float HexByte(string hex, int index) {
		return int.Parse(hex.Substring(index, 2), NumberStyles.HexNumber) / 255f;
	}

	public static string ToHex(Color color) {
		// Each channel is rounded to 0–255. Alpha is dropped.
		return string.Format("{0:X2}{1:X2}{2:X2}", (int)Mathf.Round(color.r * 255), (int)Mathf.Round(color.g * 255), (int)Mathf.Round(color.b * 255));
	}

	public static bool CompareIntArray(int[] a, int[] b) {
		if(a == null || b == null) {
			// Both null gives true. Only one null gives false.
			return a == b;
		}
		if(a.Length != b.Length) {
			return false;
		}
		for(int i = 0; i < a.Length; i++) {
			if(a[i] != b[i]) {
				return false;
			}
		}
		return true;
	}

	public static void ShowInterstitial() {
		MarketingManager.GetInstance().ShowInterstitial();
	}

	// total seconds as H:MM:SS
	public static string ToTimeInterval(int seconds) {
		// For example, 3725 gives "1:02:05". Hours are not padded.
		return string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
	}

	// An id of its own for each install
	public static string GenerateUniqueId() {
		// The "N" format gives 32 hex digits with no hyphens.
		return System.Guid.NewGuid().ToString("N");
	}
}
