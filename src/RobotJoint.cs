/*
 * Drives one revolute joint: Init records the transform's rest rotation, and SetValue clamps an
 * angle in degrees to MinLimit..MaxLimit and applies it about the chosen local axis on top of that
 * rest pose.
 */
using UnityEngine;

[System.Serializable]
public class RobotJoint
{
    public Transform JointTransform;
    public enum RotationAxis { X, Y, Z }
    public RotationAxis Axis = RotationAxis.Y;

    public float MinLimit = -180f;
    public float MaxLimit = 180f;

    [HideInInspector] public float CurrentValue; // góc hiện tại (độ)
    private Quaternion baseRotation;

    public void Init()
    {
        if (JointTransform != null)
        {
            baseRotation = JointTransform.localRotation;
        }
        else
        {
            Debug.LogWarning("JointTransform is not assigned in RobotJoint!");
        }
    }

    public void SetValue(float angleDeg)
    {
        if (JointTransform == null) return;

        CurrentValue = Mathf.Clamp(angleDeg, MinLimit, MaxLimit);

        Vector3 axis = Vector3.zero;
        switch (Axis)
        {
            case RotationAxis.X: axis = Vector3.right; break;
            case RotationAxis.Y: axis = Vector3.up; break;
            case RotationAxis.Z: axis = Vector3.forward; break;
        }

        // The angle is applied on top of the rotation captured by Init, so Init must run first;
        // e.g. Axis Y with 30 gives the rest rotation then 30 degrees about local up.
        JointTransform.localRotation = baseRotation * Quaternion.AngleAxis(CurrentValue, axis);
    }

    public float GetValue() { return CurrentValue; }
}
