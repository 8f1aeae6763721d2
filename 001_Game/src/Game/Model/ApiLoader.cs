using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using LitJson;

namespace Game.Model
{
	/// <summary>
	/// Posts API requests to the game server as form fields, with the user's UUID.
	/// </summary>
	public class ApiLoader : MonoBehaviour
	{
		public delegate void OnSuccess (byte[] bytes);

		public delegate void OnError (UnityWebRequest www);

		private static ApiLoader s_instance;

		public static ApiLoader GetInstance ()
		{
			if (s_instance == null) {
				GameObject obj = new GameObject ("ApiLoader");
				DontDestroyOnLoad (obj);
				s_instance = obj.AddComponent<ApiLoader> ();
			}
			return s_instance;
		}

		public void Load (string apiPath, OnSuccess onSuccess, OnError onError, long timeout)
		{
			Load (apiPath, new Hashtable (), onSuccess, onError, timeout, false);
		}

		/// <summary>
		/// onError gets null when offline or when the server can't be reached, else the request
		/// with the server's error body.
		/// </summary>
		public void Load (string apiPath, Hashtable parameters, OnSuccess onSuccess, OnError onError, long timeout, bool retry)
		{
			StartCoroutine (Send (apiPath, parameters, onSuccess, onError));
		}

		private IEnumerator Send (string apiPath, Hashtable parameters, OnSuccess onSuccess, OnError onError)
		{
			if (!Core.UnityUtils.IsOnline ()) {
				onError (null);
				yield break;
			}

			Dictionary<string, string> form = new Dictionary<string, string> ();
			foreach (DictionaryEntry entry in parameters) {
				form [entry.Key.ToString ()] = entry.Value.ToString ();
			}
			if (!form.ContainsKey ("uuid")) {
				form ["uuid"] = RootProxy.GetInstance.GetUserProxy ().GetUUID ();
			}

			using (UnityWebRequest www = UnityWebRequest.Post (RootProxy.ServerHost + apiPath, form)) {
				yield return www.SendWebRequest ();

				if (www.isError) {
					onError (null);
				} else if (www.isHttpError) {
					onError (www);
				} else {
					onSuccess (www.downloadHandler.data);
				}
			}
		}

		/// <summary>
		/// Reads the code named by the error body's "error_code".
		/// </summary>
		public static ErrorCode GetErrorCode (UnityWebRequest www)
		{
			ErrorCode code = ErrorCode.Unknown;
			if (www == null || www.downloadHandler.data == null) {
				return code;
			}
			try {
				JsonData body = JsonMapper.ToObject (www.downloadHandler.text);
				Enum.TryParse<ErrorCode> ((string)body ["error_code"], out code);
			} catch (Exception) {
			}
			return code;
		}
	}
}
