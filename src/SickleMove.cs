/*
 * Each frame, moves the object to the world point under the first touch while that touch begins or
 * moves; otherwise it stays at the last point.
 */
using UnityEngine;

public class SickleMove : MonoBehaviour {
    private Vector3 m_pos;
    // Start is called before the first frame update
    void Start() {
        m_pos = new Vector3();
    }
    private void Update() {
        if (Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved)) {
            m_pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
        }
        // Before any touch, m_pos is the origin.
        transform.position = m_pos;
    }
}
