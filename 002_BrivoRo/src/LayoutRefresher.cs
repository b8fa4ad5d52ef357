/*
 * Forces an immediate layout rebuild of its RectTransform every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayoutRefresher : MonoBehaviour {
    private void Update() {
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
    }
}
