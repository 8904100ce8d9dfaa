/*
 * Runs named queues of MCTransform: on each Do call only the first unfinished transform under each
 * name advances, so transforms sharing a name play in sequence while different names play side by
 * side. Finished transforms are set to null in place, and a name is removed once its list holds no
 * live transform or its first live one has lost its clip. Transforms added while Do is running go
 * to a buffer that is merged at the start of a later Do.
 */
using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;

public class MovieClipTransformer : MonoBehaviour
{
    public Dictionary<string, List<MCTransform>> _transforms;
    
    private Dictionary<string, List<MCTransform>> _buffer;
    
    private bool _working;

    /// <summary>
    /// Set by Del; makes Do return at once, or stop partway through its loop.
    /// </summary>
    public bool _needBreak = false;
    
    public void AddTransform(string name, MCTransform trans)
    {

        // Adding a key to _transforms while Do enumerates its keys would throw, and callbacks
        // fired inside Do can add transforms, so adds made then are buffered.
        if (_working)
        {
            if (_buffer == null)
            {
                _buffer = new Dictionary<string, List<MCTransform>>();
            }
            if (_buffer.ContainsKey(name))
            {
                _buffer[name].Add(trans);
            }
            else
            {
                _buffer.Add(name, new List<MCTransform>());
                _buffer[name].Add(trans);
            }
        }
        else
        {
            if (_transforms == null)
            {
                _transforms = new Dictionary<string, List<MCTransform>>();
            }
            if (_transforms.ContainsKey(name))
            {
                _transforms[name].Add(trans);
            }
            else
            {
                _transforms.Add(name, new List<MCTransform>());
                _transforms[name].Add(trans);
            }
        }
    }


    public void Do(float time)
    {
        if (_needBreak)
            return;

        
        if (_transforms == null || _transforms.Count == 0)
            return;

        if (_buffer != null && _buffer.Count != 0)
        {
            foreach (var key in _buffer.Keys)
            {
                // A buffered list for a running key joins the end of that key's list.
                if (!_transforms.ContainsKey(key))
                {
                    _transforms.Add(key, _buffer[key]);
                }
                else
                {
                    _transforms[key].AddRange(_buffer[key]);
                }
            }
            _buffer.Clear();
        }

        _working = true;

        List<string> delKeys = new List<string>();
        foreach (var key in _transforms.Keys)
        {
            if (_needBreak)
                break;

            if (_transforms[key] != null && _transforms[key].Count != 0)
            {
                int pos = 0;
                // Finds the first non-null entry: for [null, T] pos is 1, and an all-null list
                // ends with pos past the end.
                for (; pos <= _transforms[key].Count; pos++)
                {
                    if (pos != _transforms[key].Count && _transforms[key][pos] != null)
                        break;
                }

                // A missing clip on the first live transform drops the whole name, including any
                // transforms queued behind it.
                if (pos >= _transforms[key].Count || _transforms[key][pos]._transMc == null)
                {
                    delKeys.Add(key);
                }
                else
                {
                    bool isEnded = false;
                    if (_transforms[key][pos]._transMc != null)
                    {
                        isEnded = _transforms[key][pos].Do(time);
                    }
                    else
                    {
                        isEnded = true;
                    }
                    if (isEnded)
                    {
                            // Setting a list element does not change the dictionary, so it is
                            // allowed during the key enumeration.
                            _transforms[key][pos] = null;
                    }
                }
            }
        }

        foreach (var el in delKeys)
        {
            _transforms.Remove(el);
        }
        _working = false;
    }

    public void Clear()
    {
        if (_transforms != null)
        {
            _transforms.Clear();
            _transforms = null;
        }
        if (_buffer != null)
        {
            _buffer.Clear();
            _buffer = null;
        }
        _working = false;
    }

	public void Del()
	{
		_needBreak = true;
		Destroy(this.gameObject);
	}
}
