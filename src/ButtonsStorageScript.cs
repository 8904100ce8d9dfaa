/*
 * Holds the scene's ButtonBase components and lets callers find one by name. It also keeps the
 * shared list of animation labels that ButtonBase clears frame scripts from.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonsStorageScript : MonoBehaviour
{
    public ButtonBase[] buttons;
    public static List<string> frameList;
    // Use this for initialization
    void Awake()
    {
        // The static list is filled once by the first Awake, and later instances reuse it.
        if (frameList == null)
        {
            frameList = new List<string>();
            frameList.Add("fadein");
            frameList.Add("button");
            frameList.Add("tap");
            frameList.Add("fadeout");
            frameList.Add("end");
        }
    }
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Searches the buttons in order and returns the first whose Name matches, or null if none
    /// does.
    /// </summary>
    public ButtonBase GetButtonByName(string name)
    {
        foreach (ButtonBase item in buttons)
        {
            if (item.Name == name)
                return item;
        }
        return null;
    }
}
