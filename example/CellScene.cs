// The engine's part: builds the robot cell in code, as the scene would, and steps frames until no
// coroutine is left.
using System;
using UnityEngine;

public static class CellScene
{
    public const float FrameTime = 0.02f;

    static void Main()
    {
        Build();
        while (Engine.Step(FrameTime)) { }
        Console.WriteLine($"{Time.frameCount} frames run, {Time.time:F2} s simulated");
    }

    // ============================================================
    // SCENE
    // ============================================================
    public static RobotManager Build()
    {
        // YAS: the arm stands on the rail carriage, which runs along X from LinearHome to linearTarget4.
        var yas = new GameObject("yas").AddComponent<Robot2Controller>();
        yas.LinearHome = Node("LinearHome", null, new Vector3(0f, 0f, 0f));
        yas.linearTarget4 = Node("linearTarget4", null, new Vector3(2f, 0f, 0f));
        yas.LinearBase = Node("LinearBase", null, yas.LinearHome.position);
        yas.Joints = Arm(yas.LinearBase, out Transform wrist);
        // Both grippers sit at the wrist centre, turned a quarter apart.
        yas.EndEffectorA = Node("EndEffectorA", wrist, Vector3.zero);
        yas.EndEffectorB = Node("EndEffectorB", wrist, Vector3.zero);
        yas.EndEffectorB.localRotation = Quaternion.AngleAxis(90f, Vector3.forward);
        yas.target3 = Node("target3", null, new Vector3(0f, 0.6f, 0.75f));
        yas.target4 = Node("target4", null, new Vector3(1.8f, 0.6f, 0.7f));
        yas.target42 = Node("target42", null, new Vector3(2.2f, 0.6f, 0.7f));
        yas.target7 = Node("target7", null, new Vector3(2.5f, 0.9f, 0.4f));
        yas.target8 = Node("target8", null, new Vector3(2.7f, 0.5f, 0.3f));
        yas.target51 = Node("target51", null, new Vector3(3f, 0.5f, -0.8f));
        yas.target52 = Node("target52", null, new Vector3(4f, 0.5f, -0.8f));
        yas.PhoiForBPrefab = new GameObject("PhoiForB").transform;
        yas.armAnimator = yas.gameObject.AddComponent<Animator>();

        // ABB: stands across target3 from the rail, facing it, with its stack on its left.
        var abb = new GameObject("abb").AddComponent<RobotController>();
        Transform abbBase = Node("AbbBase", null, new Vector3(0f, 0f, 1.5f));
        abbBase.rotation = Quaternion.AngleAxis(180f, Vector3.up);
        abb.Joints = Arm(abbBase, out Transform abbWrist);
        abb.EndEffector = Node("EndEffector", abbWrist, Vector3.zero);
        abb.PhoiPrefab = new GameObject("Phoi").transform;
        abb.StackBase = Node("StackBase", null, new Vector3(0.6f, 0.4f, 1f));
        abb.PhoiHeight = 0.05f;
        abb.stackCount = 3;
        abb.PlaceTarget = yas.target3;
        abb.armAnimator = abb.gameObject.AddComponent<Animator>();
        yas.robot1 = abb;

        var manager = new GameObject("RobotManager").AddComponent<RobotManager>();
        manager.abb = abb;
        manager.yas = yas;
        return manager;
    }

    // A six-axis arm: waist, shoulder and elbow, then a wrist whose three axes meet at one point.
    static RobotJoint[] Arm(Transform root, out Transform wrist)
    {
        Transform waist = Node("J1", root, new Vector3(0f, 0.3f, 0f));
        Transform shoulder = Node("J2", waist, new Vector3(0f, 0.2f, 0f));
        Transform elbow = Node("J3", shoulder, new Vector3(0f, 0.6f, 0f));
        Transform wrist1 = Node("J4", elbow, new Vector3(0f, 0f, 0.5f));
        Transform wrist2 = Node("J5", wrist1, Vector3.zero);
        wrist = Node("J6", wrist2, Vector3.zero);
        return new[]
        {
            new RobotJoint { JointTransform = waist, Axis = RobotJoint.RotationAxis.Y },
            new RobotJoint { JointTransform = shoulder, Axis = RobotJoint.RotationAxis.X },
            new RobotJoint { JointTransform = elbow, Axis = RobotJoint.RotationAxis.X },
            new RobotJoint { JointTransform = wrist1, Axis = RobotJoint.RotationAxis.Z },
            new RobotJoint { JointTransform = wrist2, Axis = RobotJoint.RotationAxis.X },
            new RobotJoint { JointTransform = wrist, Axis = RobotJoint.RotationAxis.Y },
        };
    }

    // An empty object under `parent` (null: the scene root) at `localPosition`.
    public static Transform Node(string name, Transform parent, Vector3 localPosition)
    {
        Transform node = new GameObject(name).transform;
        node.SetParent(parent);
        node.localPosition = localPosition;
        return node;
    }
}
