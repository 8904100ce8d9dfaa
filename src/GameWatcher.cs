/*
 * Counts the time spent in the current mini-game and, when it reaches a limit given in minutes,
 * picks a different mini-game at random and raises ChangeGame with that game's name. The
 * constructor collects every "mini_game" purchase that is default or installed. Callers then keep
 * assigning timeFromStartGame, and the setter fires the event and restarts the count. No event is
 * raised when fewer than two games are available.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GameWatcher
{
    public class GWEventArgs : EventArgs
    {
        public string nextGame;
    }


    public event EventHandler<GWEventArgs> ChangeGame;

    private float _maxTime;
    private float _timeBeforewin;

    public bool _isWin;

    private List<Purchases.PurchaseItem> _lstAvailableGames;

    public string gameName;

    public GameWatcher(string sceneName, float minBeforeWin, float maxTimer)
    {
        // Stored lower-case; GetNextGame compares it with each purchase name by exact string
        // equality.
        gameName = sceneName.ToLower();
        _lstAvailableGames = new List<Purchases.PurchaseItem>();
        

        foreach (var purch in Purchases.items)
        {
            if (purch.type == "mini_game")
            {
                if (purch.defaultInst || purch.isInstalled)
                {
                    _lstAvailableGames.Add(purch);
                }
            }    
        }
        // maxTimer is scaled by 60, so 2 becomes 120 in the same units that are assigned to
        // timeFromStartGame.
        _maxTime = maxTimer * 60f;
    }


    private float _timeFromStartGame;

    public float timeFromStartGame
    {
        set
        {
            _timeFromStartGame = value;
            // Once the limit is reached the event fires and the counter goes back to zero, so a
            // caller adding time each frame starts a new period.
            if (_timeFromStartGame >= _maxTime)
            {
                GWEventArgs arg = GetNextGame();
                OnChangeGame(arg);
                _timeFromStartGame = 0f;
            }
        }
        get
        {
            return _timeFromStartGame;
        }
    }

    private void OnChangeGame(GWEventArgs e)
    {
        // GetNextGame returns null when fewer than two games are available, and then nothing is
        // raised.
        if (e != null)
        {
            var handler = ChangeGame;

            if (handler != null)
                handler(this, e);
        }
    }


    private GWEventArgs GetNextGame()
    {
        GWEventArgs arg = null; 
        
        if (_lstAvailableGames != null && _lstAvailableGames.Count > 1)
        {
            System.Random rand = new System.Random();
            string value = string.Empty;
            // Keeps drawing until the name differs from the current game; with games [a, b] and
            // gameName "a", each draw landing on "a" is retried.
            while (string.IsNullOrEmpty(value))
            {
                string sceneName = _lstAvailableGames[rand.Next(0, _lstAvailableGames.Count)].name;
                if (sceneName != gameName)
                {
                    value = sceneName;
                }
            }

            
            arg = new GWEventArgs();
            arg.nextGame = value;
        }

        return arg;
    }

    

    

    public void Reset()
    {
        _timeFromStartGame = 0f;
        _isWin = false;
    }
}
