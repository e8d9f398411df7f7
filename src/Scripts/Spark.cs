/*
 * Spawns a ring of spark pixels under this object and can destroy them all later.
 */
using UnityEngine;

public class Spark : MonoBehaviour {
	public SparkPixel sparkPixelPrefab;
	// Use this for initialization
	void Start () {
		int pixels = 4;
		for(int n = 0; n < pixels; n++){
			SparkPixel sparkPixel = Instantiate(sparkPixelPrefab);
			sparkPixel.transform.parent = transform;
			
			// The pixels are spread evenly around a circle, e.g. 4 pixels give angles 0, π/2, π
			// and 3π/2 at radius 0.3.
			float angle = ( Mathf.PI*2 / pixels ) * n;
	        
	        float x = Mathf.Cos (angle) * 0.3f;
	        float z = Mathf.Sin (angle) * 0.3f;

	        // Staggered delays of 0, 6, 12 and 18 make the pixels start one after another.
	        sparkPixel.delay = n*6;
			sparkPixel.transform.localPosition = new Vector3(x,1,z);

			sparkPixel.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
		}
	}

	public void destroyPixels(){
		int count = this.transform.childCount;
		// Destroy pixel prefabs
		for (int i = count - 1; i >= 0; i--)
		{
		    Destroy(this.transform.GetChild(i).gameObject);
		}
	}

	void Update () {

	}
}
