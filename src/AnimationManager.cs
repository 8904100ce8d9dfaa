using UnityEngine;
using System.Collections.Generic;
using pumpkin.display;
using CielaSpike;
using pumpkin.swf;

/// <summary>
/// Start and Update are empty, so this component does nothing on its own.
/// </summary>
public class AnimationManager : MonoBehaviour {

    private List<string> _framesLabel;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

}
