using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Awaiting this resumes on the next frame, in a coroutine of the owner. If the owner is destroyed
/// or disabled first, the await never resumes, as with a coroutine.
/// </summary>
public readonly struct UnityYieldAwaitable
{
    private readonly MonoBehaviour _owner;

    public UnityYieldAwaitable(MonoBehaviour owner)
    {
        _owner = owner;
    }

    public Awaiter GetAwaiter() => new Awaiter(_owner);

    public readonly struct Awaiter : INotifyCompletion
    {
        private readonly MonoBehaviour _owner;

        public Awaiter(MonoBehaviour owner)
        {
            _owner = owner;
        }

        public bool IsCompleted => false;

        public void OnCompleted(Action continuation)
        {
            _owner.StartCoroutine(ResumeNextFrame(continuation));
        }

        public void GetResult()
        {
        }

        private static IEnumerator ResumeNextFrame(Action continuation)
        {
            yield return null;
            continuation();
        }
    }
}
