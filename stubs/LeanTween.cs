// Small replacement for the LeanTween package: scale tweens localScale over scaled time.
using System.Collections;
using UnityEngine;

public class LeanTween : MonoBehaviour {
    static LeanTween runner;

    /// <summary>
    /// Returns nothing here, unlike LeanTween, whose scale returns a descriptor for chaining
    /// further settings.
    /// </summary>
    public static void scale(GameObject target, Vector3 to, float seconds) {
        if (runner == null || runner.destroyed) {
            runner = new GameObject("LeanTween").AddComponent<LeanTween>();
        }
        runner.StartCoroutine(tween(target.transform, to, seconds));
    }

    static IEnumerator tween(Transform target, Vector3 to, float seconds) {
        var from = target.localScale;
        for (float t = 0; t < seconds; t += Time.deltaTime) {
            target.localScale = Vector3.Lerp(from, to, t / seconds);
            yield return null;
        }
        target.localScale = to;
    }
}
