using System.Collections;
using UnityEngine;
using pumpkin.display;

/// <summary>
/// Opens only when the pointer is held on the target for the whole hold time. The caller creates
/// it on press and closes it on release or leave; a progress clip shows the hold at the offset.
/// </summary>
public class ParentGate
{
	public delegate void PassedCallback();

	const string GATE_SWF = "Flash/Common/common.swf";
	const string GATE_SYMBOL = "parent_gate";

	MovieClip _target;
	MovieClip _progress;
	PassedCallback _onPassed;
	float _holdTime;
	bool _isClosed;

	public ParentGate(MovieClip target, PassedCallback onPassed, Vector2 offset = default(Vector2), float holdTime = 3f)
	{
		_target = target;
		_onPassed = onPassed;
		_holdTime = holdTime;

		_progress = Utils.instance.MovieClips.GetMovieClip(GATE_SWF, GATE_SYMBOL, MovieClipUtils.ScaleType.UIElement);
		_progress.mouseEnabled = false;
		_progress.mouseChildrenEnabled = false;
		_progress.x = offset.x;
		_progress.y = offset.y;
		_progress.gotoAndStop(1);
		_target.addChild(_progress);

		ZenmeNix.Coroutiner.StartCoroutine(Hold());
	}

	IEnumerator Hold()
	{
		float time = 0f;
		while (!_isClosed && time < _holdTime)
		{
			yield return null;
			time += Time.deltaTime;
			if (_progress != null)
				_progress.gotoAndStop(Mathf.Clamp(Mathf.CeilToInt(time / _holdTime * _progress.totalFrames), 1, _progress.totalFrames));
		}
		if (!_isClosed)
		{
			Close();
			if (_onPassed != null)
				_onPassed();
		}
	}

	public void Close()
	{
		_isClosed = true;
		if (_progress != null && _progress.parent != null)
			_progress.parent.removeChild(_progress);
		_progress = null;
	}
}
