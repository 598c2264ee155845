// Stand-in for Cysharp UniTask (not the real library), written from its callers in src/:
// the awaitable types the game's async methods return and await.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Cysharp.Threading.Tasks
{
    /// <summary>An async operation without a result.</summary>
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        private readonly Completion m_Completion;

        internal UniTask(Completion completion)
        {
            m_Completion = completion;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_Completion);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Completion m_Completion;

            internal Awaiter(Completion completion)
            {
                m_Completion = completion;
            }

            public bool IsCompleted => m_Completion.IsCompleted;
            public void GetResult() => m_Completion.ThrowIfFaulted();
            public void OnCompleted(Action continuation) => m_Completion.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Completion.OnCompleted(continuation);
        }
    }

    /// <summary>An async operation with a result.</summary>
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Completion<T> m_Completion;

        internal UniTask(Completion<T> completion)
        {
            m_Completion = completion;
        }

        public Awaiter GetAwaiter() => new Awaiter(m_Completion);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly Completion<T> m_Completion;

            internal Awaiter(Completion<T> completion)
            {
                m_Completion = completion;
            }

            public bool IsCompleted => m_Completion.IsCompleted;

            public T GetResult()
            {
                m_Completion.ThrowIfFaulted();
                return m_Completion.Result;
            }

            public void OnCompleted(Action continuation) => m_Completion.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => m_Completion.OnCompleted(continuation);
        }
    }

    /// <summary>Return type of a fire-and-forget async method; its builder logs what escapes it.</summary>
    [AsyncMethodBuilder(typeof(UniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        /// <summary>Marks the call as intentionally not awaited; the method is already running.</summary>
        public void Forget()
        {
        }
    }

    /// <summary>
    /// The outcome an awaiter waits for. The continuation runs inside whatever completes it, so
    /// it stays on the frame loop.
    /// </summary>
    internal class Completion
    {
        private Action m_Continuation;
        private ExceptionDispatchInfo m_Error;

        public bool IsCompleted { get; private set; }

        // The boxed state machine's MoveNext, made on the method's first await and reused after.
        public Action MoveNext;

        public void OnCompleted(Action continuation)
        {
            if (IsCompleted)
            {
                continuation();
            }
            else
            {
                m_Continuation = continuation;
            }
        }

        public void ThrowIfFaulted() => m_Error?.Throw();

        public void Complete(Exception error = null)
        {
            m_Error = error == null ? null : ExceptionDispatchInfo.Capture(error);
            IsCompleted = true;
            Action continuation = m_Continuation;
            m_Continuation = null;
            continuation?.Invoke();
        }

        public void Await<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion
            where TStateMachine : IAsyncStateMachine
        {
            // Boxing copies a struct state machine once; every resume then runs that copy, which
            // shares this completion because the builder only holds a reference to it.
            if (MoveNext == null)
            {
                IAsyncStateMachine boxed = stateMachine;
                MoveNext = boxed.MoveNext;
            }
            awaiter.OnCompleted(MoveNext);
        }
    }

    internal sealed class Completion<T> : Completion
    {
        public T Result;
    }
}
