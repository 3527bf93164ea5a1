using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CellTests
{
    // Steps the scene to its end, keeping the last pose of each watched object before it is destroyed.
    // A run that never ends fails after MaxFrames.
    internal static Dictionary<Transform, Vector3> RunWatching(params Func<Transform>[] watched)
    {
        const int MaxFrames = 20000;
        var lastPositions = new Dictionary<Transform, Vector3>();
        int frames = 0;
        do
        {
            foreach (Func<Transform> get in watched)
            {
                Transform t = get();
                if (t != null) lastPositions.TryAdd(t, t.position);
            }
            foreach (Transform t in lastPositions.Keys.ToList())
            {
                if (t != null) lastPositions[t] = t.position;
            }
        }
        while (Engine.Step(CellScene.FrameTime) && ++frames < MaxFrames);
        Assert.True(frames < MaxFrames, "the coroutines did not finish");
        return lastPositions;
    }

    // A scene whose controllers have started, with the manager left out.
    static RobotManager StartedCellWithoutManager()
    {
        RobotManager manager = CellScene.Build();
        manager.enabled = false;
        Engine.Step(CellScene.FrameTime);
        return manager;
    }

    [Fact]
    public void CellCycle_HandsEachStackPartOverOnce_AndBothLoopsFinish()
    {
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        RobotManager manager = CellScene.Build();
        Dictionary<Transform, Vector3> seen;
        try
        {
            seen = RunWatching(() => manager.abb.LastStackObject, () => manager.yas.currentPhoiFromAbbB);
        }
        finally
        {
            Console.SetOut(console);
        }

        string output = log.ToString();
        List<Transform> parts = seen.Keys.Where(t => t.name.StartsWith("Phoi_")).ToList();
        Assert.Equal(manager.abb.stackCount, parts.Count);
        foreach (Transform part in parts)
        {
            Assert.Single(output.Split('\n'), line => line.StartsWith($"[AttachA] {part.name} "));
        }
        Assert.Equal(manager.abb.stackCount, seen.Keys.Count(t => t.name.StartsWith("PhoiForB_")));
        Assert.All(seen.Keys, t => Assert.True(t == null));
        Assert.Contains("ABB hoàn thành tất cả vòng", output);
        Assert.Contains("YAS hoàn thành tất cả vòng", output);
    }

    [Fact]
    public void AbbCycle_PutsTopPartOfStackAtPlaceTarget()
    {
        RobotController abb = StartedCellWithoutManager().abb;

        abb.StartCoroutine(abb.RunStepsExternal());
        RunWatching();

        Assert.Equal($"{abb.PhoiPrefab.name}_{abb.stackCount - 1}", abb.LastStackObject.name);
        Assert.True(Vector3.Distance(abb.LastStackObject.position, abb.PlaceTarget.position) < 0.03f);
    }

    [Fact]
    public void YasCycle_PutsPartAtTarget42AndCopyAtTarget8_RailBackHome_NoConveyorPartLeavesPart2Done()
    {
        Robot2Controller yas = StartedCellWithoutManager().yas;
        // A home pose away from the zero angles, which the arm keeps when the rail moves.
        yas.Joints[1].SetValue(30f);
        yas.Joints[2].SetValue(60f);
        yas.Joints[4].SetValue(-90f);
        Transform part = new GameObject("Phoi").transform;
        yas.EnqueuePhoi(part);

        yas.StartCoroutine(yas.RunStepsExternal());
        Transform copy = yas.currentPhoiFromAbbB;
        Vector3 tipB = yas.EndEffectorB.position;
        // The third watch records gripper B's largest move in one frame and watches no object.
        float largestStepB = 0f;
        Dictionary<Transform, Vector3> last = RunWatching(() => part, () => copy, () =>
        {
            largestStepB = Math.Max(largestStepB, Vector3.Distance(tipB, yas.EndEffectorB.position));
            tipB = yas.EndEffectorB.position;
            return null;
        });

        Assert.True(Vector3.Distance(last[part], yas.target42.position) < 0.03f);
        Assert.True(Vector3.Distance(last[copy], yas.target8.position) < 0.03f);
        Assert.True(part == null && copy == null);
        Assert.True(Vector3.Distance(yas.LinearBase.position, yas.LinearHome.position) < 1e-4f);
        Assert.True(yas.IsPart2Done);
        // Gripper B sets off from the home pose at linearTarget4, so its tip never jumps in a frame.
        Assert.True(largestStepB < 0.05f);
    }
}
