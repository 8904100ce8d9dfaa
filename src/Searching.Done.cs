using System.Collections;
using UnityEngine;
using pumpkin.display;

public partial class Searching
{
	/// <summary>
	/// The objects grow one after another from their start scale to the scale stored for them,
	/// each with a tap sound. Every grow takes the same time, so the last one ends last and shows
	/// the round's first task card.
	/// </summary>
	private IEnumerator Done()
	{
		foreach (MovieClip mc in _lstObjects)
		{
			MCTransform.TransformCallBack postAction = null;
			if (_lstObjects.IndexOf(mc) == _lstObjects.Count - 1)
				postAction = CreateMissionHelp;
			
			PlayTep();
			
			MCTransform upScale = new MCTransform(mc, MCTransform.MCTransformType.Scale,
			                                      0.25f, MCTransform.IntervalType.Timer, postAction);
			upScale.AddTarget(_animalBaseScale[mc] * 1.3f);
			upScale.AddTarget(_animalBaseScale[mc]);
			
			Utils.instance.MovieClips.movieClipTransformer.AddTransform(mc.name + "res_done", upScale);
			
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// A level lasts the nine rounds of a cycle, so the level raised by base.StartWin is set back
	/// to the one the round was played at, which the object count from Initialize still tells.
	/// </summary>
	private void ChangeLevel()
	{
		switch (_countOfObjects)
		{
		case 16:
			ChangeLevel(LevelType.Medium);
			break;
		case 22:
			ChangeLevel(LevelType.Hard);
			break;
		default:
			ChangeLevel(LevelType.Easy);
			break;
		}
	}
}
