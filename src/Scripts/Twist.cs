/*
 * Twists this object's mesh around twistVector every frame, turning each vertex by an angle that
 * grows with its distance along that axis from twistCentre.
 */
using UnityEngine;

[RequireComponent (typeof(MeshFilter))]

public class Twist : MonoBehaviour 
{
	public Vector3 twistVector = Vector3.forward;
	public Vector3 twistCentre = Vector3.zero;
	public float twistAngle;

	private Vector3 [] original;
	private Mesh mesh;
	private Vector3 dv;
	private Vector3 noScale = new Vector3(1,1,1);

	void Start() 
	{
		MeshFilter mf = GetComponent(typeof(MeshFilter)) as MeshFilter;
		mesh = mf.mesh;
		// Each frame starts again from these untouched vertices, so the twist never piles up from
		// one frame to the next.
		original = mesh.vertices;
		dv = new Vector3(mesh.bounds.size.x/2, mesh.bounds.size.y/2, mesh.bounds.size.z/2);
	}

	void Update() 
	{
		twistVector.Normalize();
		
		Vector3[] verts = mesh.vertices;
		int n = verts.Length;
		float sc = -Vector3.Dot(twistVector,twistCentre);
		
		for ( int i = 0; i < n; ++i)
		{
			Vector3 v = copy( original[i] );

			float s = Vector3.Dot(v,twistVector) + sc;
			// A vertex whose offset along the axis equals half the bounds diagonal turns by the
			// full twistAngle, in degrees. A vertex at half that offset turns by half the angle.
			float angle = s / dv.magnitude * twistAngle;

			Matrix4x4 m = Matrix4x4.TRS( Vector3.zero, Quaternion.AngleAxis( angle, twistVector ), noScale );
			verts[i] = m.MultiplyVector(v);
		}
		
		mesh.vertices = verts;
		mesh.RecalculateNormals();
	}
	
	private Vector3 copy( Vector3 orig )
	{
		return new Vector3( orig.x, orig.y, orig.z ); 
	}
}
