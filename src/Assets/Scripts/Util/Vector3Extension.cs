/*
 * Per-axis helpers for Vector3: copying, clamping, multiplying, approximate equality and folding
 * Euler angles toward -180..180.
 */
using UnityEngine;

public static class Vector3Extension {

    public static Vector3 Clone(this Vector3 original) {
        return new Vector3(original.x, original.y, original.z);
    }

    public static Vector3 Clamp(this Vector3 original, Vector3 min, Vector3 max) {
        // Max is tested first, so on an axis where min exceeds max the result is max.
        return new Vector3(
            original.x > max.x ? max.x : original.x < min.x ? min.x : original.x, 
            original.y > max.y ? max.y : original.y < min.y ? min.y : original.y, 
            original.z > max.z ? max.z : original.z < min.z ? min.z : original.z);
    }
    
    /// <summary>
    /// This is a per-axis product, not a dot product: (1,2,3) and (4,5,6) give (4,10,18).
    /// </summary>
    public static Vector3 ScalarProduct(this Vector3 original, Vector3 other) {
        return new Vector3(original.x * other.x, original.y * other.y, original.z * other.z);
    }
	
	public static bool IsAlmost(this Vector3 original, Vector3 other, float eps = 0.01f) {
		return Mathf.Abs(original.x - other.x) < eps && Mathf.Abs(original.y - other.y) < eps && Mathf.Abs(original.z - other.z) < eps;
	}
	
	/// <summary>
	/// C# % keeps the sign, so each axis lands within -360..360 before folding: 270 becomes -90,
	/// -190 becomes 170 and 540 becomes 180.
	/// </summary>
	public static Vector3 NormalizeRotation(this Vector3 original) {
		Vector3 v = new Vector3(
            original.x % 360,
            original.y % 360,
            original.z % 360);
		
		if(v.x > 180) {
			v.x = -(360 - v.x);
		}
		if(v.y > 180) {
			v.y = -(360 - v.y);
		}
		if(v.z > 180) {
			v.z = -(360 - v.z);
		}
		
		if(v.x < -180) {
			v.x = 360 + v.x;
		}
		if(v.y < -180) {
			v.y = 360 + v.y;
		}
		if(v.z < -180) {
			v.z = 360 + v.z;
		}
		return v;
	}
}
