/*
 * Streams full animal clips into the active forest scene and unloads those of other scenes, on top
 * of the base Forest scene handling. AddAnimals places translucent static placeholders from one
 * shared SWF and records which animal names each scene holds. AnimalLoad later swaps in the full
 * clips for the active scene, one per frame. AnimalUnload tears down the clips, materials,
 * textures and SWFs of every other scene. The cycle runs unload, then a delayed Invoke of
 * UnloadLoadAnimals, then load; it starts after startup and after each non-return scene move, and
 * a new move cancels a pending load.
 */
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using UnityEngine;

public class ForestLite : Forest
{
    /// <summary>
    /// Single SWF holding the static placeholder clips; preloaded in Start, and unloaded or queued
    /// for unload on quit.
    /// </summary>
    private string _staticSwfPath = "Flash/Animals/Static/Static_animals.swf";
    /// <summary>
    /// Seconds that Invoke waits between the end of AnimalUnload and the start of AnimalLoad.
    /// </summary>
    [SerializeField] private float _loadAnimalsDelay = 1f;
    /// <summary>
    /// Maps a scene name to the animal names AddAnimals found on its map, each name once;
    /// AnimalLoad reads it using the active scene's _backList entry as the key.
    /// </summary>
    private Dictionary<string, List<string>> _dicScenesAndAnimals = new Dictionary<string, List<string>>();

