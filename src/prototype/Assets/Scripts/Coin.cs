/*
 * Animates one coin: after waiting delay frames it spirals around the cube object when up is set,
 * or around blockCenter otherwise, rising or falling between MIN_HEIGHT and MAX_HEIGHT as its
 * trail colour shifts. When life runs out it plays a sound and destroys itself. life, MAX_LIFE,
 * delay, distance, up and cube or blockCenter are not set here and must be assigned before the
 * delay ends.
 */
using UnityEngine;

public class Coin : MonoBehaviour {
    public float life;
    public float delay;
    TrailRenderer trail;
    Rigidbody rb;
    public GameObject cube;
    public Vector3 blockCenter;
    public float MAX_LIFE;
    public float angle;
    public float distance;
    public float SIZE;
    public float MIN_HEIGHT;
    public float MAX_HEIGHT;
    public bool up;
	// Use this for initialization
	void Awake () {
        SIZE = 0.1f;
        MIN_HEIGHT = 0;
        MAX_HEIGHT = 10;
        transform.localScale = new Vector3(SIZE, SIZE, SIZE);
	}
	void Start () {
        trail = GetComponent<TrailRenderer>();
        rb = GetComponent<Rigidbody>();
        trail.material.SetColor("_Color", G.CASH);
	}
	
	// Update is called once per frame
	void Update () {
        if (delay <= 0) {
            life--;
            // 4 degrees per frame, one full turn every 90 frames.
            angle += 4;
            float height = 0f;
            if (up) {
                // Rising uses 1 - cos(x·π/2), which starts slowly, and falling uses sin(x·π/2); on
                // the way up a fraction of 0.5 gives 0.29, which is 2.9 units with heights 0 to
                // 10.
                height = G.map(life, MAX_LIFE, 0, 0, 1);
                height = 1 - Mathf.Cos((height * Mathf.PI / 2));
            }else {
                height = G.map(life, MAX_LIFE, 0, 1, 0);
                height = Mathf.Sin((height * Mathf.PI / 2));
            }

            float newHeight = Mathf.Lerp(MIN_HEIGHT, MAX_HEIGHT, height);
            if (up) {
                transform.position = new Vector3(cube.transform.position.x + Mathf.Cos(angle * Mathf.PI / 180) * distance, newHeight, cube.transform.position.z + Mathf.Sin(angle * Mathf.PI / 180) * distance);
            } else {
                transform.position = new Vector3(blockCenter.x + Mathf.Cos(angle * Mathf.PI / 180) * distance, newHeight, blockCenter.z + Mathf.Sin(angle * Mathf.PI / 180) * distance);
            }
            if (up) {
                trail.material.SetColor("_Color", Color.Lerp(G.CASH_LIGHT, G.CASH, height));
            } else {
                trail.material.SetColor("_Color", Color.Lerp(G.CASH_LIGHT, G.CASH, height));
            }
            if (life <= 0) {
                if (up) {
                    G.playRandomSound(G.coinFX,0.05f);
                }else {
                    G.playRandomSound(G.dropFX, 0.05f);
                }
                Destroy(gameObject);
            }
        }else {
            delay--;
        }
	}
}
