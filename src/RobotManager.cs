/*
 * Runs abb and yas in turn for abb.stackCount cycles through two coroutines that hand off on
 * yas.HasPhoiAtTarget3: abb works while it is false and yas while it is true.
 */
using UnityEngine;
using System.Collections;

public class RobotManager : MonoBehaviour
{
    public RobotController abb;
    public Robot2Controller yas;

    void Start()
    {
        StartCoroutine(AbbLoop());
        StartCoroutine(YasLoop());
    }

    IEnumerator AbbLoop()
    {
        for (int i = 0; i < abb.stackCount; i++)
        {
            // Chờ đến khi YAS không còn phôi ở target3
            yield return new WaitUntil(() => !IsAtTarget3());

            // ABB pick
            yield return StartCoroutine(abb.RunStepsExternal());

            // Queues the object abb just handled into yas; since YasLoop also counts to
            // abb.stackCount, yas runs once per hand-off.
            yas.EnqueuePhoi(abb.LastStackObject);
        }
        Debug.Log("ABB hoàn thành tất cả vòng");
    }

    IEnumerator YasLoop()
    {
        for (int i = 0; i < abb.stackCount; i++)
        {
            yield return new WaitUntil(() => IsAtTarget3());
            yield return StartCoroutine(yas.RunStepsExternal());
        }
        Debug.Log("YAS hoàn thành tất cả vòng");
    }
    bool IsAtTarget3()
    {
        return yas.HasPhoiAtTarget3();
    }
}
