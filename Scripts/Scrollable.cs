/*
 * Pairs a transform with the local position it had when wrapped.
 */
using UnityEngine;

class Scrollable {
    public Transform obj;
    public Vector3 initialPosition;

    public Scrollable(Transform t) {
        obj = t;
        initialPosition = t.localPosition;
    }
}
