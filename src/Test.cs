using UnityEngine;

[ExecuteInEditMode]
public class Test : MonoBehaviour {
    private Plane _plane;
    public Texture2D _tex;
	public Shader _shader;
	public Material _mat;

    // Use this for initialization
    void Start()
    {
		
    }

	
	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Builds a textured quad named paintPlane at the camera, as wide and high as the texture. Under
	/// ExecuteInEditMode, every Awake in the editor adds another plane.
	/// </summary>
	void Awake()
	{
		Vector2 size = Vector2.zero;
		size.x = _tex.width;
		size.y = _tex.height;

		Camera cam = MovieClipOverlayCameraBehaviour.instance.camera;
		var go = new GameObject("paintPlane");
		go.transform.LookAt(cam.transform);
		go.transform.position = cam.transform.position;

		Vector3[] verts = new Vector3[]
		{
			new Vector3(0, 0, 0),
			new Vector3(0, size.y, 0),
			new Vector3(size.x, size.y, 0),
			new Vector3(size.x, 0, 0),
		};
		Rect rect = Rect.MinMaxRect(0,0,1,1);
		// V is 1 minus the rect's y, so a rect measured from the top maps into Unity's bottom-up
		// UVs. The full 0..1 rect gives the plain mapping.
		Vector2[] uvs = new Vector2[]
		{
			new Vector2(rect.xMin, 1 - rect.yMax),
			new Vector2(rect.xMin, 1 - rect.yMin),
			new Vector2(rect.xMax, 1 - rect.yMin),
			new Vector2(rect.xMax, 1 - rect.yMax)
		};
		// Two triangles, 0-1-2 and 0-2-3, cover the quad. Their winding decides which face is
		// drawn.
		int[] tris = new int[] { 0, 1, 2, 0, 2, 3 };
		Mesh mesh = new Mesh();
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = tris;

		MeshFilter meshFilter = go.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
		meshFilter.mesh = mesh;
		meshRenderer.material = _mat;
		meshRenderer.material.mainTexture = _tex;
	}
}
