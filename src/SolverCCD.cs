/*
 * Solves inverse kinematics by cyclic coordinate descent on the live joint transforms: SolveIK
 * turns each joint, from the tip back to the base, a small clamped and smoothed step toward the
 * target position, then AlignOrientation turns the last three joints toward the target rotation.
 * The pose is left in the joints, so each call starts from where the previous one stopped.
 */
using UnityEngine;

// Lấy giá trị trả về quay các joint
public class SolverCCD
{
    public RobotJoint[] Joints;
    public Transform EndEffector;
    public int MaxIterations = 40;
    public float PositionTolerance = 0.001f;
    public float OrientationToleranceDeg = 3f;
    public float MaxStepDegrees = 2f;
    public float WristMaxStepDegrees = 1f;
    [Range(0f, 1f)] public float SmoothFactor = 0.5f;
    public float ProjectionEpsilon = 1e-6f;

    public SolverCCD(RobotJoint[] joints, Transform endEffector)
    {
        Joints = joints;
        EndEffector = endEffector;
    }

    public float[] SolveIK(Frame target)
    {
        int n = Joints != null ? Joints.Length : 0;
        float[] result = new float[n];
        // With null Joints this returns an empty array, and with no EndEffector an array of zeros,
        // without touching the pose.
        if (Joints == null || n == 0 || EndEffector == null) return result;

        for (int iter = 0; iter < MaxIterations; iter++)
        {
            if (Vector3.Distance(EndEffector.position, target.Position) <= PositionTolerance)
                break;

            // Tip-to-base order means each joint sees the end-effector position after the joints
            // beyond it have already moved in this pass.
            for (int i = n - 1; i >= 0; i--)
            {
                Transform jt = Joints[i].JointTransform;
                Vector3 toEE = EndEffector.position - jt.position;
                Vector3 toTarget = target.Position - jt.position;

                // Skips a joint sitting on the end effector or the target, where no direction is
                // defined.
                if (toEE.sqrMagnitude < 1e-12f || toTarget.sqrMagnitude < 1e-12f)
                    continue;

                Vector3 axisWorld = GetJointAxisWorld(Joints[i], jt);

                float deltaAngle = SignedAngleBetweenVectorsProjected(
                    toEE, toTarget, axisWorld, ProjectionEpsilon);

                // The last three joints act as the wrist and take smaller steps; with n = 6 that
                // is indices 3 to 5.
                float stepLimit = (i >= n - 3) ? WristMaxStepDegrees : MaxStepDegrees;
                float clampedDelta = Mathf.Clamp(deltaAngle, -stepLimit, stepLimit);

                float curVal = Joints[i].GetValue();
                float desired = curVal + clampedDelta;
                // With SmoothFactor 0.5, a joint at 10 with a 2 degree clamped delta goes to 11.
                float newVal = Mathf.Lerp(curVal, desired, SmoothFactor);
                newVal = Mathf.Clamp(newVal, Joints[i].MinLimit, Joints[i].MaxLimit);

                Joints[i].SetValue(newVal);
            }
        }

        // Runs even when the loop ended on MaxIterations without reaching PositionTolerance.
        AlignOrientation(target);
        for (int i = 0; i < n; i++)
            result[i] = Joints[i].GetValue();

        return result;
    }

    private void AlignOrientation(Frame target)
    {
        int n = Joints.Length;
        if (n == 0) return;

        // Nếu orientation đã khớp thì thôi
        if (Quaternion.Angle(EndEffector.rotation, target.Rotation) <= OrientationToleranceDeg)
            return;

        int start = Mathf.Max(0, n - 3); // 3 khớp cuối

        // At most 12 sweeps, stopping early once within OrientationToleranceDeg.
        for (int sweep = 0; sweep < 12; sweep++)
        {
            for (int i = n - 1; i >= start; i--)
            {
                Transform jt = Joints[i].JointTransform;
                Vector3 axisWorld = GetJointAxisWorld(Joints[i], jt);

                // Recomputed for each joint because EndEffector.rotation changes as every wrist
                // joint turns.
                Quaternion errorQ = target.Rotation * Quaternion.Inverse(EndEffector.rotation);
                errorQ.ToAngleAxis(out float deg, out Vector3 axis);

                // ToAngleAxis gives 0 to 360, so 350 becomes -10, the shorter way round.
                if (deg > 180f) deg -= 360f;
                if (float.IsNaN(deg) || Mathf.Abs(deg) < 1e-4f) continue;

                // chiếu sai số xoay lên trục xoay của khớp hiện tại
                float sign = Mathf.Sign(Vector3.Dot(axis, axisWorld));
                // Only the sign of the axis agreement is kept, so the whole error is applied along
                // the joint axis before both clamps; a -10 degree error with WristMaxStepDegrees 1
                // becomes -1 before smoothing.
                float delta = Mathf.Clamp(deg * sign, -5f, 5f); // giới hạn bước xoay
                float clampedDelta = Mathf.Clamp(delta, -WristMaxStepDegrees, WristMaxStepDegrees);

                float curVal = Joints[i].GetValue();
                float desired = curVal + clampedDelta;
                float newVal = Mathf.Lerp(curVal, desired, SmoothFactor);
                newVal = Mathf.Clamp(newVal, Joints[i].MinLimit, Joints[i].MaxLimit);

                Joints[i].SetValue(newVal);
            }

            // nếu đã đóng được orientation thì dừng sớm
            if (Quaternion.Angle(EndEffector.rotation, target.Rotation) <= OrientationToleranceDeg)
                break;
        }
    }

    // Lấy trục đang quay
    private Vector3 GetJointAxisWorld(RobotJoint joint, Transform jointT)
    {
        switch (joint.Axis)
        {
            case RobotJoint.RotationAxis.X: return jointT.right;
            case RobotJoint.RotationAxis.Y: return jointT.up;
            case RobotJoint.RotationAxis.Z: return jointT.forward;
            default: return jointT.up;
        }
    }

    /// <summary>
    /// Signed angle about the axis between the parts of v1 and v2 perpendicular to it; returns 0
    /// when either part is shorter than the square root of eps, where the joint cannot steer that
    /// direction.
    /// </summary>
    private static float SignedAngleBetweenVectorsProjected(
          Vector3 v1, Vector3 v2, Vector3 axis, float eps)
    {
        Vector3 p1 = Vector3.ProjectOnPlane(v1, axis);
        Vector3 p2 = Vector3.ProjectOnPlane(v2, axis);

        if (p1.sqrMagnitude < eps || p2.sqrMagnitude < eps)
            return 0f;

        return Vector3.SignedAngle(p1, p2, axis.normalized);
    }
}
