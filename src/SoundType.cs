/// <summary>
/// The enum sits inside this class, so it is named SoundType.SoundTypes.
/// </summary>
public class SoundType
{
	public enum SoundTypes
	{
		Sound,
		Voice,
		Music
	}
}
