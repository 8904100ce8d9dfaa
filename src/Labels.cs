/*
 * Gathers string constants shared across the program: store display names, level names, two unlock
 * identifiers, keys under an Update prefix, a Ribbons prefix, language and region codes, a camera
 * name, event categories, quality labels and paths to Flash assets. Because every member is const,
 * its value is compiled into each caller, so changing one requires rebuilding code that uses it.
 */
using System;
public static class Labels
{
	/// <summary>
	/// Store display names; the fallback unknownStore reads "Other", not "Unknown".
	/// </summary>
	public const string ingameStore = "In-game Store";
	public const string appStore = "App Store";
	public const string googleStore = "Google Play";
	public const string amazonStore = "Amazon";
	public const string samsungStore = "Samsung Apps";
	public const string yandexStore = "Yandex Store";
	public const string operaStore = "Opera Mobile Store";
	public const string genericStore = "Generic Store";
	public const string unknownStore = "Other";

	/// <summary>
	/// Puzzle and Coloring each have Preview and Do variants sharing their base name.
	/// </summary>
	public const string levelLoading = "Loading";
	public const string levelMenu = "Menu";
	public const string levelParents = "Parents";
	public const string levelSettings = "Settings";
	public const string levelAbout = "About";
	public const string levelExtend = "Extend";
	public const string levelForest = "Forest";
	public const string levelAnimalDetails = "AnimalDetails";
	public const string levelArials = "Arials";
	public const string levelHomes = "Homes";
	public const string levelFeeding = "Feeding";
	public const string levelMemory = "Memory";
	public const string levelSearching = "Searching";
	public const string levelAbc = "ABC";
	public const string levelDigits = "Digits";
	public const string levelPuzzle = "Puzzle";
	public const string levelPuzzlePreview = "PuzzlePreview";
	public const string levelPuzzleDo = "PuzzleDo";
	public const string levelColoring = "Coloring";
	public const string levelColoringPreview = "ColoringPreview";
	public const string levelColoringDo = "ColoringDo";

	/// <summary>
	/// The premium identifier is the base identifier plus a _premium suffix.
	/// </summary>
	public const string unlockFullGame = "unlock_full_game";
	public const string unlockFullGamePremium = "unlock_full_game_premium";

	/// <summary>
	/// Both keys share the Update/ prefix and differ only in the final segment.
	/// </summary>
	public const string previousVersion = "Update/previousVersion";
	public const string currentVersion = "Update/currentVersion";

	/// <summary>
	/// The trailing slash lets a name be appended directly.
	/// </summary>
	public const string ribbons = "Ribbons/";

	public const string au = "au";
	public const string en = "en";
	/// <summary>
	/// Only en-gb combines language and region; gb and au stand alone.
	/// </summary>
	public const string enGb = "en-gb";
	public const string es = "es";
	public const string fr = "fr";
	public const string ru = "ru";
	public const string gb = "gb";

	public const string mainCamera = "MainCamera";

	public const string miniGame = "mini_game";
	public const string purchasesEventCategory = "Purchases";

	public const string memoryClassByDeviceEventCategory = "MemoryClassByDevice";
	public const string memoryClassByValueEventCategory = "MemoryClassByValue";
	public const string lowQuality = "Low";
	public const string normalQuality = "Normal";

	/// <summary>
	/// Both paths contain spaces and must be passed unchanged.
	/// </summary>
	public const string pathToStaticAnimals = "Flash/Animals/Static/Static_animals.swf";
	public const string pathToForest = "Flash/Forest/backs with bush.swf";
}
