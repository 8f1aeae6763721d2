/*
 * Transitions to the questionnaire scene. It passes LoadAssets and the questionnaire proxy's
 * master and state loads to MultipleApiLoadWithSequence. LoadAssets then loads the "questionnaire"
 * bundle and the scene. Activation waits until a fade-out prefab reports completion.
 */
using UnityEngine;
using Game.Common;
using Game.Model;
using Game.VO;
using Game.Assets;
using Game.View;

namespace Game.Scene
{
	public class GotoQuestionnaire : BaseScene
	{
		private AsyncOperation m_nextSceneAsync;

		protected override void Initialize()
		{
			ShowLoading(false, TipsMasterVO.DisplayScene.Disable);
            LoadDatas();
		}

		private void LoadDatas()
		{
			ShowNowLoading(true);

			QuestionnaireProxy QuestProxy = QuestionnaireProxy.GetInstance;
			// With no proxy instance nothing is loaded, so the now-loading indicator stays on and
			// no scene change starts.
			if (QuestProxy != null)
			{
				MultipleApiLoadWithSequence(
					LoadAssets,
					QuestProxy.LoadQuestionnaireMasters,
					QuestProxy.LoadCurrentQuestionnaireState
					);
			}
		}

		private void LoadAssets()
		{
			ShowNowLoading(false);

			string[] assets = {
				"questionnaire"
			};

			AssetBundlesStorehouse.GetInstance.LoadAssetBundles(
				LoadScene,
				new string[0],
				assets,
				false,
				true
				);
		}

		private void LoadScene()
		{
			LoadScene(SCENE_NAME_QUESTIONNAIRE, LoadLevelOnComplete);
		}

        private void LoadLevelOnComplete(AsyncOperation async)
        {
			// Kept so OnComplete can activate the scene later, once the fade finishes.
			m_nextSceneAsync = async;

			var prefab = AssetBundlesStorehouse.GetInstance.GetPrefab("Prefab/Common/Fade/FadeOut");
			var pos = Vector3.zero;
			var fadeObj = (GameObject)Object.Instantiate(prefab, pos, Quaternion.identity);

			if(fadeObj != null) {
				var fade = fadeObj.GetComponent<FadeInOut>();
				// The fade's completion callback is what lets the loaded scene activate.
				fade.SetOnComplete = OnComplete;
			}
		}

		private void OnComplete() {
			m_nextSceneAsync.allowSceneActivation = true; 
			
		}
	}
}
