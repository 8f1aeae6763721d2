/*
 * Subscene base that turns the back key off as soon as it wakes.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using Firebase.Messaging;

namespace Game.Scene
{
	public class SubScene : BaseScene
	{
		protected override void Awake()  {
			EnableBackKey(false);
		}
	}
}
