/*
 * Extension methods that start a coroutine on the given MonoBehaviour to run an action on the next
 * frame or after a delay.
 */
using UnityEngine;
using System.Collections;
using System;

public static class MonoBehaviourExt
{
    public static void Delay1Frame(this MonoBehaviour mb, Action action)
    {
        mb.StartCoroutine(DelayProcess(action));
    }

    private static IEnumerator DelayProcess(Action action)
    {
        yield return 0;
        action();
    }

    public static void DelayCall(this MonoBehaviour mb, float sec, Action action)
    {
        mb.StartCoroutine(DelayProcessSec(sec, action));
    }

    private static IEnumerator DelayProcessSec(float sec, Action action)
    {
        // WaitForSeconds uses scaled time, and the action is lost if the owner's coroutines stop
        // first.
        yield return new WaitForSeconds(sec);
        action();
    }


}
