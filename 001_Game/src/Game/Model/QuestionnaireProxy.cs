/*
 * Loads the questionnaire masters and the user's current state into one shared instance through
 * BaseProxy.Request, which runs done after the call whether it succeeded or not.
 */
using System.Collections.Generic;
using Game.Common;

namespace Game.Model
{
	/// <summary>
	/// The questionnaires and the user's answering state, from the server.
	/// </summary>
	public class QuestionnaireProxy : BaseProxy
	{
		public class Master
		{
			public int code;
			public string title = string.Empty;
		}

		public class State
		{
			public int code;
			public bool answered;
		}

		public class MastersResponse
		{
			public List<Master> questionnaires = new List<Master> ();
		}

		public class StateResponse
		{
			public State state;
		}

		private static QuestionnaireProxy s_instance;

		private List<Master> m_masters = new List<Master> ();
		private State m_state;

		public static QuestionnaireProxy GetInstance {
			get {
				if (s_instance == null) {
					s_instance = new QuestionnaireProxy ();
				}
				return s_instance;
			}
		}

		public void LoadQuestionnaireMasters (MyMonoBehaviour.Callback done)
		{
			// A failed call leaves the earlier list in place; a successful one replaces the list
			// rather than merging into it.
			Request ("/api/questionnaires/masters", (byte[] bytes) => {
				m_masters = ParseVO<MastersResponse> (bytes, false).questionnaires;
			}, done);
		}

		public void LoadCurrentQuestionnaireState (MyMonoBehaviour.Callback done)
		{
			// An answer without a state sets m_state to null.
			Request ("/api/questionnaires/state", (byte[] bytes) => {
				m_state = ParseVO<StateResponse> (bytes, false).state;
			}, done);
		}
	}
}
