/*
 * Moves its object along the ground in the direction it faces while not paused; Awake starts it
 * paused, so play must be called before it moves.
 */
using UnityEngine;

public class Agent : MonoBehaviour {
    public float steering;
    public float MAX_VELOCITY; 
    Vector3 vel = new Vector3(0, 0, 3);
    public Rigidbody rb;
    bool paused;
    public float RANGE;
    public float MIN_INFLUENCE;
    public float MAX_INFLUENCE;
    Vector3 lastVelocity = new Vector3(0, 0, 0);
    public float influence;

    void Awake () {
		RANGE = 4f;
		MIN_INFLUENCE = 0.04f;
		MAX_INFLUENCE = 0.06f;
		influence = MIN_INFLUENCE;
		MAX_VELOCITY = 1f/60f;
        steering = 0;
        paused = true;
    }

    void Start () {
    }

    public bool isPaused() {
        return paused;
    }
    public void pause() {
        paused = true;
    }
    public void play() {
        paused = false;
    }
    // Update is called once per frame
    void Update() {
        if (paused) return;
        // Sin for X and cos for Z follow the object's facing around Y; at 1/60 per frame that is
        // one unit a second at 60 fps, with Y pinned to 0.
        float dx = MAX_VELOCITY * Mathf.Sin(transform.eulerAngles.y * Mathf.PI / 180);
        float dz = MAX_VELOCITY * Mathf.Cos(transform.eulerAngles.y * Mathf.PI / 180);
        transform.position = new Vector3(transform.position.x + dx, 0, transform.position.z + dz);
    }
}
