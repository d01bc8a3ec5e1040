/*
 * Negating all four components gives the same rotation, and MatchDirection picks the sign whose
 * dot product with reference is non-negative.
 */
using UnityEngine;

class MathUtils {
    public static Quaternion Neg(Quaternion q) {
        return new Quaternion(-q.x, -q.y, -q.z, -q.w);
    }
    
    public static Quaternion MatchDirection(Quaternion value, Quaternion reference) {
        return ((Quaternion.Dot(value, reference) >= 0f) ? value : Neg(value));
    }

    public static string ToString(Vector3 v) {
        return "(" + v.x + " " + v.y + " " + v.z + ")";
    }
}
