using System;
using System.Collections;
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class MonoBehaviourExtension {
    /// <summary>
    /// Runs the action after delay seconds of scaled time, as a coroutine of the behaviour: it
    /// doesn't run if the behaviour is destroyed first.
    /// </summary>
    public static void WaitAndExecute(this MonoBehaviour behaviour, float delay, Action action) {
      behaviour.StartCoroutine(Wait(delay, action));
    }

    private static IEnumerator Wait(float delay, Action action) {
      yield return new WaitForSeconds(delay);
      action();
    }
  }
}
