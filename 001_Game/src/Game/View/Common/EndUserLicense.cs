using UnityEngine;
using Game.Common;

namespace Game.View.Common
{
	/// <summary>
	/// The licence: links to the terms and the privacy policy, and the agreement.
	/// </summary>
	public class EndUserLicense : BasePopup
	{
		public static GameObject Build ()
		{
			return Build ("Prefab/Common/EndUserLicense", new Param (true, false, false));
		}

		public void Open ()
		{
		}

		public void OnTerms ()
		{
			Call ("onTerms");
		}

		public void OnPrivacy ()
		{
			Call ("onPrivacy");
		}

		public void OnAgree ()
		{
			Close ();
			Call ("onAgree");
		}
	}
}
