/*
 * Sets up the puzzle scene on top of the shared area-select game: it names the level, logs which
 * area was chosen, and stops all sounds before going back.
 */
using UnityEngine;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;

public class Puzzle : GameWithAreaSelect
{
    protected override void Awake()
    {
        R.currentLevel = "Puzzle";
        base.Awake();
    }

    protected override void OnAreaIconClick(CEvent e)
    {
        base.OnAreaIconClick(e);
        R.appManager.LogPuzzleAreaClicked(R.currentArea.ToString());
    }

    protected override void OnBackClick(CEvent e)
    {
        R.soundManager.StopAndDestroyAll();
        base.OnBackClick(e);
    }
}
