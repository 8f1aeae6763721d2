using System.Collections.Generic;
using Game.Model;

namespace Game.Assets
{
	/// <summary>
	/// Pairs each asset bundle name with the path of its file on the CDN, under the resource
	/// version.
	/// </summary>
	public static class AssetBundlePairs
	{
		public static List<string> GetAssetBundlePairs (string[] assetBundleNames)
		{
			List<string> paths = new List<string> ();
			foreach (string name in assetBundleNames) {
				paths.Add (GetPath (name));
			}
			return paths;
		}

		public static string[] GetAssetBundlePairsToArray (string[] assetBundleNames)
		{
			return GetAssetBundlePairs (assetBundleNames).ToArray ();
		}

		public static string GetPath (string assetBundleName)
		{
			return DownloadProxy.GetResourceVersionToString () + "/" + assetBundleName;
		}
	}
}
