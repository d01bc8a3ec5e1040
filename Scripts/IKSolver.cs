using UnityEngine;

/// <summary>
/// Two-bone solver. It rotates bone1 and bone2 so bone3 meets target, then also writes the
/// positions of bone2 and bone3.
/// </summary>
public class IKSolver {
    // Solves the bone chain specified using "inverse kinematics" IK
    // Control of the solved bones is done by applying ONLY rotations to bones.
    // The position of bone1 cannot be changed, otherwise the target cannot be reached.
    // bone2target determines where bone2 _should_ be.
    public static void Solve(Transform bone1, Transform bone2, Transform bone3, Vector3 target, Vector3 bone2target) {
        // Triangle vertices: bone1=HipT, bone3=AnkleT, bone2=KneeT

        // all calculations are done in global space
        Vector3 vNormal = Vector3.Cross(bone3.position - bone1.position, 
            Vector3.Cross(bone3.position - bone1.position, 
                bone3.position - bone2target));
        
        // vNormal is the part of the bone2target offset that is perpendicular to the hip-ankle
        // line, and it picks the bend side. When that part is near zero, a direction perpendicular
        // to both the axis and Vector3.left is used instead.
        if (vNormal.magnitude < 0.0001f) {
            vNormal = Vector3.Cross(bone3.position - bone1.position, Vector3.left);
        }
        vNormal.Normalize();

        // find bone lengths
        Vector3 v = bone2.position - bone1.position;
        // Lengths come from the current pose, so they stay whatever the transforms hold right now.
        float thighLength = v.magnitude;
        float shinLength = (bone3.position - bone2.position).magnitude;

        // find hip and ankle positions
        Vector3 pHip = bone1.position;
        Vector3 pAnkle = target;

        // find intersection point
        Vector3 pKnee = findKnee(pHip, pAnkle, thighLength, shinLength, vNormal);

        // find rotor rotation
        var hipRot = Quaternion.FromToRotation(bone2.position - bone1.position, pKnee - pHip) * bone1.rotation;

        // A NaN rotation means the input was degenerate. Returning here leaves every transform
        // untouched.
        if (float.IsNaN(hipRot.x)) {
            Debug.LogWarning("hipRot=" + hipRot + " pHip=" + pHip + " pAnkle=" + pAnkle + " fThighLength=" + thighLength + " fShinLength=" + shinLength + " vKneeDir=" + vNormal);
            return;
        }

        // set hip rotation
        bone1.rotation = hipRot;

        // find knee rotation
        bone2.rotation = Quaternion.FromToRotation(bone3.position - bone2.position, target - pKnee) * bone2.rotation;

        // move stuff
        bone2.position = pKnee;
        bone3.position = target;
    }

    private static string ToStr(Vector3 v) {
        return "(" + v.x + " " + v.y + " " + v.z + ")";
    }

    /// <summary>
    /// The knee lies where a sphere of radius fThigh around the hip meets a sphere of radius fShin
    /// around the ankle. vKneeDir picks the point on that circle.
    /// </summary>
    private static Vector3 findKnee(Vector3 pHip, Vector3 pAnkle, float fThigh, float fShin, Vector3 vKneeDir) {
        Vector3 vAxis = pAnkle - pHip;
        float fAxisLen = vAxis.magnitude;

        // The 0.999 and 1.001 margins keep the square root argument below positive.
        float fLengthMax = (fThigh + fShin) * 0.999f;
        float fLengthMin = Mathf.Abs(fThigh - fShin) * 1.001f;
        bool validLen = true;

        // When the target is out of reach, the knee is put fThigh along the axis, so the limb
        // points straight at the target.
        if (fAxisLen > fLengthMax) {
            validLen = false;
        } else if (fAxisLen < fLengthMin) {
            // When the target is too close, the ankle is pushed out along the same direction to
            // the minimum distance.
            pAnkle = pHip + vAxis.normalized * fLengthMin;
            vAxis = pAnkle - pHip;
            fAxisLen = fLengthMin;
        }

        // Law of cosines. Thigh 3, shin 4 and axis 5 give (25+9-16)/10 = 1.8 from the hip, and an
        // offset of sqrt(9-3.24) = 2.4.
        float fDistHip = validLen ? ((fAxisLen * fAxisLen + fThigh * fThigh - fShin * fShin) / (2.0f * fAxisLen)) : fThigh;
        Vector3 pKnee = pHip + fDistHip * vAxis.normalized;
        if (validLen) {
            Vector3 vPlaneNormal = Vector3.Cross(vKneeDir, vAxis);
            // r is vKneeDir with its component along the axis removed.
            Vector3 r = Vector3.Cross(vAxis, vPlaneNormal);
            float fDistAxis = Mathf.Sqrt(fThigh*fThigh - fDistHip*fDistHip);
            pKnee += fDistAxis * r.normalized;
        }
        return pKnee;
    }

    /// <summary>
    /// Clamps both ends of the range instead of straightening, so the knee is always offset from
    /// the axis by fDistAxis.
    /// </summary>
    private static Vector3 findKneeFixed(Vector3 pHip, Vector3 pAnkle, float fThigh, float fShin, Vector3 vKneeDir) {
        Vector3 vAxis = pAnkle - pHip;
        float fAxisLen = vAxis.magnitude;

        // Maximum length adjustment
        float fLengthMax = (fThigh + fShin) * 0.999f;
        if (fAxisLen > fLengthMax) {
            pAnkle = pHip + vAxis.normalized * fLengthMax;
            vAxis = pAnkle - pHip;
            fAxisLen = fLengthMax;
        }

        // Minimum length adjustment
        float fLengthMin = Mathf.Abs(fThigh - fShin) * 1.001f;
        if (fAxisLen < fLengthMin) {
            pAnkle = pHip + vAxis.normalized * fLengthMin;
            vAxis = pAnkle - pHip;
            fAxisLen = fLengthMin;
        }

        float fDistHip = ((fAxisLen * fAxisLen + fThigh * fThigh - fShin * fShin) / (2.0f * fAxisLen));
        float fDistAxis = Mathf.Sqrt(fThigh * fThigh - fDistHip * fDistHip);
        Vector3 vPlaneNormal = Vector3.Cross(vKneeDir, vAxis);
        Vector3 vDistAxis = Vector3.Cross(vAxis, vPlaneNormal);

        return pHip + fDistHip * vAxis.normalized + fDistAxis * vDistAxis.normalized;
    }
}
