namespace Game.UI.Common
{
	/// <summary>
	/// The namespace of the game's UI parts; the files here import it.
	/// </summary>
	internal static class Placeholder
	{
	}
}
