using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs at most maxActive coroutines at a time on its owner; the rest wait in order and start as
/// running ones finish. Stopping the owner's coroutines also stops the queue.
/// </summary>
public class CoroutineQueue
{
    private readonly int maxActive;
    private readonly MonoBehaviour owner;
    private readonly Func<IEnumerator, Coroutine> start;
    private readonly Queue<IEnumerator> waiting = new Queue<IEnumerator>();
    private int active;

    public CoroutineQueue(int maxActive, MonoBehaviour owner, Func<IEnumerator, Coroutine> start)
    {
        this.maxActive = maxActive;
        this.owner = owner;
        this.start = start;
    }

    public void Run(IEnumerator coroutine)
    {
        // A destroyed owner can no longer run coroutines.
        if (owner == null)
            return;

        if (active < maxActive)
            start(runInQueue(coroutine));
        else
            waiting.Enqueue(coroutine);
    }

    private IEnumerator runInQueue(IEnumerator coroutine)
    {
        active++;
        yield return coroutine;
        active--;

        if (waiting.Count > 0)
            Run(waiting.Dequeue());
    }
}
