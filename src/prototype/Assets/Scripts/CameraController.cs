/*
 * Orbits the camera around the middle of the city grid at a fixed distance and height, and turns
 * it to face that centre while lockedToCenter is set. Start derives the grid size from the grid
 * constants. When controllable is set, dragging with the left mouse button changes the orbit angle
 * relative to where the drag began.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {
    public int targetRow;
    public int targetCol;
    public int offset = 10;
    public float speed = 0.1f;
    public float CITY_W;
    public float CITY_H;
    public int MARGIN_X = 40;
    public int MARGIN_Y = 20;
    public float SCROLL_SPEED = 0.1f;
    public float DISTANCE = 15f;
    public float angle;
    public float angleY;
    public Vector3 cityCenter;
    public Vector3 dragPoint;
    public float lastAngle;
    public float lastAngleY;
    public float height;
    public Camera camera;
    public bool controllable;
    public bool lockedToCenter;
    public bool draggable;
    // Use this for initialization
    void Start () {
        // Span from the first to the last block centre: rows - 1 gaps, each one a block size plus
        // the spacing.
        CITY_W = (G.ROWS - 1) * (G.blockSize + G.blockDistance);
        CITY_H = (G.COLS - 1) * (G.blockSize + G.blockDistance);
        height = 2;
        camera = GetComponent<Camera>();
        camera.orthographicSize = 8;
        cityCenter = new Vector3(CITY_W / 2, height, CITY_H / 2);
        angle = 45;
        lockedToCenter = true;
        draggable = false;
	}
    public void setTarget(int r, int c) {
        targetRow = r;
        targetCol = c;
    }
	
	// Update is called once per frame
	void Update () {
        if (controllable) {
            if (Input.GetMouseButtonDown(0)) {
                dragPoint = Input.mousePosition;
                lastAngle = angle;
                lastAngleY = angleY;
            }
            if (Input.GetMouseButton(0)) {
                // Angles are measured from the press point, so each 10 pixels of drag turns the
                // camera 1 degree.
                angle = lastAngle + (dragPoint.x - Input.mousePosition.x) / 10;
                angleY = lastAngleY + (dragPoint.y - Input.mousePosition.y) / 10;
            }
        }
        // A point on a circle of radius DISTANCE around the centre; at 45 degrees with DISTANCE 15
        // it sits about 10.6 units back on both X and Z, at height 15 × 0.5 + 2 = 9.5.
        float dx = CITY_W / 2 - DISTANCE * Mathf.Cos(angle * Mathf.PI / 180);
        float dz = CITY_H / 2 - DISTANCE * Mathf.Sin(angle * Mathf.PI / 180);
        float newHeight = DISTANCE * .5f + height;
        transform.position = new Vector3(dx, newHeight, dz);
        if (lockedToCenter) {
            transform.LookAt(cityCenter);
        }
	}
}
