/*
 * Runs an action once after a delay given in seconds. Init has to store the action and delay
 * before Start runs, because Start reads both fields when it launches the coroutine.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Utility
{
    public class DelayerCaller : MonoBehaviour
    {
        private Action _ActionForInvoke;
        private float _Delay;
        public void Init(Action actionForInvoke, float delay)
        {
            _ActionForInvoke = actionForInvoke;
            _Delay = delay;
        }
        private void Start()
        {
            StartCoroutine(Delayer(_Delay, _ActionForInvoke));
        }
        /// <summary>
        /// Static, so any MonoBehaviour can run it through its own StartCoroutine. WaitForSeconds
        /// follows scaled game time.
        /// </summary>
        public static IEnumerator Delayer(float delay, Action _ActionForInvoke)
        {
            yield return new WaitForSeconds(delay);
            _ActionForInvoke();
        }
    }
}
