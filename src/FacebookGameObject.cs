using UnityEngine;

/// <summary>
/// Empty component. Start and Update hold no logic.
/// </summary>
public class FacebookGameObject : MonoBehaviour {
	
	// Use this for initialization
	void Start () {		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	

}
