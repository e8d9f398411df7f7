using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class Bend : MonoBehaviour {

	//This script will bend the mesh along the 'Z' axis of your local transform.
	//Object will be "curved" into a circle, with the total mesh width as the circumference.
	Vector3[] original;

	public float force;
	Mesh mesh;

	/// <summary>
	/// The vertices are captured once, and each bend is worked out from them, so bends never build
	/// on each other. Reading MeshFilter.mesh gives this object its own mesh instance.
	/// </summary>
	void Start () {
		//Get the mesh reference.
		MeshFilter MF = this.GetComponent(typeof (MeshFilter)) as MeshFilter;
		mesh = MF.mesh;
		original = mesh.vertices;
		//Store the vertices of the mesh in original.
	}
	
	void Update () {
		// Zero force restores the captured vertices. It also keeps the 1 / force below from
		// dividing by zero.
		if (force == 0) {
			mesh.vertices = original;
			mesh.RecalculateNormals();
			return;
		}

		//Copy the mesh's current vertices to the vert array.
		Vector3[] vert = mesh.vertices;
		int count = vert.Length;

		//Iterate through the count and modify each vert.
		float radius = 1 / force;
		for (int i = 0; i < count; i++) {
			//Safety mechanism to prevent anythign off
			Vector3 origCopy = copy (original [i]);
			//Get the z value of this vert.
			float z = origCopy.z;
			//Get the x value of this vert.
			float x = origCopy.x;

			//Calculate the angle in radians of this z position.
			float rad = (Mathf.PI / 2) + (force * z);

			//Calculate the bent position on the circle.
			float temp_x = Mathf.Sin (rad) * (radius + x);
			float temp_z = Mathf.Cos (rad) * (radius + x);
			//Calculate the Z axis translation.
			vert [i].z = -1 * temp_z;


			//Calculate the X axis translation.
			vert [i].x = temp_x - radius;
		}

		//Set the vertices of the mesh to the new verts.
		mesh.vertices = vert;
		mesh.RecalculateNormals();
	}

	Vector3 copy(Vector3 orig) {
        return new Vector3(orig.x, orig.y, orig.z);
	}
}
