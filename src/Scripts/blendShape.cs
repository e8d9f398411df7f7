/*
 * Sets the first two blend shape weights of the SkinnedMeshRenderer every frame from the values a
 * and b, which this class never changes itself.
 */
using UnityEngine;

public class blendShape : MonoBehaviour {
	public float a;
	public float b;
	private int blendShapeCount;
    private SkinnedMeshRenderer skinnedMeshRenderer;
    private Mesh skinnedMesh;
    private float blendOne;
    private float blendTwo;

	void Awake () {
       // Get the SkinnedMeshRenderer
       skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
       // Get the skinnedMesh
        skinnedMesh = GetComponent<SkinnedMeshRenderer>().sharedMesh;
    }

    void Start()
    {
        blendShapeCount = skinnedMesh.blendShapeCount;
      
        

	}
	
	void Update()
    {
        // Only 2 blendShapes please.
        if(blendShapeCount >= 2){
        // The sine of a, in the range -1 to 1, goes to G.map with the range 0 to 100.
        blendOne = G.map(Mathf.Sin(a),-1,1,0,100);
        blendTwo = G.map(Mathf.Sin(b),-1,1,0,100);
        skinnedMeshRenderer.SetBlendShapeWeight(0, blendOne);
        skinnedMeshRenderer.SetBlendShapeWeight(1, blendTwo);
        }
	}
}
