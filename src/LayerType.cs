/// <summary>
/// Four layers; as an enum without explicit values, MainLayer is 0 and UILayer 3.
/// </summary>
public enum LayerType
{
	MainLayer,
	BackLayer,
	GameLayer,
	UILayer
}
