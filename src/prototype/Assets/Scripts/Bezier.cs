using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Bezier : MonoBehaviour {

	public Vector3 start;
	public Vector3 middle;
	public Vector3 end;

	public LineRenderer lineRenderer;
	public int numberOfPoints = 20; //You can change this to be more or less accurate!
	
	void Start () {
		if(!lineRenderer) { //Check to make sure we have a line renderer component
			lineRenderer = GetComponent<LineRenderer>();
		}
		lineRenderer.useWorldSpace = true; //Use real coordinates, not local ones
	}
	
	void Update ()  {
		if(null == lineRenderer) { //Make sure that we HAVE a line renderer, if not...Bail!
			return;
		}

		// The vertex count is only set for a positive count. With zero or fewer points the loop
		// draws nothing.
		if (numberOfPoints > 0) {
			lineRenderer.SetVertexCount(numberOfPoints);
		}

		//This is where the fun begins, we need to go through from 0 to 1 and create new points based on the values.
		for(int i=0; i<numberOfPoints; i++) {
			// t runs from 0 to 1 inclusive. With 20 points it steps by 1/19.
			float t = i / (numberOfPoints - 1.0f);
			
			//This is the quadratic equation
			Vector3 newPoint = (1-t) * (1-t) * start + 2 * (1-t) * t * middle + t*t * end;
			
			lineRenderer.SetPosition(i, newPoint);
		}
	}
}
