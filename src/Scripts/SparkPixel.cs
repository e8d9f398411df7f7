/*
 * Drives one spark pixel upward by force and recolours and rescales it from its height, then drops
 * it back to MIN_HEIGHT after a random wait.
 */
using UnityEngine;

public class SparkPixel : MonoBehaviour {
	private Rigidbody rb;
	private Renderer renderer;
	public float MIN_HEIGHT;
	public float MAX_HEIGHT;
	public float life;
	public float delay;
	void Awake(){
		life = 40;
		MIN_HEIGHT = 0.2f;
		MAX_HEIGHT = 4;

	}
	// Use this for initialization
	void Start () {
		rb = GetComponent<Rigidbody>();
		renderer = GetComponent<Renderer>();
		renderer.material.color = G.SPARK;
	}
	
	// Update is called once per frame
	void Update () {
		if(delay <= 0){
			// Each colour channel comes from G.map of the height with the SPARK and SPARK_LIGHT
			// channel values.
			float rCol = G.map(transform.position.y,MIN_HEIGHT,MAX_HEIGHT,G.SPARK.r,G.SPARK_LIGHT.r);
			float gCol = G.map(transform.position.y,MIN_HEIGHT,MAX_HEIGHT,G.SPARK.g,G.SPARK_LIGHT.g);
			float bCol = G.map(transform.position.y,MIN_HEIGHT,MAX_HEIGHT,G.SPARK.b,G.SPARK_LIGHT.b);
			renderer.material.color = new Color(rCol,gCol,bCol);
			float  scale = G.map(transform.position.y,MIN_HEIGHT,MAX_HEIGHT,0,Mathf.PI);
			float s = Mathf.Sin(scale)*0.3f;
			transform.localScale = new Vector3(s,s,s);
			rb.AddForce(transform.up*4);
			// Above MAX_HEIGHT the pixel is moved back to MIN_HEIGHT, stopped, hidden at zero
			// scale and held for 10 to 59 frames.
			if(transform.position.y > MAX_HEIGHT){
				transform.position = new Vector3(transform.position.x,MIN_HEIGHT,transform.position.z);
				rb.velocity = new Vector3(0,0,0);
				delay = Random.Range(10,60);
				transform.localScale = new Vector3(0,0,0);
			}
		} 
		// The delay counts down every frame, so the pixel stays still until it reaches zero.
		delay--;

	}

	
}
