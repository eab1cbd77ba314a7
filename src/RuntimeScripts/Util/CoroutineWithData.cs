/*
 * Runs an enumerator as a coroutine on a given MonoBehaviour and keeps the value it last yielded
 * in result, so a caller can yield on Coroutine and then read that value.
 */
using System.Collections;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// 実行中のコルーチンのステートを返すコルーチン
    /// </summary>
    public class CoroutineWithData
    {
        IEnumerator _target;

        public Coroutine Coroutine { get; private set; }
        public object result;

        public CoroutineWithData(MonoBehaviour owner_, IEnumerator target_)
        {
            _target = target_;
            // The coroutine starts in the constructor and runs up to its first yield at once, so
            // result may already be set when the constructor returns.
            Coroutine = owner_.StartCoroutine(Run());
        }

        /// <summary>
        /// ステートが空であることが終わっていることを意味しています。
        /// </summary>
        public bool IsSuccess => result == null;

        /// <summary>
        /// コルーチンの開始
        /// </summary>
        private IEnumerator Run()
        {
            // Steps the target by hand, storing each yielded value before passing it on to Unity;
            // after the target ends, result keeps the last value.
            while (_target.MoveNext())
            {
                result = _target.Current;
                yield return result;
            }
        }
    }
}
