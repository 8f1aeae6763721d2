using UnityEngine;

public class DropdownManager : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		//三角ボタンが、自動調整効かないので、無理やり上書き
		if (this.transform.Find ("Dropdown List") != null) {
			// The list's Canvas override is switched off every frame while it exists, so it draws
			// in its parent's order.
			if (this.transform.Find ("Dropdown List").GetComponent<Canvas> ().overrideSorting) {
				this.transform.Find ("Dropdown List").GetComponent<Canvas> ().overrideSorting = false;
			}
		}
	}
}
