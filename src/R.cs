/// <summary>
/// Short name for GameReferences' statics.
/// </summary>
public class R : GameReferences {}
