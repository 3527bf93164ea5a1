/*
 * Checks the robot cell's parts one at a time: the CCD solver, joint limits, path planning,
 * pick-and-drop parenting, part queueing and the move coroutine. Each test builds its own small
 * hierarchy with CellScene.Node and compares poses within small tolerances. The controller tests
 * use IdleYas to get a disabled Robot2Controller. The final test instead steps the engine one
 * frame so that Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine's frame is one static loop, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartTests
{
    // A controller that the engine does not start, for the members that need no Start.
    static Robot2Controller IdleYas()
    {
        var yas = new GameObject("yas").AddComponent<Robot2Controller>();
        yas.enabled = false;
        return yas;
    }

    [Fact]
    public void SolveIK_BringsThreeJointArmToReachableFrame_AndNoJointsGiveEmptyResult()
    {
        // At zero angles the tip sits 0.5 above the elbow's base offset and 0.5 forward, so the
        // waist's Y turn and the two X joints can all move it.
        Transform waist = CellScene.Node("J1", null, Vector3.zero);
        Transform shoulder = CellScene.Node("J2", waist, new Vector3(0f, 0.5f, 0f));
        Transform elbow = CellScene.Node("J3", shoulder, new Vector3(0f, 0.5f, 0f));
        Transform tip = CellScene.Node("EE", elbow, new Vector3(0f, 0f, 0.5f));
        var joints = new[]
        {
            new RobotJoint { JointTransform = waist, Axis = RobotJoint.RotationAxis.Y },
            new RobotJoint { JointTransform = shoulder, Axis = RobotJoint.RotationAxis.X },
            new RobotJoint { JointTransform = elbow, Axis = RobotJoint.RotationAxis.X },
        };
        // Init is called before any SetValue, because SetValue turns the joint from the pose that
        // Init records.
        foreach (var j in joints) j.Init();
        // The target is the tip's pose at known angles, so it is reachable.
        joints[0].SetValue(10f);
        joints[1].SetValue(15f);
        joints[2].SetValue(-20f);
        var target = new Frame(tip.position, tip.rotation);
        // Resetting every joint to zero makes the solver start away from the target.
        foreach (var j in joints) j.SetValue(0f);

        var solver = new SolverCCD(joints, tip);
        // The second call starts from the pose the first call left. Its returned array must equal
        // the joint values now applied. Only the tip's position is asserted, within 0.005, not its
        // rotation.
        solver.SolveIK(target);
        float[] result = solver.SolveIK(target);

        Assert.True(Vector3.Distance(tip.position, target.Position) < 0.005f);
        Assert.Equal(new[] { joints[0].GetValue(), joints[1].GetValue(), joints[2].GetValue() }, result);
        // With no joints the solver returns an empty array instead of failing.
        Assert.Empty(new SolverCCD(new RobotJoint[0], tip).SolveIK(target));
    }

    [Fact]
    public void RobotJoint_SetValue_ClampsToLimitsAndTurnsAboutItsAxisFromInitPose()
    {
        Transform t = CellScene.Node("J", null, Vector3.zero);
        // The 90° yaw makes the joint's local X differ from world X. This shows the turn is about
        // the joint's own axis.
        t.localRotation = Quaternion.AngleAxis(90f, Vector3.up);
        var joint = new RobotJoint { JointTransform = t, Axis = RobotJoint.RotationAxis.X, MinLimit = -90f, MaxLimit = 90f };
        joint.Init();

        // -120 is clamped to MinLimit -90. Turning -90° about local X swings forward from (1,0,0)
        // to up, while right stays (0,0,-1).
        joint.SetValue(-120f);

        Assert.Equal(-90f, joint.GetValue());
        Assert.True(Vector3.Distance(t.forward, Vector3.up) < 1e-4f);
        Assert.True(Vector3.Distance(t.right, new Vector3(0f, 0f, -1f)) < 1e-4f);
    }

    [Fact]
    public void MotionPlanner_PathRunsFromStartToEndWithAskedCount_AndRepeatHoldsFrame()
    {
        var planner = new MotionPlanner();
        var from = new Frame(Vector3.zero, Quaternion.identity);
        var to = new Frame(new Vector3(1f, 2f, 0f), Quaternion.AngleAxis(90f, Vector3.up));

        // Five frames sit at t = 0, 0.25, 0.5, 0.75 and 1. Frame 2 is the midpoint (0.5,1,0),
        // turned 45° about Y. The ends must match exactly.
        List<Frame> path = planner.GeneratePath(from, to, 5);

        Assert.Equal(5, path.Count);
        Assert.Equal(0f, Vector3.Distance(path[0].Position, from.Position));
        Assert.True(Vector3.Distance(path[2].Position, new Vector3(0.5f, 1f, 0f)) < 1e-5f);
        Assert.True(Quaternion.Angle(path[2].Rotation, Quaternion.AngleAxis(45f, Vector3.up)) < 0.1f);
        Assert.Equal(0f, Vector3.Distance(path[4].Position, to.Position));
        Assert.Equal(0f, Quaternion.Angle(path[4].Rotation, to.Rotation));
        Assert.All(planner.RepeatFrame(to, 3), f => Assert.Equal(to.Position, f.Position));
        Assert.Equal(3, planner.RepeatFrame(to, 3).Length);
    }

    [Fact]
    public void PickDropHandler_AttachedPartFollowsEffector_DetachedPartStays()
    {
        var handler = new RobotController.PickDropHandler();
        Transform effector = CellScene.Node("EE", null, Vector3.zero);
        Transform part = CellScene.Node("Phoi", null, new Vector3(0f, 0f, 1f));

        // Attaching keeps the part's world pose, as the next assert shows.
        handler.AttachObjToArm(effector, part);
        Assert.Equal(0f, Vector3.Distance(part.position, new Vector3(0f, 0f, 1f)));
        // Yawing the effector 90° maps the part's offset (0,0,1) to (1,0,0). Added to (2,0,0),
        // that puts the part at (3,0,0).
        effector.SetPositionAndRotation(new Vector3(2f, 0f, 0f), Quaternion.AngleAxis(90f, Vector3.up));
        Assert.True(Vector3.Distance(part.position, new Vector3(3f, 0f, 0f)) < 1e-5f);

        // After detaching, moving the effector back leaves the part where it was.
        handler.DetachObj(part);
        effector.position = Vector3.zero;
        Assert.True(Vector3.Distance(part.position, new Vector3(3f, 0f, 0f)) < 1e-5f);
    }

    [Fact]
    public void EnqueuePhoi_PutsPartAtTarget3AndQueuesIt_NullIsNotQueued()
    {
        Robot2Controller yas = IdleYas();
        yas.target3 = CellScene.Node("target3", null, new Vector3(1f, 0.5f, 0f));
        Transform holder = CellScene.Node("holder", null, Vector3.zero);
        Transform part = CellScene.Node("Phoi", holder, new Vector3(0f, 2f, 0f));

        // A null part leaves the queue empty.
        yas.EnqueuePhoi(null);
        Assert.False(yas.HasPhoiAtTarget3());

        yas.EnqueuePhoi(part);
        // Moving the old holder afterwards shows the queued part no longer follows it.
        holder.position = new Vector3(5f, 5f, 5f);
        Assert.True(yas.HasPhoiAtTarget3());
        Assert.Equal(0f, Vector3.Distance(part.position, yas.target3.position));
    }

    [Fact]
    public void MoveObject_EndsOnTargetPose_AndDestroysWhenAsked()
    {
        Robot2Controller yas = IdleYas();
        Transform from = CellScene.Node("from", null, Vector3.zero);
        Transform to = CellScene.Node("to", null, new Vector3(0f, 1f, 0f));
        to.rotation = Quaternion.AngleAxis(90f, Vector3.up);
        Transform part = CellScene.Node("Phoi", null, new Vector3(7f, 7f, 7f));

        // The coroutine only advances inside CellTests.RunWatching. The pose is asserted after
        // that call returns.
        yas.StartCoroutine(yas.MoveObject(part, from, to, 0.5f));
        CellTests.RunWatching();
        Assert.True(Vector3.Distance(part.position, to.position) < 1e-5f);
        Assert.True(Quaternion.Angle(part.rotation, to.rotation) < 0.1f);
        Assert.False(part == null);

        yas.StartCoroutine(yas.MoveObject(part, to, from, 0.5f, true));
        CellTests.RunWatching();
        // Unity's == reports a destroyed object as null, so this checks the destroy flag.
        Assert.True(part == null);
    }

    [Fact]
    public void Robot2Controller_StartWithoutEndEffectorB_DisablesItself()
    {
        var yas = new GameObject("yas").AddComponent<Robot2Controller>();
        Transform joint = CellScene.Node("J1", yas.transform, Vector3.zero);
        yas.Joints = new[] { new RobotJoint { JointTransform = joint } };
        yas.EndEffectorA = CellScene.Node("EndEffectorA", joint, Vector3.zero);
        yas.armAnimator = yas.gameObject.AddComponent<Animator>();

        // Only EndEffectorA is set, so the Start run by this step finds no EndEffectorB and
        // disables the controller.
        Engine.Step(CellScene.FrameTime);

        Assert.False(yas.enabled);
    }
}
