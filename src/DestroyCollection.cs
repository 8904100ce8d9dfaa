using UnityEngine;

/// <summary>
/// Only holds a list of objects to destroy; this class does not destroy them itself.
/// </summary>
public class DestroyCollection : MonoBehaviour
{
    public GameObject[] _goForDestroy;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