    protected override void Start()
    {
        _dicScenesAndAnimals = new Dictionary<string, List<string>>();
        MovieClipPlayer.preloadSWF(_staticSwfPath);

        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected void PrintRes()
    {
    }

    protected override void FirstDoAfterStart()
    {
        // If no area animals are recorded yet, AnimalUnload removes nothing and goes straight to
        // scheduling AnimalLoad, so this call is what brings in the first scene's full animals.
        StartCoroutine("AnimalUnload");
    }

    private List<T> GetAllObjectsInScene<T>() where T : UnityEngine.Object
    {
        List<T> objectsInScene = new List<T>();
        foreach (T anyObj in Resources.FindObjectsOfTypeAll(typeof(T)))
        {
            // FindObjectsOfTypeAll also returns hidden and asset objects; only those whose
            // hideFlags equal exactly NotEditable or HideAndDontSave are dropped, so other flag
            // combinations stay in the list.
            if (anyObj.hideFlags == HideFlags.NotEditable || anyObj.hideFlags == HideFlags.HideAndDontSave)
                continue;
            objectsInScene.Add(anyObj);
        }
        return objectsInScene;
    }

    private IEnumerator AnimalLoad()
    {
        // Every exit below stops the indicator, including the starts that AnimalUnload left
        // running.
        Utils.instance.StartActivityIndicator();
        var active = GetRealSceneIndex(_activeScene);
        var prefix = _backList[active];
        // No placeholders were recorded for this scene, so there is nothing to upgrade.
        if (!_dicScenesAndAnimals.ContainsKey(prefix))
        {
            Utils.instance.StopActivityIndicator();
            PrintRes();

            yield break;
        }

        var target = _mainLayer.GetChildLayerByName(prefix).GetChildLayerByName("animals");
        var mapLayer = _mainLayer.GetChildLayerByName(prefix).GetChildLayerByName("background");
        MovieClip map = mapLayer.getChildByName<MovieClip>(prefix);
        List<string> lst = _dicScenesAndAnimals[prefix];
        foreach (string animalStr in lst)
        {
            int testActive = GetRealSceneIndex(_activeScene);
            // The scene changed while this coroutine waited a frame. Stop so that no clips go into
            // a scene that is no longer active; clips already added stay in _dicAreaAnimals for
            // the next unload.
            if (testActive != active)
            {
                Utils.instance.StopActivityIndicator();
                PrintRes();
                yield break;
            }

            var animal = R.animals.GetAnimalByName(animalStr).GetMovieClip();
            // The anchor is the map child named animal_ plus the name, the same child AddAnimals
            // used for the placeholder, so the full clip takes the placeholder's spot.
            var anchor = map.getChildByName<MovieClip>(string.Format("animal_{0}", animalStr));
            base.AddAnimal(target, anchor, animal);
            animal.addEventListener(MouseEvent.CLICK, OnAnimalClick);
            animal.addEventListener(MouseEvent.MOUSE_DOWN, OnAnimalDown);

            // AddAnimals named each placeholder static_ plus its clip name. Hiding it keeps the
            // translucent copy from showing under the full clip; a missing placeholder is simply
            // skipped.
            var placeHolder = target.getChildByName<MovieClip>(string.Format("static_{0}", animal.name));
            if (placeHolder != null)
            {
                placeHolder.visible = false;
            }

            if (_dicAreaAnimals == null)
            {
                _dicAreaAnimals = new Dictionary<string, List<MovieClip>>();
            }
            // Records the clip under its scene so AnimalUnload can later find and free it.
            if (!_dicAreaAnimals.ContainsKey(prefix))
            {
                _dicAreaAnimals.Add(prefix, new List<MovieClip>());
            }
            _dicAreaAnimals[prefix].Add(animal);

            // One animal per frame spreads the loading cost and lets the scene check above react
            // to moves.
            yield return 0;
        }

        Utils.instance.StopActivityIndicator();
        PrintRes();
        yield break;
    }

    private IEnumerator AnimalUnload()
    {
        // Only the current scene's animals survive; every other key is torn down.
        int index = GetRealSceneIndex(_activeScene);
        var pref = _backList[index];
        List<string> lstForRemove = new List<string>();
        if (_dicAreaAnimals != null)
        {
            var keys = _dicAreaAnimals.Keys;
            foreach (var key in keys)
            {
                // Nothing in this method stops the indicator. AnimalLoad, started through the
                // Invoke at the end, stops it on each of its exits.
                Utils.instance.StartActivityIndicator();

                if (key != pref)
                {
                    foreach (var animal in _dicAreaAnimals[key])
                    {
                        // The placeholder is found through the animal's parent, so it has to be
                        // shown again before the full clip is removed from that parent.
                        var placeHolder = animal.parent.getChildByName<MovieClip>(string.Format("static_{0}", animal.name));
                        if (placeHolder != null)
                        {
                            placeHolder.visible = true;
                        }

                        animal.parent.removeChild(animal);
                        _stage.removeChild(animal);

                        var ab = R.animals.GetAnimalByName(animal.name);
                        if (ab != null)
                            ab.picture = null;

                        // Materials whose names start with the animal's storage SWF path are
                        // destroyed at once, before its textures and the SWF itself are released;
                        // UnloadUnusedAssets then frees whatever is no longer referenced.
                        foreach (Material mat in Resources.FindObjectsOfTypeAll(typeof(Material)))
                        {
                            if (mat != null && mat.name.StartsWith(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name)))
                            {
                                DestroyImmediate(mat);
                            }
                        }
                        TextureManager.instance.clearTextureMatchingPrefix(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name));
                        MovieClipPlayer.unloadSwf(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name));
                        MovieClipPlayer.rootResourceLoader.unloadSWF(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name));
                        Resources.UnloadUnusedAssets();
                    }
                    // Keys are removed after the loop, because changing the dictionary while
                    // enumerating its Keys would throw.
                    lstForRemove.Add(key);
                    Utils.instance.StartActivityIndicator();

                    // One scene per frame, whether it was torn down or kept.
                    yield return 0;
                }
                else
                {
                    Utils.instance.StartActivityIndicator();

                    yield return 0;
                }
            }
            if (lstForRemove != null && lstForRemove.Count != 0)
            {
                foreach (string s in lstForRemove)
                {
                    _dicAreaAnimals[s].Clear();
                    _dicAreaAnimals[s] = null;
                    _dicAreaAnimals.Remove(s);
                }
            }
            Debug.Log("gc collect called");
            System.GC.Collect();
        }

        // Runs even when _dicAreaAnimals is null, so a load is scheduled after every unload unless
        // InitializeFullSceneMoving cancels it first.
        Invoke("UnloadLoadAnimals", _loadAnimalsDelay);

        yield break;
    }

    protected override void AddAnimals(Layer target, MovieClip map, string sceneName)
    {
        for (int i = 0; i < map.numChildren; i++)
        {
            MovieClip child = map.getChildAt<MovieClip>(i);
            // Only map children named animal_ plus a name are anchors; the rest of the map is left
            // alone.
            if (child.name.StartsWith("animal_"))
            {
                // A failure for one animal is logged as a warning, and the loop goes on with the
                // next child.
                try
                {
                    string animalName = child.name.Replace("animal_", string.Empty);
                    MovieClip movie = Utils.instance.MovieClips.GetMovieClip(_staticSwfPath, animalName, MovieClipUtils.ScaleType.None);
                    movie.name = string.Format("static_{0}", movie.name);
                    // Slightly enlarged and translucent, so the placeholder reads as a preview
                    // until AnimalLoad hides it.
                    movie.SetScale(1.12f, false);
                    movie.alpha = 0.6f;

                    base.AddAnimal(target, child, movie);

                    lock (_dicScenesAndAnimals)
                    {
                        if (!_dicScenesAndAnimals.ContainsKey(sceneName))
                        {
                            List<string> lst = new List<string>();
                            _dicScenesAndAnimals.Add(sceneName, lst);
                        }
                        // The Contains check keeps each name once per scene, even if the map lists
                        // it twice.
                        if (!_dicScenesAndAnimals[sceneName].Contains(animalName))
                        {
                            _dicScenesAndAnimals[sceneName].Add(animalName);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning(e.ToString());
                }
            }
        }
    }

    protected override void InitializeFullSceneMoving(bool isBtn)
    {
        if (!_isSceneReturn)
        {
            // A new move that is not a return cancels the pending delayed load, so AnimalLoad does
            // not start while scenes are moving; EndFullSceneMoving restarts the cycle.
            CancelInvoke("UnloadLoadAnimals");
        }
        base.InitializeFullSceneMoving(isBtn);
    }

    // the end of event
    protected override void EndFullSceneMoving()
    {
        // Read before the base call, so the decision below uses this move's value whatever the
        // base does with the field.
        bool isRet = _isSceneReturn;
        base.EndFullSceneMoving();

        if (!isRet)
        {
            StartCoroutine("AnimalUnload");
        }
    }

    private void UnloadLoadAnimals()
    {
        StartCoroutine("AnimalLoad");
    }

    protected override void DeleteAdditionalScenes()
    {
        // Deletes scenes at distance two and beyond on both sides, keeping the active scene and
        // its direct neighbours, and stops at the first distance where neither side exists.
        // Example: with active scene 5 and layers 3 to 8, i=2 deletes 7 and 3, i=3 deletes 8, and
        // i=4 finds neither 9 nor 1 and breaks.
        for (var i = 2;; i++)
        {
            if (!_mainLayer.ChildLayersContains(GetSceneName(_activeScene + i)) &&
                !_mainLayer.ChildLayersContains(GetSceneName(_activeScene - i)))
            {
                break;
            }
            if (_mainLayer.ChildLayersContains(GetSceneName(_activeScene + i)))
            {
                DeleteScene(_activeScene + i);
            }
            if (_mainLayer.ChildLayersContains(GetSceneName(_activeScene - i)))
            {
                DeleteScene(_activeScene - i);
            }
        }
    }

    protected override void DeleteScene(int sceneIndex)
    {
        var sceneName = GetSceneName(sceneIndex);
        // Only an existing layer is deleted; other indices are ignored.
        if (_mainLayer.ChildLayersContains(sceneName))
        {
            var target = _mainLayer.GetChildLayerByName(sceneName).GetChildLayerByName("animals");
            for (int i = 0; i < target.numChildren; i++)
            {
            }
            _mainLayer.DeleteChildLayer(sceneName);
        }
    }

    protected override void UnloadBeforeQuit(bool isForce)
    {
        // When forced, the main and static SWFs are released now, along with every animal storage
        // SWF that still has a picture. Otherwise only the two shared paths are queued for the
        // loading level to unload.
        if (isForce)
        {
            UnloadSwf(_swfPrefix);
            UnloadSwf(_staticSwfPath);

            foreach (var animal in R.animals.animals)
            {
                if (animal.picture != null)
                {
                    animal.picture = null;
                    UnloadSwf(string.Format("Flash/Animals/Storage/AnimalsStorage_{0}.swf", animal.name));
                }
            }
        }
        else
        {
            LoadingLevel.swfForUnload.Add(_swfPrefix);
            LoadingLevel.swfForUnload.Add(_staticSwfPath);
        }

        base.UnloadBeforeQuit(isForce);
    }

    private void UnloadSwf(string name)
    {
        // Same release order as in AnimalUnload: textures by prefix, then the player's SWF, then
        // the root loader's copy.
        TextureManager.instance.clearTextureMatchingPrefix(name);
        MovieClipPlayer.unloadSwf(name);
        MovieClipPlayer.rootResourceLoader.unloadSWF(name);
    }

    protected override void LoadAnimalDetails()
    {
        R.appManager.LogLocation("AnimalDetails");
        Input.multiTouchEnabled = true;
        R.nextLoadLevel = "AnimalDetails";
        // Queues the shared SWFs instead of unloading them, so the transition can free them later,
        // then hands over to Utils to load the next level.
        UnloadBeforeQuit(false);
        Utils.instance.LoadLevel(MovieClipOverlayCameraBehaviour.instance);
    }

    protected void ClearListeners(DisplayObjectContainer doc)
    {
        doc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        doc.removeAllEventListeners(MouseEvent.MOUSE_UP);
        doc.removeAllEventListeners(MouseEvent.MOUSE_MOVE);
        doc.removeAllEventListeners(MouseEvent.CLICK);

        // Recurses depth-first into every nested container, so the whole subtree loses these four
        // mouse listeners; children that are not containers are skipped.
        for (int i = 0; i < doc.numChildren; i++)
        {
            if (doc.getChildAt(i) is DisplayObjectContainer)
            {
                ClearListeners(doc.getChildAt<DisplayObjectContainer>(i));
            }
        }
    }
}
