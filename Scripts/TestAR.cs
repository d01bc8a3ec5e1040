/*
 * Gives this renderer a color from Rand.RandInt(2) per channel. A mouse press removes the main
 * camera's TrackerBehaviour, and the release loads level TestAR3.2.
 */
using UnityEngine;

public class TestAR : MonoBehaviour {
    private void Start() {
        GetComponent<Renderer>().material.color = new Color(Rand.RandInt(2), Rand.RandInt(2), Rand.RandInt(2), 1);
    }

    private void Update() {
        if (Input.GetMouseButtonDown(0))
        {
            Component component = Camera.mainCamera.GetComponent<TrackerBehaviour>();
            Destroy(component);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            Application.LoadLevel("TestAR3.2");
        }
    }
}
