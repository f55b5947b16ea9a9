/*
 * Debug menu scene that loads all save data and the routing scenario table on start, builds one
 * scene-jump button per scenario label, and wires a fixed set of debug function buttons. Each jump
 * stores the scenario label and return scene in GameContext before Application.LoadLevel. Back
 * saves and flushes save data, then returns to the stored scene or the title.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DebugSceneController : MonoBehaviour
{
		[SerializeField] Utage.AdvEngine engine;
		[SerializeField] Transform scenarioCheck;
		[SerializeField] Transform functionList;
		/// <summary>
		/// Loaded in Start from the "routing" resource; LoadScenario reads its partMap to choose a
		/// scene.
		/// </summary>
		ScenarioInfo info;

		void Start ()
		{
				// Save data is loaded first, so the buttons below edit the current data.
				SaveData.LoadAll ();
				info = Resources.Load<ScenarioInfo> ("routing");
				info.Init ();
				SetupScenarioButton ();
				SetupDebugFunction ();
		}

		void SetupScenarioButton ()
		{
				// The prefab button serves only as a template: it is cloned once per label and
				// then destroyed. Parenting with worldPositionStays false keeps the clone's local
				// layout.
				var button = scenarioCheck.Find ("Panel/Content/Button").gameObject;
				List<string> sceneLabels = engine.DataManager.GetSceneLabels ();
				foreach (var sceneLabel in sceneLabels) {
						var temp = Instantiate (button);
						temp.transform.SetParent (button.transform.parent, false);
						temp.name = sceneLabel;
						temp.transform.Find ("Text").GetComponent<Text> ().text = sceneLabel;
						var tempButton = temp.GetComponent<Button> ();
						tempButton.onClick.AddListener (() => LoadScenario (sceneLabel));
				}
				DestroyObject (button);
				// Delayed one frame so the layout includes the new buttons before the scrollbar
				// value is forced to 1.
				this.Delay1Frame (() => scenarioCheck.Find ("Scrollbar").GetComponent<Scrollbar> ().value = 1);
		}

		public void Back ()
		{
				//ゲーム起動時に作成したデータを保存
				SaveData.SaveAll ();
				SaveData.Flush ();
				// Falls back to Title when no return scene was set.
				Application.LoadLevel (GameContext.debugReturnTo ?? SceneName.Title);
		}

		void LoadScenario (string label)
		{
				GameContext.scenarioLabel = label;
				GameContext.scenarioBackSceneName = SceneName.Debug;				//呼び出し元（hard wired)

				// Labels in partMap use their lineView flag. For example, a label missing from
				// partMap goes to Scenario, except "SampleLine", which goes to ScenarioLine.
				if (info.partMap.ContainsKey (label)) {
						Application.LoadLevel (info.partMap [label].lineView ? SceneName.ScenarioLine : SceneName.Scenario);
				} else {
						Application.LoadLevel (label == "SampleLine" ? SceneName.ScenarioLine : SceneName.Scenario);
				}

		}

		void SetupDebugFunction ()
		{
				Transform parent = functionList.Find ("Panel/Content");
				parent.Find ("JobCheck/Button").GetComponent<Button> ().onClick.AddListener (() => {
						// A null label opens the job scene without a scenario.
						GameContext.scenarioLabel = null;
						GameContext.scenarioBackSceneName = SceneName.Debug;
						Application.LoadLevel (SceneName.Job);
				});
				parent.Find ("AdCheck/Button").GetComponent<Button> ().onClick.AddListener (() => {
						AdManager.instance.ShowInterstitial (null);
				});
				parent.Find ("InitAll/Button").GetComponent<Button> ().onClick.AddListener (() => {
						SaveData.DeleteAll ();
						SaveData.LoadAll ();			//defaultChoiceItems を作るのに必要
						SaveData.Flush ();
						Application.LoadLevel (SceneName.Title);
				});
				parent.Find ("InitItem/Button").GetComponent<Button> ().onClick.AddListener (() => {
						SaveData.itemIds.Clear ();
				});
				parent.Find ("InitAlbum/Button").GetComponent<Button> ().onClick.AddListener (() => {
						SaveData.albumScenarioSet.Clear ();
				});
				parent.Find ("CompleteAlbum/Button").GetComponent<Button> ().onClick.AddListener (() => {
						// After clearing, the album set holds exactly the current scene labels.
						SaveData.albumScenarioSet.Clear ();
						List<string > sceneLabels = engine.DataManager.GetSceneLabels ();
						foreach (var sceneLabel in sceneLabels) {
								SaveData.albumScenarioSet.Add (sceneLabel);
						}
				});
				parent.Find ("D-2-1/Button").GetComponent<Button> ().onClick.AddListener (() => {
						GameContext.scenarioLabel = "D-2-1";
						// Unlike the other jumps, this one returns to Home instead of Debug.
						GameContext.scenarioBackSceneName = SceneName.Home;
						Application.LoadLevel (SceneName.Scenario);
				});
				parent.Find ("BeforeClear/Button").GetComponent<Button> ().onClick.AddListener (() => {
						SaveData.lastClearScenario = "2-6";
						Application.LoadLevel (SceneName.Title);
				});
				parent.Find ("ViewCredit/Button").GetComponent<Button> ().onClick.AddListener (() => {
						GameContext.viewCredit = true;
						Application.LoadLevel (SceneName.Title);
				});
				parent.Find ("DisableDebug/Button").GetComponent<Button> ().onClick.AddListener (() => {
						// Turns debug mode off before going to the title.
						GlobalSetting.IsDebug = false;
						Application.LoadLevel (SceneName.Title);
				});

				this.Delay1Frame (() => functionList.Find ("Scrollbar").GetComponent<Scrollbar> ().value = 1);
		}
}
