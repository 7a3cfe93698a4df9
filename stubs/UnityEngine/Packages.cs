// Stand-in for the Unity packages that src/ uses (DOTween, Thread Ninja, Mosframe's
// DynamicScrollView, UnityMainThreadDispatcher), not their code: the members that src/ calls,
// written from its callers, running on the stand-in engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear
    }

    public class Tweener
    {
        internal Action onComplete;

        /// <summary>Every tween here is linear.</summary>
        public Tweener SetEase(Ease ease) => this;

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        internal static Tweener Start(Transform target, float duration, Action<float> apply)
        {
            var tweener = new Tweener();
            Engine.StartCoroutine(null, tweener.Run(target, duration, apply));
            return tweener;
        }

        private IEnumerator Run(Transform target, float duration, Action<float> apply)
        {
            double end = Engine.Now + duration;
            while (Engine.Now < end)
            {
                apply(1f - (float)((end - Engine.Now) / duration));
                yield return null;
                if (target == null)
                {
                    yield break;
                }
            }
            apply(1f);
            onComplete?.Invoke();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.position;
            return Tweener.Start(target, duration, t => target.position = Vector3.Lerp(from, endValue, t));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return Tweener.Start(target, duration, t => target.localScale = Vector3.Lerp(from, endValue, t));
        }
    }
}

namespace CielaSpike
{
    /// <summary>Yielded by an async routine to move between the worker thread and the frame loop.</summary>
    public static class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    /// <summary>A routine that starts on a worker thread.</summary>
    public class Task
    {
        private readonly IEnumerator routine;
        private volatile bool done;
        private volatile bool cancelled;

        internal Task(IEnumerator routine)
        {
            this.routine = routine;
        }

        /// <summary>The routine runs no further step.</summary>
        public void Cancel()
        {
            cancelled = true;
        }

        public IEnumerator Wait()
        {
            while (!done)
            {
                yield return null;
            }
        }

        internal IEnumerator Run()
        {
            bool onWorker = true;
            while (true)
            {
                bool more;
                if (onWorker)
                {
                    var step = System.Threading.Tasks.Task.Run(() => routine.MoveNext());
                    while (!step.IsCompleted)
                    {
                        yield return null;
                    }
                    if (step.IsFaulted)
                    {
                        Debug.LogError(step.Exception.InnerException);
                    }
                    more = step.IsCompletedSuccessfully && step.Result;
                }
                else
                {
                    try
                    {
                        more = routine.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        more = false;
                    }
                }
                if (!more || cancelled)
                {
                    break;
                }
                if (routine.Current == Ninja.JumpToUnity || routine.Current == Ninja.JumpBack)
                {
                    onWorker = routine.Current == Ninja.JumpBack;
                }
                else if (!onWorker)
                {
                    yield return routine.Current;
                }
            }
            done = true;
        }
    }

    public static class TaskExtension
    {
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            return behaviour.StartCoroutine(task.Run());
        }
    }
}

namespace Mosframe
{
    public interface IDynamicScrollViewItem
    {
        void onUpdateItem(int index);
    }

    /// <summary>
    /// One item view per data row, cloned from itemPrototype under the prototype's parent. Every row
    /// is shown: there is no viewport to scroll.
    /// </summary>
    public class DynamicScrollView : MonoBehaviour
    {
        public RectTransform itemPrototype;
        private readonly List<GameObject> items = new List<GameObject>();
        private int itemCount;

        public int totalItemCount
        {
            get => itemCount;
            set
            {
                itemCount = value;
                refresh();
            }
        }

        public void refresh()
        {
            while (items.Count > itemCount)
            {
                Destroy(items[items.Count - 1]);
                items.RemoveAt(items.Count - 1);
            }
            while (items.Count < itemCount)
            {
                GameObject item = Instantiate(itemPrototype.gameObject);
                item.transform.SetParent(itemPrototype.parent, false);
                item.SetActive(true);
                items.Add(item);
            }
            for (int i = 0; i < items.Count; i++)
            {
                items[i].GetComponent<IDynamicScrollViewItem>().onUpdateItem(i);
            }
        }

        /// <summary>
        /// Empty in this stub, as every row is already shown; Mosframe's view moves its content so
        /// that the last item comes into sight.
        /// </summary>
        public void scrollToLastPos()
        {
        }
    }
}

/// <summary>Runs queued actions on the frame loop; one must be in the scene.</summary>
public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;
    private readonly Queue<Action> queue = new Queue<Action>();

    /// <summary>
    /// Gives null until a dispatcher has woken, and after that the one that woke last, whereas the
    /// package's Instance throws when no dispatcher is in the scene.
    /// </summary>
    public static UnityMainThreadDispatcher Instance() => instance;

    public void Enqueue(Action action)
    {
        lock (queue)
        {
            queue.Enqueue(action);
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (queue)
            {
                if (!queue.TryDequeue(out action))
                {
                    return;
                }
            }
            action();
        }
    }
}
