/*
 * Tweens one property of a movie clip (scale, x, y, rotation or alpha) through a queue of targets,
 * advancing once per call of Do. Targets are queued with AddTarget, and at least one must be
 * queued before the first Do. Each step starts from the clip's value at that moment, read by Init,
 * and moves by GetDelta each call until it reaches or passes its target, where the value is
 * snapped to the target and an optional hold runs. After the last step Do returns true and the
 * callback fires once.
 */
using System;
using System.Collections.Generic;
using pumpkin.display;


public class MCTransform
{
    public delegate void TransformCallBack();

    public enum MCTransformType
    {
        Scale,
        CoordX,
        CoordY,
        Rotation,
        Alpha
    }

    public enum IntervalType
    {
        Speed,
        Timer
    }

    public const float EPSILON = 0.01f;
    
    private List<MCTransTarget> _targets;
    
    public MovieClip _transMc;
    public MCTransformType _type;
    private float _targetValue;
    /// <summary>
    /// Units per unit of time passed to Do under Speed; the full duration of each step under Timer.
    /// </summary>
    private float _intervalOrSpeed;
    private IntervalType _intervalType;
    public TransformCallBack _callBack;
    
    private float? _delay;

    /// <summary>
    /// Null until the first Do, which starts step 0; afterwards the index of the running step.
    /// </summary>
    private int? _phase = null;
    private bool _isEnded;

    private float _currentValue;
    private float _startValue;

    private float _currentTime;

    public MCTransform(MovieClip mc, MCTransformType type, float intervalOrSpeed, IntervalType intervType = IntervalType.Timer, TransformCallBack callBack = null)
    {
        _transMc = mc;
        _type = type;
        _intervalOrSpeed = intervalOrSpeed;
        _intervalType = intervType;
        _callBack = callBack;

        if (intervType == IntervalType.Timer)
        {
            _currentTime = 0;
        }
    }

    public bool Do(float time)
    {
        // A missing clip ends the tween at once, without calling the callback.
        if (_transMc == null)
            _isEnded = true;

        if (_isEnded)
            return true;

        if (_phase == null)
        {
            _phase = 0;
            Init();
            _targetValue = _targets[_phase.Value].Target;
            _delay = _targets[_phase.Value].Delay;
        }

        float delta = GetDelta(time);
        // Reached when the next value would reach or pass the target in the direction away from
        // start; a step whose start equals its target counts as reached on its first call.
        if ((_currentValue + delta <= _targetValue && (_startValue > _targetValue)) || (_currentValue + delta >= _targetValue && (_startValue <= _targetValue)))
        {
            _currentValue = _targetValue;
            switch (_type)
            {
                case MCTransformType.Scale:
                    // The property is written only if it differs, and every later call of a
                    // holding step lands here again, since its value stays at the target.
                    if (_transMc.scaleX != _targetValue)
                        _transMc.SetScale(_currentValue, false);
                    break;
                case MCTransformType.CoordX:
                    if (_transMc.x != _targetValue)
                        _transMc.x = _currentValue;
                    break;
                case MCTransformType.CoordY:
                    if (_transMc.y != _targetValue)
                        _transMc.y = _currentValue;
                    break;
                case MCTransformType.Rotation:
                    if (_transMc.rotation != _targetValue)
                        _transMc.rotation = _currentValue;
                    break;
                case MCTransformType.Alpha:
                    if (_transMc.alpha != _targetValue)
                        _transMc.alpha = _currentValue;
                    break;
                default:
                    UnityEngine.Debug.LogError("Unknown type of transformation!");
                    break;
            }

            if (_delay == null)
            {
                if (_phase != null) _phase++;
                if (_phase != null && _phase >= _targets.Count)
                {
                    _isEnded = true;
                }
                else
                {
                    // The next step starts from wherever the clip is now, not from the previous
                    // target.
                    Init();
                    _targetValue = _targets[_phase.Value].Target;
                    _delay = _targets[_phase.Value].Delay;
                }
                // The callback fires once, on the call that ends the last step; later calls return
                // at the ended check above.
                if (_callBack != null && _isEnded && _transMc != null)
                {
                    SetEnded();
                    _callBack();
                }
            }
            else
            {
                // The arrival call already counts against the hold: with delay 1 and 0.25 per
                // call, the step advances on the fourth call, counting the arrival.
                _delay -= time;
                if (_delay.Value <= 0)
                {
                    if (_phase != null) _phase++;
                    if (_phase != null && _phase >= _targets.Count)
                        _isEnded = true;
                    else
                    {
                        Init();
                        _targetValue = _targets[_phase.Value].Target;
                        _delay = _targets[_phase.Value].Delay;
                    }
                    if (_callBack != null && _isEnded && _transMc != null)
                    {
                        SetEnded();
                        _callBack();
                    }
                }
            }
        }
        else
        {
            _currentValue += delta;
            switch (_type)
            {
                case MCTransformType.Scale:
                    _transMc.SetScale(_currentValue, false);
                    break;
                case MCTransformType.CoordX:
                    _transMc.x = _currentValue;
                    break;
                case MCTransformType.CoordY:
                    _transMc.y = _currentValue;
                    break;
                case MCTransformType.Rotation:
                    _transMc.rotation = _currentValue;
                    break;
                case MCTransformType.Alpha:
                    _transMc.alpha = _currentValue;
                    break;
                default:
                    UnityEngine.Debug.LogError("Unknown type of transformation!");
                    break;
            }
        }

        return _isEnded;
    }

    public float GetDelta(float time)
    {
        float delta = 0;
        if (_intervalType == IntervalType.Speed)
        {
            // Speed 2 with time 0.5 moves 1 unit, negated when the target lies below the start.
            delta = _intervalOrSpeed * time;
            if (_targetValue < _startValue)
                delta *= -1;
        }
        else
        {
            _currentTime += time;
            if (_currentTime >= _intervalOrSpeed)
            {
                _currentTime = _intervalOrSpeed;
            }
            // Each call moves its share of the span: interval 2, start 0, target 10 and time 0.5
            // give 2.5, so the target is reached after 2 units of time.
            delta = time / _intervalOrSpeed * (_targetValue - _startValue);
        }
        return delta;
    }

    public void Init()
    {
        // Start and current are both set from the clip, so a step restarts from the live value.
        switch (_type)
        {
            case MCTransformType.Scale:
                _currentValue = _transMc.scaleX;
                _startValue = _transMc.scaleX;
                break;
            case MCTransformType.CoordX:
                _currentValue = _transMc.x;
                _startValue = _transMc.x;
                break;
            case MCTransformType.CoordY:
                _currentValue = _transMc.y;
                _startValue = _transMc.y;
                break;
            case MCTransformType.Rotation:
                _currentValue = _transMc.rotation;
                _startValue = _transMc.rotation;
                break;
            case MCTransformType.Alpha:
                _currentValue = _transMc.alpha;
                _startValue = _transMc.alpha;
                break;
            default:
                UnityEngine.Debug.LogError("Unknown type of transformation!");
                break;
        }
    }

    /// <summary>
    /// Targets run in the order added; each entry becomes one step.
    /// </summary>
    public void AddTarget(float target, float? delay = null)
    {
        if (_targets == null)
        {
            _targets = new List<MCTransTarget>();
        }
        _targets.Add(new MCTransTarget(target, delay));
    }

    private void SetEnded()
    {
        _isEnded = true;
    }
}
