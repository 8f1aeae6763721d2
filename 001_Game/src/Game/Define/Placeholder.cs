namespace Game.Define
{
	/// <summary>
	/// The namespace of the game's definitions; the files here import it.
	/// </summary>
	internal static class Placeholder
	{
	}
}
