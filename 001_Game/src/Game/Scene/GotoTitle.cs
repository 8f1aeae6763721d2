/*
 * Loads the title scene, lets it activate as soon as the load callback fires, then hides the
 * now-loading indicator.
 */
using UnityEngine;
using Game.Assets;
using Game.Common;
using Game.Model;
using Game.VO;

namespace Game.Scene
{
	public class GotoTitle : BaseScene
	{
		public GotoTitle()
		{
		}

		protected override void Initialize()
		{	
			ShowLoading (false, TipsMasterVO.DisplayScene.Disable);
			LoadTitle ();
		}

		private void LoadTitle()
		{	
			LoadScene(SCENE_NAME_TITLE, LoadLevelOnComplete);
		}

		private void LoadLevelOnComplete(AsyncOperation async)
		{
			// Lets the loaded scene switch in.
			async.allowSceneActivation = true;
			ShowNowLoading(false);
		}
	}
}
