/*
 * Shows the progress card for the one character whose album labels include the current scenario
 * label, hides every other card, and animates that character's bar from the previous clear count
 * to the current one. Start picks the character, sets the starting fill and launches
 * AnimProgressBar. It then works out the status step. When the current scenario is itself a status
 * label, it shows the previous status and stores a delegate in processAfterBarAnim, which the
 * coroutine runs once the fill animation ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class CharaProgressController : MonoBehaviour {
	public static CharaProgressController instance;
	
	[HideInInspector]
	public bool animEnd;

	[SerializeField]
	private Transform content;
	
	[SerializeField]
	private Character[] characters;
	
	private System.Action processAfterBarAnim;
	
	[SerializeField]
	private Sprite[] charaStatusSprites;

	[SerializeField]
	private Sprite[] progressBarSprites;
	
	private void Awake() {
		instance = this;
	}

	private void Start() {
		if (GameContext.scenarioLabel == null) {
			// 開発モード直で進捗を開く場合
			Debug.Log("キャラ進捗 開発モード");
			// Fallback so the scene can be opened on its own with a label to match against.
			GameContext.scenarioLabel = "D-1-1";
		}

		Character targetChara = null;
		
		// ゲージアニメを行うBGを取得
		Transform targetTransform = null;
		Image bar = null;
		foreach (Character chara in characters) {
			Transform trans = content.Find(chara.id);
			// Only the first character whose album list contains the label is chosen; any later
			// match falls through and is hidden.
			if (targetChara == null && System.Array.IndexOf(chara.albumScenarioLabels, GameContext.scenarioLabel) > -1) {
				// シナリオと紐づけたキャラを検出
				bar = trans.Find("BarBack/Bar").GetComponent<Image>();
				int labelCount = SaveData.GetClearLabelCount(chara.albumScenarioLabels);
				// The bar starts one cleared label short and animates to the current count, e.g. 3
				// cleared of a denominator 10 goes from 0.2 to 0.3.
				bar.fillAmount = (float)(labelCount - 1) / chara.clearCompRateDenomi;
				// StartCoroutine runs only up to the coroutine's first yield, which comes before
				// processAfterBarAnim is read, so the delegate assigned below is in place when the
				// animation finishes.
				StartCoroutine(AnimProgressBar(bar, (float)labelCount / chara.clearCompRateDenomi));
				// 対象のみ表示
				trans.gameObject.SetActive(true);
				targetTransform = trans;
				targetChara = chara;
				
				continue;
			}
			trans.gameObject.SetActive(false);
		}
		
		int statusStep = -1;
		bool complete = false;
		// statusStep ends as the index of the last status label in an unbroken cleared run from
		// the start, or -1 if the first is uncleared. For example, with labels [a,b,c] and a,b
		// cleared, the step is 1.
		for (int i = 0; i < targetChara.progressStatusLabels.Length; ++i) {
			if (!SaveData.clearedScenarioSet.Contains(targetChara.progressStatusLabels[i])) {
				break;
			}
			statusStep = i;
			// True when the scenario just played is one of those cleared status labels, meaning it
			// is the step that raised the status.
			complete |= GameContext.scenarioLabel == targetChara.progressStatusLabels[i];
		}
		Image status = targetTransform.Find("Status").GetComponent<Image>();
		if (complete) {
			// 前のステータスにして顔切り換え後、元のステータスに戻す演出
			status.sprite = charaStatusSprites[Mathf.Clamp(statusStep - 1, 0, charaStatusSprites.Length - 1)];
			bar.sprite = progressBarSprites[Mathf.Clamp(statusStep - 1, 0, progressBarSprites.Length - 1)];
			processAfterBarAnim = delegate {
				status.sprite = charaStatusSprites[Mathf.Clamp(statusStep, 0, charaStatusSprites.Length - 1)];
				bar.sprite = progressBarSprites[Mathf.Clamp(statusStep, 0, progressBarSprites.Length - 1)];
				
				// The last status label cleared means the route is finished.
				if (statusStep == targetChara.progressStatusLabels.Length - 1) {
					// 完了ならステータスを隠してバーをグレーにする
					status.gameObject.SetActive(false);
					bar.color = Color.gray;
				}
			};
		} else {
			// 現ステータス表示
			status.sprite = charaStatusSprites[Mathf.Clamp(statusStep, 0, charaStatusSprites.Length - 1)];
			bar.sprite = progressBarSprites[Mathf.Clamp(statusStep, 0, progressBarSprites.Length - 1)];
			if (statusStep == targetChara.progressStatusLabels.Length - 1) {
				// 完了ならステータスを隠してバーをグレーにする
				status.gameObject.SetActive(false);
				bar.color = Color.gray;
			}
		}
	}
	
	/// <summary>
	/// Linear fill over 0.8 s. Each pass yields first, so the first update comes a frame later.
	/// Mathf.Lerp clamps t to 1, so the final pass, where elapsed time reaches the duration, lands
	/// exactly on endValue.
	/// </summary>
	private IEnumerator AnimProgressBar(Image img, float endValue) {
		float duration = 0.8f;
		float start = Time.time;
		float startValue = img.fillAmount;
		do {
			yield return null;
			img.fillAmount = Mathf.Lerp(startValue, endValue, (Time.time - start) / duration);
		} while (Time.time - start < duration);
		
		if (processAfterBarAnim != null) {
			// ゲージ増加後の演出
			Debug.Log("進捗更新後のステータス切替");
			processAfterBarAnim();
		}
	}
	
	public void Finish() {
		animEnd = true;
	}
}
