/*
 * Routes play between scenario labels, using a ScenarioInfo asset loaded once from Resources as
 * "routing". Its partMap, keyed by label, supplies each part's type, next labels, trigger and view
 * flags. Callers record a finished label with SaveSceneClear, which updates and writes SaveData,
 * then ask LoadNextScene where to go, or query release rules, triggers and map limits. Entry paths
 * that load a scene set GameContext.scenarioLabel, and mostly pass it through
 * GetJumpScenarioLabel, which swaps the target by held items or cleared scenarios.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ScenarioRoutingManager {

	private static ScenarioInfo info;
	
	/// <summary>
	/// Runs on first use of any member. Init is called before any lookup.
	/// </summary>
	static ScenarioRoutingManager() {
		info = Resources.Load<ScenarioInfo>("routing");
		info.Init();
	}
	
	public static void SaveSceneClear(string current) {
		// Labels without a part entry are not recorded at all.
		if (!info.partMap.ContainsKey(current)) {
			return;
		}
		SaveData.lastClearScenario = current;
		SaveData.AddClearedScenario(current);
		SaveData.AddAlbumScenario(current);
		
		// ミッション獲得
		if (info.missionGainMap.ContainsKey(current)) {
			MissionData mission = info.missionGainMap[current];
			SaveData.missionIds.Add(mission.id);
		}
		
		// アイテム獲得
		if (info.itemGainMap.ContainsKey(current)) {
			ItemData item = info.itemGainMap[current];
			Debug.Log("アイテム ID:" + item.id + " " + item.name + "を獲得");
			SaveData.itemIds.Add(item.id);
		}
		
		// アイテム使用済チェック
		foreach (int id in SaveData.itemIds) {
			ItemData item = info.GetItem(id);
			if (item.useScenario == current) {
				SaveData.itemIds.Remove(id);
				break;
			}
		}
		
		// SaveAll comes before Flush, so the updated values are written out.
		SaveData.SaveAll();
		SaveData.Flush();
	}
	
	public static string GetScenarioScene(string label) {
		return info.partMap[label].lineView ? SceneName.ScenarioLine : SceneName.Scenario;
	}
	
	public static bool CheckSceneIsMainRoute(string label) {
		return info.partMap.ContainsKey(label) && info.partMap[label].viewProgress;
	}
	
	public static bool CheckNextSceneIsMap(string label) {
		if (!info.partMap.ContainsKey(label)) {
			// Unknown labels are treated as going to the map.
			return true;
		}
		string type = info.partMap[label].type;
		return type == "map" || type == "map_limit1" || type == "map_limit2" || type == "map_limit3" || type == "map_limit4";
	}
	
	// ランダムでくるシーンリスト(がリストの最後に入っている)
	public static HashSet<string> GetRandomEventLabelInNextList(string current) {
		HashSet<string> ret = new HashSet<string>();
		List<string> nextList = info.partMap[current].nextList;
		// Every entry except the last is returned, e.g. [X,Y,Z] gives {X,Y}.
		for (int i = 0; i < nextList.Count - 1; ++i) {
			ret.Add(nextList[i]);
		}
		return ret;
	}
	
	public static void LoadNextScene(string current) {
		if (!info.partMap.ContainsKey(current)) {
			Debug.LogWarning("シナリオパート情報がありません:" + current);
			Application.LoadLevel(SceneName.Home);
			return;
		}
		ScenarioPart part = info.partMap[current];
		switch (part.type) {
		case "direct": {
			string nextLabel = part.nextList[0];
			// The scene type is chosen from the listed next label, while the played label may be
			// swapped by a jump rule.
			GameContext.scenarioLabel = GetJumpScenarioLabel(nextLabel);
			GameContext.scenarioBackSceneName = SceneName.Home;
			Application.LoadLevel(GetScenarioScene(nextLabel));
			break;
		}
			
		case "chara":
			Application.LoadLevel(SceneName.CharaSelect);
			break;
			
		case "clear1":
			// The first time through, this only sets clear1 and returns to the title; later passes
			// continue to nextList[0] without jump substitution.
			if (SaveData.clear1) {
				// EXモード解禁済み
				string nextLabel = part.nextList[0];
				GameContext.scenarioLabel = nextLabel;
				GameContext.scenarioBackSceneName = SceneName.Home;
				Application.LoadLevel(info.partMap[nextLabel].lineView ? SceneName.ScenarioLine : SceneName.Scenario);
			} else {
				SaveData.clear1 = true;
				SaveData.SaveAll();
				SaveData.Flush();
				Application.LoadLevel(SceneName.Title);
			}
			break;
			
		case "title":
			SaveData.InitOnNewGame();
			SaveData.SaveAll();
			SaveData.Flush();
			Application.LoadLevel(SceneName.Title);
			break;
		
		case "clear2":	// モード選択に戻る
			SaveData.InitOnNewGame();
			SaveData.SaveAll();
			SaveData.Flush();
			GameContext.viewCredit = true;
			Application.LoadLevel(SceneName.Title);
			break;
			
		// エンディング(ジョブ遷移)後は一度だけジョブ Yes/No シーンにくる
		case "job":
			// Once the label is in jobEndScenarioSet, the job scene is skipped.
			if (SaveData.jobEndScenarioSet.Contains(current)) {
				Application.LoadLevel(SceneName.Home);
			} else {
				GameContext.scenarioLabel = current;
				Application.LoadLevel(SceneName.Job);
			}
			break;
			
		case "ending":
			// nextList holds the normal ending at 0 and the true ending at 1.
			string nextScene = part.nextList[SaveData.trueEnd ? 1 : 0];
			GameContext.scenarioLabel = GetJumpScenarioLabel(nextScene);
			GameContext.scenarioBackSceneName = SceneName.Home;
			Application.LoadLevel(info.partMap[nextScene].lineView ? SceneName.ScenarioLine : SceneName.Scenario);
			break;
			
		case "map":
		default:
			Application.LoadLevel(SceneName.Home);
			break;
		}
	}
	
	// シナリオ選択の解禁チェック
	public static bool CheckReleaseByLabel(string current) {
		if (!info.partMap.ContainsKey(current)) {
			Debug.LogWarning("シナリオパート情報がありません:" + current);
			return false;
		}
		// No trigger means the label is always released.
		if (string.IsNullOrEmpty(info.partMap[current].trigger)) {
			return true;
		}
		// Only "ex1" is handled; any other trigger keeps the label locked. For example, if A-4-4
		// and C-4-5 are cleared, the count is 2 and the label is released.
		switch (info.partMap[current].trigger) {
		case "ex1":
			// A-4-4、B-4-3、C-4-5のうち2つ以上クリア済み
			int clearedCount = 0;
			if (SaveData.clearedScenarioSet.Contains("A-4-4")) clearedCount++;
			if (SaveData.clearedScenarioSet.Contains("B-4-3")) clearedCount++;
			if (SaveData.clearedScenarioSet.Contains("C-4-5")) clearedCount++;
			return clearedCount >= 2;
		}
		return false;
	}
	
	// ランダム分岐で解放されるかチェック
	public static bool CheckSceneByTrigger(string current, string trigger) {
		Debug.Log("CheckSceneByTrigger() " + current + ", " + trigger);
		if (!info.partMap.ContainsKey(current)) {
			Debug.LogWarning("シナリオパート情報がありません:" + current);
			return false;
		}
		ScenarioPart part = info.partMap[current];
		// Labels are checked in nextList order, and the first uncleared one whose trigger matches
		// wins; GetLabelByTrigger repeats the same search but returns the label.
		foreach (string label in part.nextList) {
			if (info.partMap[label].trigger == trigger && !SaveData.clearedScenarioSet.Contains(label)) {
				return true;
			}
		}
		return false;
	}
	
	public static string GetLabelByTrigger(string current, string trigger) {
		Debug.Log("GetLabelByTrigger() " + current + ", " + trigger);
		if (!info.partMap.ContainsKey(current)) {
			Debug.LogWarning("シナリオパート情報がありません:" + current);
			return null;
		}
		ScenarioPart part = info.partMap[current];
		foreach (string label in part.nextList) {
			if (info.partMap[label].trigger == trigger && !SaveData.clearedScenarioSet.Contains(label)) {
				return label;
			}
		}
		return null;
	}
	
	public static bool LoadSceneByTrigger(string current, string trigger) {
		Debug.Log("LoadSceneByTrigger() " + current + ", " + trigger);
		string label = GetLabelByTrigger(current, trigger);
		if (label == null) {
			return false;
		}
			
		// As in LoadNextScene, the scene type comes from the found label, not the substituted one.
		GameContext.scenarioLabel = GetJumpScenarioLabel(label);
		GameContext.scenarioBackSceneName = SceneName.Home;
		Application.LoadLevel(info.partMap[label].lineView ? SceneName.ScenarioLine : SceneName.Scenario);
		return true;
	}
	
	// ラベルのパートを取得
	public static int GetPartByLabel(string label) {
		// Returns 0 for unknown labels, without a warning.
		if (!info.partMap.ContainsKey(label)) {
			return 0;
		}
		return info.partMap[label].part;
	}
	
	// ラベルの章を取得
	public static int GetChapterByLabel(string label) {
		if (!info.partMap.ContainsKey(label)) {
			return 0;
		}
		return info.partMap[label].chapter;
	}
	
	// ラベルの名前を取得
	public static string GetNameByLabel(string label) {
		if (!info.partMap.ContainsKey(label)) {
			Debug.LogWarning("シナリオパート情報がありません:" + label);
			return label;
		}
		return info.partMap[label].name;
	}
	
	// ラベルのマップ情報を取得(制限など)
	public static HashSet<string> GetMapLimit(string label) {
		if (!info.partMap.ContainsKey(label)) {
			Debug.LogWarning("シナリオパート情報がありません:" + label);
			return null;
		}
		// Limited map types return fixed location sets.
		switch (info.partMap[label].type) {
		case "map_limit1":	return new HashSet<string>(){ "school" };
		case "map_limit2":	return new HashSet<string>(){ "park", "arcade" };
		case "map_limit3":	return new HashSet<string>(){ "park" };
		case "map_limit4":	return new HashSet<string>(){ "arcade" };
		}
		HashSet<string> randomLabelSet = new HashSet<string>() {
			"A-3-3", "A-4-3", "A-4-4",
			"B-4-2", "B-4-3",
			"C-4-3",
			"D-1-2", "A-2-3-2", "A-3-4", "2-3"
		};
		// When a next label is in the random set, the result is the triggers of every
		// still-uncleared next label. Otherwise it is null, the same as for an unknown label.
		if (randomLabelSet.Overlaps(info.partMap[label].nextList)) {
			HashSet<string> ret = new HashSet<string>();
			foreach (string nextLabel in info.partMap[label].nextList) {
				if (!SaveData.clearedScenarioSet.Contains(nextLabel)) {
					ret.Add(info.partMap[nextLabel].trigger);
				}
			}
			return ret;
		}
		return null;
	}
	
	public static int GetItemIdByJob(string label, bool jobGood) {
		// The first item matching both label and outcome wins; -1 with an error log if none does.
		foreach (ItemData item in info.itemList) {
			if (item.jobScenario == label && item.jobGood == jobGood) {
				return item.id;
			}
		}
		Debug.LogError("該当アイテム無し " + label + ", " + jobGood);
		return -1;
	}
	
	public static string GetItemName(int id) {
		foreach (ItemData item in info.itemList) {
			if (item.id == id) {
				return item.name;
			}
		}
		return null;
	}
	
	// 入手アイテム条件などで遷移先を置き換え
	private static string GetJumpScenarioLabel(string label) {
		Debug.Log("GetJumpScenarioLabel() " + label);
		foreach (int i in SaveData.itemIds) {
			Debug.Log("item " + i);
		}
		// Rules are tried in list order, and the first matching source label whose condition holds
		// decides. For "item", param is parsed as an item id, and int.Parse throws on non-numeric
		// text. For "scenario", param is a label that must be cleared. Other types are skipped,
		// and with no hit the label is returned unchanged.
		foreach (ExtraJump extraJump in info.extraJumpList) {
			if (extraJump.srcLabel != label) {
				continue;
			}
			switch (extraJump.type) {
			case "item":
				if (SaveData.itemIds.Contains(int.Parse(extraJump.param))) {
					Debug.Log("item特殊遷移 " + extraJump.dstLabel);
					return extraJump.dstLabel;
				}
				break;
			case "scenario":
				if (SaveData.clearedScenarioSet.Contains(extraJump.param)) {
					Debug.Log("scenario特殊遷移 " + extraJump.dstLabel);
					return extraJump.dstLabel;
				}
				break;
			}
		}
		return label;
	}
}
