using pumpkin.display;

/// <summary>
/// Puts the ribbon of its type on a mini-game icon's anchor.
/// </summary>
public class RibbonIcon
{
	public enum Type
	{
		CORNER,
		CROSS
	}

	public MovieClip ribbon { get; private set; }

	public RibbonIcon(MovieClip anchor, Type type)
	{
		ribbon = Utils.instance.MovieClips.GetMovieClip(Labels.pathToForest, "ribbon_" + type.ToString().ToLower(), MovieClipUtils.ScaleType.UIElement);
		ribbon.mouseEnabled = false;
		anchor.addChild(ribbon);
	}
}
