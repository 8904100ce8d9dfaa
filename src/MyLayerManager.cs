/*
 * Holds a list of Layer objects, created in Start, for removal, clearing and lookup by layerName.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyLayerManager : MonoBehaviour {
	
	public List<Layer> currentLayers;
	
	void Start () {
		currentLayers = new List<Layer>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void DeleteLayer(Layer layer)
	{
		currentLayers.Remove(layer);
	}
	
	public void ClearAllLayers()
	{
		for(int i=0;i<currentLayers.Count;i++)
		{
			currentLayers[i] = null;
		}
		currentLayers.Clear();
		currentLayers = new List<Layer>();
	}
	
	/// <summary>
	/// Returns the first match, or null when the list is null, empty or lacks the name.
	/// </summary>
	public Layer GetLayerByName(string name)
	{
		if(null != currentLayers && currentLayers.Count > 0)
		{
			foreach(Layer layer in currentLayers)
			{
				if(layer.layerName == name)
				{
					return layer;
				}
			}
		}
		return null;
	}
}
