/*
 * Hands its object back to the SpawnManager a set number of seconds after it starts or is
 * re-enabled, so pooled effects recycle themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedPoolReturn : MonoBehaviour {
    public float time = 2.0f;
    // Use this for initialization
    void Start() {
        Reset();
    }

    void OnEnable() {
        Reset();
    }

    void Reset() {
        StartCoroutine(Destroy(gameObject, time));
    }

    public IEnumerator Destroy(GameObject go, float timer) {
        yield return new WaitForSeconds(timer);
        if (go != null) {
            SpawnManager.instance.UnSpawnObject(go);
        }
    }
}
