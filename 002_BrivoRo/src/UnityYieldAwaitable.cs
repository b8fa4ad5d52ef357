using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

/// <summary>
/// Awaiting this resumes on the next frame of the player loop, whether or not its owner is active
/// then; once its owner is destroyed, the await ends with an OperationCanceledException.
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

        /// <summary>
        /// Posted to the main thread's context, which runs its posts once a frame.
        /// </summary>
        public void OnCompleted(Action continuation)
        {
            SynchronizationContext.Current.Post(state => ((Action)state)(), continuation);
        }

        public void GetResult()
        {
            if (_owner == null)
                throw new OperationCanceledException();
        }
    }
}
