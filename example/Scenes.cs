using System;
using System.IO;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// The host's scenes: for each scene class, a builder that creates the scene's root object
	/// from its description in Scenes/ (the scene class and the objects its fields point to).
	/// </summary>
	public static class Scenes
	{
		public static void Register ()
		{
			foreach (string path in Directory.GetFiles (Path.Combine (AppContext.BaseDirectory, "Scenes"), "*.json")) {
				GameObject description = Host.LoadDescription (File.ReadAllText (path));
				Host.RegisterScene (Path.GetFileNameWithoutExtension (path), () => UnityEngine.Object.Instantiate (description));
			}
		}
	}
}
