/*
 * Builds the character select screen from saved clears and opens a confirm dialog for the chosen
 * character. Start marks each cleared character and enables each panel from the release rule of
 * its first uncleared label. When one character is one scenario from finishing, or two or more
 * characters are complete so "ririka" unlocks, it disables every other panel. ShowConfirm fills
 * the dialog and stores confirmChara, which OnDecide later uses to pick the scenario and load it
 * through SelectScenario.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaSelectSceneController : MonoBehaviour {
	    
    [SerializeField]
    private Character[] characters;

    [SerializeField]
    private GameObject characterPanel;

    [SerializeField]
	private Canvas canvas;
    
	[SerializeField]
	private GameObject confirmDialog;
	
	/// <summary>
	/// Counted in Start and read again by OnDecide, so Start must run before a decision.
	/// </summary>
	private int completeCount;	// 全員攻略済みの数　流華以外の以上2人は流華の解放チェックに使用
	
	[SerializeField]
	private Sprite[] charaStatusSprites;

	[SerializeField]
	private Sprite[] progressBarSprites;

	private Character confirmChara;
	
    private void Start() {
		// ステータスシーンからの遷移によりBGMが守恵のまま維持されていたためこちらでBGM呼び出しを行う
		SoundManager.PlayBgm(Sound.BGM_Home, false);

		// 流華解放チェックに昇順でチェックしていた流華以外のキャラのクリア状態をチェック
		string unlockChara = null;
		// Each charaSelectScenarioLabels array needs at least two entries, because the last and
		// second-to-last are indexed directly.
		foreach (Character chara in characters) {
			string[] labels = chara.charaSelectScenarioLabels;
			if (!SaveData.clearedScenarioSet.Contains(labels[labels.Length - 1])	// 最終シナリオがまだ
			&&	SaveData.clearedScenarioSet.Contains(labels[labels.Length - 2])		// 最終シナリオ手前ならクリア済み
			&& chara.id != "ririka") {
				unlockChara = chara.id;
				break;
			}
		}
		
		foreach (Character chara in characters) {
			string[] labels = chara.charaSelectScenarioLabels;
			bool complete = SaveData.clearedScenarioSet.Contains(labels[labels.Length - 1]);
			if (complete) {
				completeCount++;
			}
			characterPanel.transform.Find(chara.id + "/clear").gameObject.SetActive(complete);
		}
		
		// This overrides any single-character lock from the first loop.
		if (completeCount >= 2) {
			unlockChara = "ririka";
		}
		
		foreach (Character chara in characters) {
			Transform panel = characterPanel.transform.Find(chara.id);
			Button panelButton = panel.GetComponent<Button>();
			// The per-iteration copy gives each listener its own captured character, even under
			// compilers that share the foreach variable across iterations.
			Character tempChara = chara;
			panelButton.onClick.AddListener(() =>
				ShowConfirm(tempChara)
			);
			panelButton.interactable = false;
			// A fully cleared character finds no uncleared label, so its panel stays
			// non-interactable.
			foreach (string label in chara.charaSelectScenarioLabels) {
				if (!SaveData.clearedScenarioSet.Contains(label)) {
					panelButton.interactable = ScenarioRoutingManager.CheckReleaseByLabel(label);
					break;
				}
			}
			
			// 専用キャラ解放演出
			if (unlockChara != null && unlockChara != chara.id) {
				panelButton.interactable = false;
			}
		}
		
		// キャラ一覧のテキストを表示
		Transform charaText = canvas.transform.Find("Characters");
		charaText.gameObject.SetActive(true);
		
		confirmDialog.SetActive(false);
		
		AdManager.instance.ShowInterstitial(null);
    }
    
    public void ShowConfirm(Character chara) {
    	characterPanel.SetActive(false);
    	confirmChara = chara;
    	Transform charaTexts = confirmDialog.transform.Find("Chara");
    	Transform rubyTexts = confirmDialog.transform.Find("Rubies");
    	// Chara and Rubies are walked by the same index, so both need matching child counts and
    	// order.
    	for (int i = 0; i < charaTexts.childCount; ++i) {
    		GameObject charaText = charaTexts.GetChild(i).gameObject;
    		charaText.SetActive(charaText.name == confirmChara.id);
    		GameObject rubyText = rubyTexts.GetChild(i).gameObject;
    		rubyText.SetActive(rubyText.name == confirmChara.id);
    	}
    	
    	confirmDialog.transform.Find("Name").GetComponent<Text>().text = confirmChara.name;
    	confirmDialog.transform.Find("Profile/Age").GetComponent<Text>().text = confirmChara.age;
    	confirmDialog.transform.Find("Profile/Text").GetComponent<Text>().text = confirmChara.profile;
    	Image bar = confirmDialog.transform.Find("BarBack/Bar").GetComponent<Image>();
    	// The fill is cleared album labels over the denominator, e.g. 4 of 8 gives 0.5.
    	bar.fillAmount = (float)SaveData.GetClearLabelCount(confirmChara.albumScenarioLabels) / confirmChara.clearCompRateDenomi;

		int statusStep = -1;
		for (int i = 0; i < chara.progressStatusLabels.Length; ++i) {
			if (!SaveData.clearedScenarioSet.Contains(chara.progressStatusLabels[i])) {
				break;
			}
			statusStep = i;
		}

		Image status = confirmDialog.transform.Find("Status").GetComponent<Image>();
		// The status icon shows only for steps from 0 up to one below the last. It is hidden at -1
		// (nothing cleared) and at the final step, so the unclamped index at 232 is at least 0.
		status.gameObject.SetActive(0 <= statusStep && !(statusStep == chara.progressStatusLabels.Length - 1));
		if (status.gameObject.activeSelf) {
			status.sprite = charaStatusSprites[statusStep];
		}
		bar.sprite = progressBarSprites[Mathf.Clamp(statusStep, 0, progressBarSprites.Length - 1)];
		if (statusStep == chara.progressStatusLabels.Length - 1) {
			// 完了ならバーをグレーにする
			bar.color = Color.gray;
		}

		confirmDialog.SetActive(true);
    }
    
    // シーン遷移せずにキャラ一覧を再度表示
    public void OnCancel() {
    	SoundManager.PlaySe(Sound.SE_Cancel, false);
     	confirmDialog.SetActive(false);
    	characterPanel.SetActive(true);
    }
    
	public void OnDecide() {
		// 選択したキャラの未クリア最初のシーンに遷移
		foreach (string label in confirmChara.charaSelectScenarioLabels) {
			if (!SaveData.clearedScenarioSet.Contains(label)) {
				// Once "ririka" is unlocked by two completions, the route jumps straight to its
				// last label instead of the first uncleared one.
				if (confirmChara.id == "ririka" && completeCount >= 2) {
					string[] labels = confirmChara.charaSelectScenarioLabels;
					SelectScenario(labels[labels.Length - 1]);
				} else {
					SelectScenario(label);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// The scenario scene returns to Home afterwards.
	/// </summary>
	public void SelectScenario(string label) {
		SoundManager.PlaySe(Sound.SE_Button, false);
		GameContext.scenarioLabel = label;
		GameContext.scenarioBackSceneName = SceneName.Home;
		Application.LoadLevel(SceneName.Scenario);
	}
}
