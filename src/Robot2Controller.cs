/*
 * Drives one jointed arm that has two end effectors through a fixed, scripted sequence that
 * carries parts between target transforms. BuildSteps turns the targets into a list of Step
 * records: Cartesian paths from MotionPlanner, joint-space moves, attach and detach actions, and
 * moves of the base along a linear axis. RunStepsExternal then walks that list as a coroutine and
 * dispatches each record by its type. Cartesian frames are solved by one of two CCD solvers, one
 * per effector, and every joint write updates lastAppliedAngles so the next move blends from the
 * last commanded pose. Start must run first, because it builds the solvers, planner and pick/drop
 * handler the steps rely on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Robot2Controller : MonoBehaviour
{
    [Header("Joints Setup")]
    public RobotJoint[] Joints;

    [Header("Motion Settings")]
    public int Steps = 80;
    /// <summary>
    /// Seconds waited after each frame of DoMove and DoMoveToJoints. A MoveJoints step with a
    /// positive duration overwrites it with duration / Steps (1 s / 80 = 0.0125 s), and later
    /// Cartesian moves keep that pace.
    /// </summary>
    public float StepDelay = 0.02f;
    /// <summary>
    /// Distance in world units that CreateLiftFrame raises a grasp frame straight up to make its
    /// approach and retreat point.
    /// </summary>
    public float LiftHeight = 0.2f;
    /// <summary>
    /// Number of copies of a grasp frame fed to DoMove while holding still; at 0.0125 s per frame,
    /// 30 copies give a dwell of 0.375 s.
    /// </summary>
    public int HoldFrames1 = 30;
    /// <summary>
    /// Fraction of the gap between the last applied angle and the IK solution closed on each frame.
    /// With 0.35, a joint at 0 heading for 10 goes to 3.5, then to 5.775.
    /// </summary>
    [Range(0f, 1f)]
    public float ApplyAlpha = 0.35f;

    [Header("Phoi từ ABB (đang xử lý)")]
    public Transform currentPhoiFromAbbA;
    /// <summary>
    /// Clone spawned at target4 at the start of each run and carried by effector B.
    /// </summary>
    public Transform currentPhoiFromAbbB;

    [Header("Targets")]
    public Transform target3;
    public Transform target4;
    public Transform target42;
    public Transform linearTarget4;
    public Transform target51;
    public Transform target52;
    public Transform target7;
    public Transform target8;
    /// <summary>
    /// Transform moved along the linear axis; DoLinearMove animates it, and GetHomeAtLinear moves
    /// it briefly and puts it back.
    /// </summary>
    public Transform LinearBase;
    public Transform LinearHome;

    [Header("Animation Handler")]
    public Animator armAnimator;

    [Header("References")]
    public RobotController robot1;

    [Header("Phoi Settings (clones)")]
    public Transform PhoiForBPrefab;
    public Transform PhoiForBInstance;

    /// <summary>
    /// True while any queued part waits at target3; each run's AttachA step takes one.
    /// </summary>
    public bool HasPhoiAtTarget3()
    {
        return abbPhoiQueue.Count > 0;
    }
    /// <summary>
    /// Null is ignored with a warning. The part is placed at target3 because the grasp frame f1 is
    /// built from target3's position, and it is unparented so that attaching later reparents it
    /// cleanly.
    /// </summary>
    public void EnqueuePhoi(Transform phoi)
    {
        if (phoi == null)
        {
            Debug.LogWarning("EnqueuePhoi nhận null");
            return;
        }

        // Đặt ngay vào target3, bỏ mọi parent
        phoi.position = target3.position;
        phoi.rotation = target3.rotation;
        phoi.SetParent(null);

        abbPhoiQueue.Enqueue(phoi);
    }
    /// <summary>
    /// Drained one part per run by Part2Routine, which moves each part from target51 to target52
    /// and destroys it.
    /// </summary>
    private readonly Queue<Transform> phoiQueue = new Queue<Transform>();
    /// <summary>
    /// FIFO of parts waiting at target3, filled by EnqueuePhoi and emptied one at a time by
    /// HandleAttachA.
    /// </summary>
    private readonly Queue<Transform> abbPhoiQueue = new Queue<Transform>();
    /// <summary>
    /// False only while Part2Routine is moving a dequeued part.
    /// </summary>
    public bool IsPart2Done { get; private set; } = true;

    [Header("Phoi từ ABB (đang xử lý)")]
    public Transform currentPhoiFromAbb;

    [Header("End Effectors")]
    public Transform EndEffectorA;
    public Transform EndEffectorB;
    public float LinearSpeed = 1f;

    // Solver & Planner
    private SolverCCD solverA, solverB;
    private MotionPlanner planner;

    // Steps list
    private List<Step> steps;
    private int currentStepIndex = 0;

    // current applied joint values (used for smooth blending)
    private float[] lastAppliedAngles;

    public enum EffectorType { A, B }

    // PickDropHandler instance (robot1 code)
    private RobotController.PickDropHandler pickDropHandler;

    /// <summary>
    /// On a missing setting the component disables itself, so RunStepsExternal is never usable with
    /// partial setup.
    /// </summary>
    void Start()
    {
        if (Joints.Length == 0 || EndEffectorA == null || EndEffectorB == null || armAnimator == null)
        {
            Debug.LogError("Thiếu cấu hình Robot2Controller!");
            enabled = false;
            return;
        }

        foreach (var j in Joints) j.Init();

        solverA = new SolverCCD(Joints, EndEffectorA);
        solverB = new SolverCCD(Joints, EndEffectorB);
        planner = new MotionPlanner();

        // Read after every Init so that the first blend starts from the joints' initialised
        // values.
        lastAppliedAngles = ReadCurrentAngles();
        pickDropHandler = new RobotController.PickDropHandler();
        pickDropHandler.Init(armAnimator);
    }

    // ============================================================
    // RUN STEPS
    // ============================================================
    public IEnumerator RunStepsExternal()
    {
        // ============================================================
        // SPAWN PHOI NGAY KHI BẮT ĐẦU RUN STEPS
        // ============================================================
        if (PhoiForBPrefab != null && target4 != null)
        {
            // The clone takes target4's rotation followed by a 90° turn about its own local Z
            // axis.
            Quaternion extraRot = Quaternion.Euler(0f, 0f, 90f);

            currentPhoiFromAbbB = Instantiate(
                PhoiForBPrefab,
                target4.position,
                target4.rotation * extraRot
            );
            // The frame count suffix gives clones from different runs distinct names.
            currentPhoiFromAbbB.name = $"PhoiForB_{Time.frameCount}";

            Debug.Log($"[RunStepsExternal] Spawned {currentPhoiFromAbbB.name}");
        }

        BuildSteps();
        currentStepIndex = 0;

        for (; currentStepIndex < steps.Count; currentStepIndex++)
        {
            Step step = steps[currentStepIndex];

            switch (step.Type)
            {
                case StepType.Move:
                    // Each frame of the path is solved with the solver that matches the step's
                    // effector.
                    yield return StartCoroutine(DoMove(step.Path, step.Effector));
                    break;

                case StepType.MoveJoints:
                    yield return StartCoroutine(DoMoveToJoints(step.JointAngles, step.MoveDuration));
                    break;

                case StepType.Pick:
                    yield return StartCoroutine(pickDropHandler.PlayPick(this));
                    break;

                case StepType.Drop:
                    yield return StartCoroutine(pickDropHandler.PlayDrop(this));
                    break;

                case StepType.AttachA:
                    HandleAttachA();
                    break;

                case StepType.DetachA:
                    HandleDetachA();
                    break;

                case StepType.AttachB:
                    HandleAttachB();
                    break;

                case StepType.DetachB:
                    HandleDetachB();
                    break;

                case StepType.Detach:
                    // Destroys both carried parts outright rather than releasing them in place.
                    DestroyPhoiA();
                    DestroyPhoiB();
                    break;

                case StepType.CustomAction:
                    // A step with no action does nothing.
                    step.Action?.Invoke();
                    break;

                case StepType.Delay:
                    yield return new WaitForSeconds(step.DelayTime);
                    break;

                case StepType.LinearMove:
                    // Only the first frame of Path is used, and DelayTime serves as the duration
                    // of the base move.
                    if (step.Path != null && step.Path.Length > 0)
                        yield return StartCoroutine(DoLinearMove(step.Path[0], step.DelayTime));
                    break;

                case StepType.Parallel:
                    if (step.ParallelCoroutines != null && step.ParallelCoroutines.Count > 0)
                        yield return StartCoroutine(RunParallel(step.ParallelCoroutines));
                    break;
            }
        }

        // Sau khi kết thúc, destroy bản 'used' nếu còn
        if (currentPhoiFromAbbA != null)
        {
            Destroy(currentPhoiFromAbbA.gameObject);
            currentPhoiFromAbbA = null;
        }
    }
    /// <summary>
    /// Takes the oldest queued part. An empty queue leaves currentPhoiFromAbbA unchanged, and a
    /// dequeued object that Unity reports as null, such as a destroyed one, is dropped without
    /// attaching.
    /// </summary>
    private void HandleAttachA()
    {
        if (abbPhoiQueue.Count == 0)
        {
            return;
        }

        currentPhoiFromAbbA = abbPhoiQueue.Dequeue();

        if (currentPhoiFromAbbA == null)
        {
            return;
        }

        pickDropHandler.AttachObjToArm(EndEffectorA, currentPhoiFromAbbA);
        Debug.Log($"[AttachA] {currentPhoiFromAbbA.name} gắn vào EndEffectorA");
    }

    /// <summary>
    /// The reference is kept after release so that DestroyPhoiA can still remove the part later.
    /// </summary>
    private void HandleDetachA()
    {
        if (currentPhoiFromAbbA != null)
        {
            pickDropHandler.DetachObj(currentPhoiFromAbbA);
            Debug.Log($"[DetachA] Tháo {currentPhoiFromAbbA.name} khỏi EndEffectorA");
        }
    }
    private void DestroyPhoiA()
    {
        if (currentPhoiFromAbbA != null)
            Destroy(currentPhoiFromAbbA.gameObject);
        currentPhoiFromAbbA = null;
    }
    /// <summary>
    /// A part for B exists only if a prefab and target4 were set when the run started; otherwise
    /// this step only warns.
    /// </summary>
    private void HandleAttachB()
    {
        if (currentPhoiFromAbbB == null)
        {
            Debug.LogWarning("[AttachB] currentPhoiFromAbbB NULL");
            return;
        }

        // Attach vào EndEffectorB
        pickDropHandler.AttachObjToArm(EndEffectorB, currentPhoiFromAbbB);
        Debug.Log($"[AttachB] {currentPhoiFromAbbB.name} gắn vào EndEffectorB");
    }
    /// <summary>
    /// The reference stays set, so the Detach step still destroys this part.
    /// </summary>
    private void HandleDetachB()
    {
        if (currentPhoiFromAbbB != null)
        {
            // Detach khỏi EndEffectorB
            pickDropHandler.DetachObj(currentPhoiFromAbbB);
            Debug.Log($"[DetachB] Tháo và Destroy {currentPhoiFromAbbB.name}");
        }
    }
    private void DestroyPhoiB()
    {
        if (currentPhoiFromAbbB != null)
            Destroy(currentPhoiFromAbbB.gameObject);
        currentPhoiFromAbbB = null;
    }

    /// <summary>
    /// Every coroutine is started before any is awaited, so all run together. The loop then waits
    /// for each one in turn, so the step ends when the slowest finishes.
    /// </summary>
    private IEnumerator RunParallel(List<IEnumerator> coroutines)
    {
        var running = coroutines.Select(c => StartCoroutine(c)).ToList();
        foreach (var coro in running)
            yield return coro;
    }

    // ============================================================
    // BUILD STEPS (project LinearBase -> joint-space target)
    // ============================================================
    void BuildSteps()
    {
        steps = new List<Step>();

        HomeData homeA = GetHomeAtLinear(LinearHome);
        HomeData homeB = GetHomeAtLinear(linearTarget4, homeA.Angles);

        Frame f1 = CreateFrameFromTransform(target3, GraspMode.Top);
        Frame liftF1 = CreateLiftFrame(f1, LiftHeight, GraspMode.Top);

        // Each extra rotation is applied in the local frame of the Right grasp rotation, turning
        // the gripper ±90° about that frame's Y axis.
        Quaternion extraRotForTarget4 = Quaternion.Euler(0f, -90f, 0f);
        Quaternion extraRotForTarget42 = Quaternion.Euler(0f, 90f, 0f);

        Frame f2 = CreateFrameFromTransform(target4, GraspMode.Right, extraRotForTarget4);
        Frame f22 = CreateFrameFromTransform(target42, GraspMode.Right, extraRotForTarget42);

        // These two frames keep the full transform pose instead of a grasp-mode rotation.
        Frame f3 = CreateFrameFromTransform(target7);
        Frame f4 = CreateFrameFromTransform(target8);

        Frame liftF4 = CreateLiftFrame(f4, LiftHeight, GraspMode.Top);
        Frame liftF2 = CreateLiftFrame(f2, LiftHeight, GraspMode.Right);
        Frame liftF22 = CreateLiftFrame(f22, LiftHeight, GraspMode.Right);

        // Every run first brings the arm to homeA's joint angles over 1 s, whatever pose it was
        // left in.
        steps.Add(new Step(StepType.MoveJoints, EffectorType.A) { JointAngles = CloneAngles(homeA.Angles), MoveDuration = 1f });

        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(
                new Frame(EndEffectorA.position, EndEffectorA.rotation),
                liftF1, Steps
            ).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(liftF1, f1, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.RepeatFrame(f1, HoldFrames1)
        });
        steps.Add(new Step(StepType.AttachA, EffectorType.A));
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(f1, liftF1, Steps).ToArray()
        });
        steps.Add(new Step(StepType.MoveJoints, EffectorType.A) { JointAngles = CloneAngles(homeA.Angles), MoveDuration = 1f });
        // Slides the base to linearTarget4 over 3 s with the arm held in homeA's joint pose.
        steps.Add(new Step(StepType.LinearMove, EffectorType.A)
        {
            Path = new Frame[] { CreateFrameFromTransform(linearTarget4) },
            DelayTime = 3f
        });

        // Effector B's approach starts from homeB.FrameAtAngles, which GetHomeAtLinear computes
        // from EndEffectorA's transform.
        steps.Add(new Step(StepType.Move, EffectorType.B)
        {
            Path = planner.GeneratePath(homeB.FrameAtAngles, liftF22, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.B)
        {
            Path = planner.GeneratePath(liftF22, f2, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.B)
        {
            Path = planner.RepeatFrame(f2, HoldFrames1)
        });
        // ============================================================
        // ATTACH & DETACH NẰM GIỮA STEPS NÀY
        // ============================================================
        steps.Add(new Step(StepType.AttachB, EffectorType.A));
        steps.Add(new Step(StepType.Move, EffectorType.B)
        {
            Path = planner.GeneratePath(f2, liftF22, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.B)
        {
            Path = planner.GeneratePath(liftF22, homeB.FrameAtAngles, Steps).ToArray()
        });
    

        // Effector A descends from target4's lift point to f22, so the drop lands at target42 with
        // target42's grasp rotation.
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(homeB.FrameAtAngles, liftF2, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(liftF2, f22, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.RepeatFrame(f22, HoldFrames1)
        });
        // Releases A's part at f22 while the arm holds still there.
        steps.Add(new Step(StepType.DetachA, EffectorType.A));
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(f22, liftF2, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(liftF2, homeB.FrameAtAngles, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(homeB.FrameAtAngles, f3, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(f3, liftF4, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(liftF4, f4, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.RepeatFrame(f4, HoldFrames1)
        });
        // Releases B's part at target8's pose.
        steps.Add(new Step(StepType.DetachB, EffectorType.A));
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(f4, liftF4, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(liftF4, f3, Steps).ToArray()
        });
        steps.Add(new Step(StepType.Move, EffectorType.A)
        {
            Path = planner.GeneratePath(f3, homeB.FrameAtAngles, Steps).ToArray()
        });
        

        steps.Add(new Step(StepType.Detach, EffectorType.A));
        steps.Add(new Step(StepType.MoveJoints, EffectorType.A) { JointAngles = CloneAngles(homeA.Angles), MoveDuration = 1f });
        // The base returns to LinearHome over 3 s while Part2Routine runs at the same time.
        steps.Add(new Step(StepType.Parallel, EffectorType.A)
        {
            ParallelCoroutines = new List<IEnumerator>
        {
            DoLinearMove(new Frame(LinearHome.position, LinearHome.rotation), 3f),
            Part2Routine()
        }
        });
        steps.Add(new Step(StepType.Delay, EffectorType.A) { DelayTime = 1f });
    }

    /// <summary>
    /// Because from and to are both target4 and the duration is 0, MoveObject skips its loop and
    /// only destroys the part in the same frame.
    /// </summary>
    IEnumerator Part1Routine()
    {
        if (currentPhoiFromAbb == null)
        {
            yield break;
        }
        yield return MoveObject(
            currentPhoiFromAbb,
            target4,
            target4,
            0f,
            true
        );
        currentPhoiFromAbb = null;
    }

    /// <summary>
    /// Part1Routine is started without being awaited, so it runs beside the rest of this routine.
    /// </summary>
    IEnumerator Part2Routine()
    {
        StartCoroutine(Part1Routine());
        System.Threading.Tasks.Task.Delay(1000);
        // IsPart2Done stays true when the queue is empty, because the flag is cleared only after
        // that check, past its early return.
        if (phoiQueue.Count == 0)
        {
            yield break;
        }

        IsPart2Done = false;

        Transform phoi1 = phoiQueue.Dequeue();
        // The dequeued part is activated before it is moved.
        phoi1.gameObject.SetActive(true);

        yield return MoveObject(
            phoi1,
            target51,
            target52,
            3f,
            true
        );

        IsPart2Done = true;
    }

    /// <summary>
    /// The start pose is sampled once from 'from', but 'to' is read on every frame, so a moving
    /// destination is followed. With a duration of zero or less the object is not moved at all; it
    /// is only destroyed when the flag is set.
    /// </summary>
    public IEnumerator MoveObject(Transform obj, Transform from, Transform to, float duration, bool destroyOnFinish = false)
    {
        if (obj == null) yield break;
        Vector3 startPos;
        Quaternion startRot;
        from.GetPositionAndRotation(out startPos, out startRot);
        float t = 0f;

        while (t < duration)
        {
            t += Time.deltaTime;
            // Clamping makes the last frame land exactly on the target even when t overshoots, for
            // example t = 3.01 with duration 3 gives 1.
            float percent = Mathf.Clamp01(t / duration);
            obj.SetPositionAndRotation(
                Vector3.Lerp(startPos, to.position, percent),
                Quaternion.Slerp(startRot, to.rotation, percent)
            );
            yield return null;
        }

        if (destroyOnFinish)
            Destroy(obj.gameObject);
    }

    /// <summary>
    /// One IK solve per path frame, blended by ApplyAlpha, so the joints lag the path. Under a
    /// fixed target the gap shrinks by a factor of 0.65 per frame, to a few millionths after 30
    /// hold frames.
    /// </summary>
    IEnumerator DoMove(Frame[] path, EffectorType effector)
    {
        var solver = (effector == EffectorType.A) ? solverA : solverB;
        foreach (var f in path)
        {
            float[] sim = solver.SolveIK(f);

            // Bounded by both lengths, so a solver that returns fewer angles leaves the remaining
            // joints untouched.
            for (int j = 0; j < Joints.Length && j < sim.Length; j++)
            {
                float applied = Mathf.Lerp(lastAppliedAngles[j], sim[j], ApplyAlpha);
                lastAppliedAngles[j] = applied;
                Joints[j].SetValue(applied);
            }
            yield return new WaitForSeconds(StepDelay);
        }
    }

    /// <summary>
    /// Interpolates linearly from the current joint readings to targetAngles; with Steps = 80, u =
    /// i / 79 runs from 0 to exactly 1. targetAngles needs at least one entry per joint.
    /// </summary>
    IEnumerator DoMoveToJoints(float[] targetAngles, float duration = 0.75f)
    {
        if (targetAngles == null) yield break;

        int frames = Steps; // dùng public Steps
        if (duration > 0f)
            StepDelay = duration / frames; // dùng public StepDelay

        float[] startAngles = ReadCurrentAngles();

        for (int i = 0; i < frames; i++)
        {
            float u = (float)i / (frames - 1);
            for (int j = 0; j < Joints.Length; j++)
            {
                float val = Mathf.Lerp(startAngles[j], targetAngles[j], u);
                Joints[j].SetValue(val);
                // Syncing here lets the next DoMove blend from this pose instead of from a stale
                // value.
                lastAppliedAngles[j] = val;
            }
            yield return new WaitForSeconds(StepDelay);
        }
    }
    /// <summary>
    /// Uses the same interpolation as MoveObject, applied to LinearBase; a duration of zero or less
    /// leaves the base where it is.
    /// </summary>
    IEnumerator DoLinearMove(Frame target, float duration)
    {
        if (LinearBase == null) yield break;

        // Lưu transform hiện tại
        Vector3 startPos;
        Quaternion startRot;
        LinearBase.GetPositionAndRotation(out startPos, out startRot);

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float percent = Mathf.Clamp01(t / duration);

            LinearBase.SetPositionAndRotation(
                Vector3.Lerp(startPos, target.Position, percent),
                Quaternion.Slerp(startRot, target.Rotation, percent)
            );

            yield return null; // chờ 1 frame
        }
    }

    // ============================================================
    // UTILITIES
    // ============================================================
    public class HomeData
    {
        public float[] Angles;
        public Frame FrameAtZero;
        public Frame FrameAtAngles;
        public HomeData(float[] angles, Frame frameAtZero, Frame frameAtAngles)
        {
            Angles = angles;
            FrameAtZero = frameAtZero;
            FrameAtAngles = frameAtAngles;
        }
    }

    /// <summary>
    /// Reads forward kinematics from the scene by posing the base and joints, then restores both.
    /// All of this happens inside one call, so no rendered frame shows the temporary pose.
    /// Reference angles are cloned, so the returned Angles never alias the caller's array.
    /// </summary>
    private HomeData GetHomeAtLinear(Transform linearPose, float[] referenceAngles = null)
    {
        if (linearPose == null) return null;

        // Lưu transform hiện tại
        var originalPos = LinearBase.position;
        var originalRot = LinearBase.rotation;
        float[] originalAngles = ReadCurrentAngles();

        // Đặt cơ sở tới linearPose
        LinearBase.SetPositionAndRotation(linearPose.position, linearPose.rotation);
        float[] simAngles = referenceAngles != null ? CloneAngles(referenceAngles) : ReadCurrentAngles();

        // Tính frame ở góc zero
        for (int i = 0; i < Joints.Length; i++) Joints[i].SetValue(0f);
        var frameAtZero = new Frame(EndEffectorA.position, EndEffectorA.rotation);

        // Tính frame ở góc simAngles
        for (int i = 0; i < Joints.Length; i++) Joints[i].SetValue(simAngles[i]);
        var frameAtSimAngles = new Frame(EndEffectorA.position, EndEffectorA.rotation);

        // Khôi phục trạng thái joint và cơ sở
        for (int i = 0; i < Joints.Length; i++) Joints[i].SetValue(originalAngles[i]);
        LinearBase.SetPositionAndRotation(originalPos, originalRot);

        return new HomeData(simAngles, frameAtZero, frameAtSimAngles);
    }

    /// <summary>
    /// Returns a fresh array, so callers may modify it freely.
    /// </summary>
    private float[] ReadCurrentAngles()
    {
        float[] result = new float[Joints.Length];
        for (int i = 0; i < Joints.Length; i++)
            result[i] = Joints[i].GetValue();
        return result;
    }

    private float[] CloneAngles(float[] src)
    {
        // A null input passes through as null.
        if (src == null) return null;
        float[] dst = new float[src.Length];
        System.Array.Copy(src, dst, src.Length);
        return dst;
    }

    /// <summary>
    /// Font and any other unlisted value fall to the identity rotation in GetGraspRotation.
    /// </summary>
    public enum GraspMode { Top, Right, Left, Font }

    /// <summary>
    /// Raises the position along world up only and keeps the rotation; with a lift of 0.2, a frame
    /// at y = 1 gives y = 1.2.
    /// </summary>
    Frame CreateLiftFrame(Frame target, float lift, GraspMode mode)
    {
        return new Frame(target.Position + Vector3.up * lift, target.Rotation);
    }

    /// <summary>
    /// Only the transform's position is used; the rotation is the grasp-mode rotation followed by
    /// extraRotation in its local frame.
    /// </summary>
    Frame CreateFrameFromTransform(Transform t, GraspMode mode, Quaternion extraRotation)
    {
        Quaternion rot = GetGraspRotation(mode);
        return new Frame(t.position, rot * extraRotation);
    }

    Frame CreateFrameFromTransform(Transform t, GraspMode mode)
    {
        return new Frame(t.position, GetGraspRotation(mode));
    }

    /// <summary>
    /// Uses the transform's full world pose.
    /// </summary>
    Frame CreateFrameFromTransform(Transform t)
    {
        return new Frame(t.position, t.rotation);
    }

    /// <summary>
    /// Right points the gripper's forward axis up with its up axis toward world left. Top points
    /// forward along world right, and Left along world left, both with world up.
    /// </summary>
    Quaternion GetGraspRotation(GraspMode mode)
    {
        switch (mode)
        {
            case GraspMode.Right: return Quaternion.LookRotation(Vector3.up, Vector3.left);
            case GraspMode.Top: return Quaternion.LookRotation(Vector3.right, Vector3.up);
            case GraspMode.Left: return Quaternion.LookRotation(Vector3.left, Vector3.up);
            default: return Quaternion.identity;
        }
    }

    public enum StepType
    {
        Move,
        Pick,
        Drop,
        AttachA,  // Gắn đồ vào EndEffectorA
        AttachB,  // Gắn đồ vào EndEffectorB
        DetachA,  // Tháo đồ khỏi EndEffectorA
        DetachB,  // Tháo đồ khỏi EndEffectorB
        Detach,   // Tháo tất cả
        CustomAction,
        Delay,
        LinearMove,
        MoveJoints,
        Parallel
    }
    /// <summary>
    /// Only the fields that matter for Type are read: Path for Move, Path[0] and DelayTime for
    /// LinearMove, JointAngles and MoveDuration for MoveJoints. Effector is read only by Move.
    /// </summary>
    [System.Serializable]
    public class Step
    {
        public StepType Type;
        public Frame[] Path;
        public System.Action Action;
        public float DelayTime = 0f;
        public float[] JointAngles;
        public float MoveDuration = 0f;
        public List<IEnumerator> ParallelCoroutines;
        public EffectorType Effector;
        public Step(StepType type, EffectorType effector = EffectorType.A)
        {
            Type = type;
            Effector = effector;
        }
    }
}
