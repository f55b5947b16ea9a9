/*
 * Shows the last cleared scenario on this object's Text in debug builds, and destroys the object
 * in other builds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲームが引き継がれるデバッグ用ラベル
/// </summary>
public class ProgressLabel : MonoBehaviour {

	void Start () {
		if (!GlobalSetting.IsDebug) {
			Destroy (this.gameObject);
			return;
		}

		Text textComp = GetComponent<Text> ();
		textComp.text = "進捗: " + SaveData.lastClearScenario + "クリア後";
	}

}
