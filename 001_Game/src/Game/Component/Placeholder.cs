namespace Game.Component
{
	/// <summary>
	/// The namespace of the game's components; the files here import it.
	/// </summary>
	internal static class Placeholder
	{
	}
}
