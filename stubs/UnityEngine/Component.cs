// Stand-in for Unity's core module (UnityEngine): Component, Behaviour and MonoBehaviour, with
// Invoke and coroutines run by the stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        // Hooks of the stand-in's packages: the late package update, and entering or leaving the
        // enabled-and-active state.
        internal virtual void EngineLateUpdate() { }
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _live, _started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null) Engine.Refresh(_gameObject);
            }
        }

        public bool isActiveAndEnabled => _live;
    }

    public class MonoBehaviour : Behaviour
    {
        #region Invoke

        public void Invoke(string methodName, float time) => Engine.Invokes.Add(new Engine.Invocation(this, methodName, Time.time + time));

        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => i.Owner == this);
        public void CancelInvoke(string methodName) => Engine.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);
        public bool IsInvoking(string methodName) => Engine.Invokes.Exists(i => i.Owner == this && i.Method == methodName);

        #endregion

        #region Coroutines

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Start(routine, methodName);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);

        Coroutine Start(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            Engine.Coroutines.Add(co);
            co.Resume();
            return co;
        }

        public void StopCoroutine(string methodName) => Stop(c => c.MethodName == methodName);
        public void StopCoroutine(IEnumerator routine) => Stop(c => c.Routine == routine);
        public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
        public void StopAllCoroutines() => Stop(c => true);

        void Stop(Predicate<Coroutine> match)
        {
            foreach (var c in Engine.Coroutines)
                if (c.Owner == this && match(c)) c.Done = true;
        }

        #endregion
    }

    #region Yield instructions

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        internal bool Done;
        object _wait;
        float _until;
        int _frame = -1;
        readonly Stack<IEnumerator> _nested = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner;
            Routine = routine;
            MethodName = methodName;
            _nested.Push(routine);
        }

        // Runs the routine on to its next yield once what it waits for is over.
        internal void Resume()
        {
            while (!Done)
            {
                if (!Owner || !Owner.gameObject.activeInHierarchy) { Done = true; return; }
                if (_wait != null && Time.frameCount <= _frame) return;
                if (_wait is WaitForSeconds || _wait is WaitForSecondsRealtime)
                {
                    if ((_wait is WaitForSeconds ? Time.time : Time.realtimeSinceStartup) < _until) return;
                }
                else if (_wait is Coroutine co && co != this) { if (!co.Done) return; }
                else if (_wait is CustomYieldInstruction custom) { if (custom.keepWaiting) return; }
                _wait = null;
                bool more;
                try { more = _nested.Peek().MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Done = true; return; }
                if (!more)
                {
                    _nested.Pop();
                    if (_nested.Count == 0) Done = true;
                    continue;
                }
                object y = _nested.Peek().Current;
                if (y is IEnumerator inner && !(y is CustomYieldInstruction)) { _nested.Push(inner); continue; }
                _wait = y ?? this;
                _frame = Time.frameCount;
                if (y is WaitForSeconds w) _until = Time.time + w.Seconds;
                if (y is WaitForSecondsRealtime r) _until = Time.realtimeSinceStartup + r.waitTime;
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        /// <summary>
        /// keepWaiting is always false in this stub, unlike Unity, where it stays true until
        /// waitTime seconds of real time have passed. Coroutine.Resume still times the wait itself
        /// from waitTime against Time.realtimeSinceStartup, so only code that reads keepWaiting or
        /// calls MoveNext directly sees the difference.
        /// </summary>
        public override bool keepWaiting => false;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    #endregion
}
