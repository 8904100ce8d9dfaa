/*
 * Layer wraps an empty clip from Flash/Empty.swf and keeps a list of child layers next to its
 * ordinary display children, so layers can be found by name. Name lookups scan the list in order
 * and stop at the first match, so duplicate names resolve to the earliest one added.
 */
using System.Collections.Generic;

using pumpkin.display;
using pumpkin.events;

/// <summary>
/// Display layer that can hold nested child layers; the game and UI layers are scaled by R.scale,
/// the main layers that hold them and the back layer are not.
/// </summary>
public class Layer: MovieClip
{				
	#region Const

	private const int baseWidth = 1024;	
	private const int baseHeight = 768;

	#endregion Const

	#region Public
		
	public string layerName;
	public LayerType type;

	public Layer parentLayer;
	public List<Layer> childLayers;

	#endregion Public

	#region Methods

	public Layer(string layerName, LayerType type) : base("Flash/Empty.swf" + ":" + "emptyMc")
	{	
		this.layerName = layerName;		
		this.type = type;

		this.childLayers = new List<Layer>();

		// Scaling happens once, at construction; a later change to R.scale does not affect
		// existing layers.
		if (this.type != LayerType.BackLayer && this.type != LayerType.MainLayer)
			Ext.SetScale(this, R.scale, false);
	}
	
	public void AddChildLayer(Layer childLayer)
	{
		// Sets the back-link, the list entry and the display child together so the three stay
		// consistent.
		childLayer.parentLayer = this;

		this.childLayers.Add(childLayer);
		this.addChild(childLayer);
	}
	
	public void AddMovieClip(MovieClip mc)
	{
		this.addChild(mc);
	}

	public void AddMovieClip(MovieClip mc, int x, int y)
	{
		mc.x = x;
		mc.y = y;

		this.addChild(mc);
	}
	
	/// <summary>
	/// Linear search; returns null when no layer has that name.
	/// </summary>
	public Layer GetChildLayerByName(string childName)
	{
		foreach(Layer curLayer in this.childLayers)
		{
			if (curLayer.layerName == childName)
			{
				return curLayer;
			}
		}
		
		return null;
	}
	
	public bool ChildLayersContains(string childName)
	{
		foreach(Layer curLayer in this.childLayers)
		{
			if (curLayer.layerName == childName)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Does nothing for an unknown name; otherwise detaches the layer from the stage, the list and
	/// this clip.
	/// </summary>
	public void DeleteChildLayer(string childName)
	{
		if (ChildLayersContains(childName))
		{
			Layer tempLayer = GetChildLayerByName(childName);
			stage.removeChild(tempLayer);
			childLayers.Remove(tempLayer);
			removeChild(tempLayer);
			tempLayer = null;
		}
	}

	#endregion Methods
}
