using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Robot ABB: lấy phôi trên cùng của chồng và đặt vào PlaceTarget
public class RobotController : MonoBehaviour
{
    [Header("Joints Setup")]
    public RobotJoint[] Joints;
    public Transform EndEffector;

    [Header("Motion Settings")]
    public int Steps = 80;
    public float StepDelay = 0.02f;
    public float LiftHeight = 0.2f;

    [Header("Chồng phôi")]
    public Transform PhoiPrefab;
    public Transform StackBase;
    public float PhoiHeight = 0.05f;
    public int stackCount = 3;

    [Header("Targets")]
    public Transform PlaceTarget;

    [Header("Animation Handler")]
    public Animator armAnimator;

    // The part put down by the last RunStepsExternal; RobotManager hands it over to YAS.
    public Transform LastStackObject { get; private set; }

    private readonly Stack<Transform> stack = new Stack<Transform>();
    private SolverCCD solver;
    private MotionPlanner planner;
    private PickDropHandler pickDropHandler;

    void Start()
    {
        foreach (var j in Joints) j.Init();

        solver = new SolverCCD(Joints, EndEffector);
        planner = new MotionPlanner();
        pickDropHandler = new PickDropHandler();
        pickDropHandler.Init(armAnimator);

        // Xếp stackCount phôi chồng lên nhau trên StackBase
        for (int i = 0; i < stackCount; i++)
        {
            Transform phoi = Instantiate(PhoiPrefab, StackBase.position + Vector3.up * (PhoiHeight * i), StackBase.rotation);
            phoi.name = $"{PhoiPrefab.name}_{i}";
            stack.Push(phoi);
        }
    }

    // ============================================================
    // RUN STEPS
    // ============================================================
    public IEnumerator RunStepsExternal()
    {
        Transform phoi = stack.Pop();
        Vector3 pickPosition = phoi.position;
        Vector3 lift = Vector3.up * LiftHeight;
        // The effector keeps the orientation it has when the cycle starts.
        Quaternion grip = EndEffector.rotation;

        yield return StartCoroutine(DoMove(pickPosition + lift, grip));
        yield return StartCoroutine(DoMove(pickPosition, grip));
        yield return StartCoroutine(pickDropHandler.PlayPick(this));
        pickDropHandler.AttachObjToArm(EndEffector, phoi);
        Debug.Log($"[ABB] {phoi.name} gắn vào EndEffector");
        yield return StartCoroutine(DoMove(pickPosition + lift, grip));

        yield return StartCoroutine(DoMove(PlaceTarget.position + lift, grip));
        yield return StartCoroutine(DoMove(PlaceTarget.position, grip));
        pickDropHandler.DetachObj(phoi);
        Debug.Log($"[ABB] Đặt {phoi.name} tại {PlaceTarget.name}");
        yield return StartCoroutine(pickDropHandler.PlayDrop(this));
        yield return StartCoroutine(DoMove(PlaceTarget.position + lift, grip));

        LastStackObject = phoi;
    }

    // Follows the straight path from the effector's pose, one IK frame per StepDelay.
    IEnumerator DoMove(Vector3 position, Quaternion rotation)
    {
        Frame from = new Frame(EndEffector.position, EndEffector.rotation);
        foreach (var f in planner.GeneratePath(from, new Frame(position, rotation), Steps))
        {
            solver.SolveIK(f);
            yield return new WaitForSeconds(StepDelay);
        }
    }

    // ============================================================
    // PICK & DROP (dùng chung với Robot2Controller)
    // ============================================================
    public class PickDropHandler
    {
        public float GripperTime = 0.5f;
        private Animator animator;

        public void Init(Animator armAnimator)
        {
            animator = armAnimator;
        }

        public IEnumerator PlayPick(MonoBehaviour owner)
        {
            return PlayGripper("Pick");
        }

        public IEnumerator PlayDrop(MonoBehaviour owner)
        {
            return PlayGripper("Drop");
        }

        // Bật trigger rồi chờ tay kẹp đóng/mở
        private IEnumerator PlayGripper(string trigger)
        {
            animator.SetTrigger(trigger);
            yield return new WaitForSeconds(GripperTime);
        }

        // Gắn vật vào end effector, giữ nguyên tư thế world, để vật đi theo tay
        public void AttachObjToArm(Transform effector, Transform obj)
        {
            obj.SetParent(effector);
        }

        public void DetachObj(Transform obj)
        {
            obj.SetParent(null);
        }
    }
}
