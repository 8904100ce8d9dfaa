/*
 * Sample component showing a naming style. Awake caches its transform and game object and fills
 * the city array and mayor dictionary that Start needs. Start then stores the shortest city name
 * and adds a new mayor object under that key. Update moves the object to a random z between 1 and
 * 50 each frame and renames it with that depth.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BaseConvensions
{
  [AddComponentMenu("Game Tools/System/Naming convension")]
  public class NamingConvension : MonoBehaviour
  {
	public const string SAMPLE_CONSTANT = "Name convension instance";

	public enum DirectionType{
	  left	= -1,
	  none	= 0,
	  right = 1,
	}

	//use this instead Vector3
	public struct Vector2D{
	  public float x;
	  public float y;
	}


	Transform				_transform;
	GameObject				_gameObject;

	string[]				_cities;
	string					_shortestCityName;

  protected Dictionary<string, GameObject>
							_cityMayors;

	public int							sampleIntValue		=	5;
	public float						sampleFloatValue	=	5.0f;

	void Awake()
	{
	  //cache for speed optimization
	  _transform	=	this.transform;
	  _gameObject	=	this.gameObject;

	  _cities		=	new string[]{"Vladivostok", "Artyom", "Nakhodka"};
	  _cityMayors	=	new Dictionary<string, GameObject>(3);
	}

	void Start ()
	{
	  shortestCityName = SampleFunc(_cities);
	  _cityMayors.Add(shortestCityName, new GameObject("Sample Mayor"));
	}

	void Update()
	{
	  float _zDepth  = UnityEngine.Random.Range(1.0f, 50.0f);
	  _gameObject.name = SAMPLE_CONSTANT + ": z-position is " + _zDepth;
	  _transform.position = new Vector3(0,0, _zDepth);
	}
	
	public string shortestCityName
	{
	  get{ return _shortestCityName; }
	  private set{ _shortestCityName = value; }
	}


    /// <summary>
    /// Strict &lt; keeps the first of equal-length names. For the Awake list, Artyom (6) beats
    /// Nakhodka (8) and Vladivostok (11). An empty array returns null.
    /// </summary>
    public string SampleFunc(string[] list)
    {
	  float minLength = Single.PositiveInfinity;
	  string result = null;

	  foreach(string name in list)
	  {
		if(name.Length < minLength)
	  	{
		  minLength	= name.Length;
	  	  result		= name;
	  	}
	  }

	  return result;
	}
  }
}
