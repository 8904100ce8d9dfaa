/*
 * Wraps a clip from the buttons swf for a Unity component. GetMovieClip creates it at half scale,
 * wires up the mouse handlers, and plays from "fadein" until the "button" frame script stops it
 * there. A press plays "tap"; releasing, or leaving while on "untap", plays "untap", and reaching
 * "fadeout" stops the clip back at "button".
 */
using pumpkin.display;
using UnityEngine;
using pumpkin.events;

public class ButtonBase : MonoBehaviour
{
    public MovieClip picture;
    public string movieClipName;

    public string Name;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    public MovieClip GetMovieClip()
    {
        picture = new MovieClip(string.Format("Flash/Buttons/buttons_4_2.swf:{0}", movieClipName));
        picture.name = movieClipName;
        picture.SetScale(0.5f);
        picture.addEventListener(MouseEvent.MOUSE_DOWN, OnBtnDown);
        picture.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeave);
        picture.addEventListener(MouseEvent.MOUSE_UP, OnBtnUp);
        picture.addFrameScript("button", StopPlay);
        // Jumps to "fadein" and then plays from there; StopPlay halts the clip at "button".
        picture.gotoAndStop("fadein");
        picture.play();
        return picture;
    }
    private void StopPlaying(string gotoFrame)
    {
        picture.gotoAndStop(gotoFrame);
        ClearAllDelegate();
    }
    private void StopPlay(CEvent e)
    {
        StopPlaying("button");
    }
    private void StopForTap(CEvent e)
    {
        StopPlaying("untap");
    }
    /// <summary>
    /// Removes the scripts on every label in ButtonsStorageScript.frameList. Before this runs,
    /// ButtonsStorageScript.Awake must already have filled that list.
    /// </summary>
    private void ClearAllDelegate()
    {
        foreach (string frame in ButtonsStorageScript.frameList)
        {
            picture.addFrameScript(frame, null);
        }
    }
    private void OnBtnDown(CEvent e)
    {
        picture.addFrameScript("untap", Utils.instance.MovieClips.ClearAllMcFrameScripts);
        picture.gotoAndPlay("tap");
        // Reattaches the leave listener, because OnBtnLeave and OnBtnUp remove it.
        picture.addEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeave);
        R.soundManager.AddAndPlay(Ext.Localize("ui_tap"),false,false,SoundType.SoundTypes.Sound);
    }


    private void OnBtnLeave(CEvent e)
    {
        MovieClip target = e.target as MovieClip;
        // The release animation plays only when the clip is on the "untap" label. In either case
        // the leave listener is removed.
        if (target.currentLabel == "untap")
        {
            Utils.instance.MovieClips.ClearAllMcFrameScripts(picture);
            picture.addFrameScript("fadeout", StopPlay);
            picture.gotoAndPlay("untap");
        }
        else
        {
        }
        picture.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeave);
    }
    private void OnBtnUp(CEvent e)
    {
        Utils.instance.MovieClips.ClearAllMcFrameScripts(picture);
        picture.addFrameScript("fadeout", StopPlay);
        picture.gotoAndPlay("untap");
        picture.removeEventListener(MouseEvent.MOUSE_LEAVE, OnBtnLeave);
    }
}
