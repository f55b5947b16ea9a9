/*
 * Runs a cleaning mini-game scene in which the player cleans dirt from a series of iron balls,
 * then grants a reward item based on how many were cleaned. Start hides the dialogs, shows the
 * loading panel and then the explanation pages, and wires UniRx input streams. A press on a Dirt
 * object switches from Hand mode, where dragging rotates the current ball, to Brush mode, where
 * dragging across dirt damages it. PrepareNextTask arms a one-shot watch for the ball becoming
 * clean, which raises washComplete and lets Start's per-frame handler count the task and open the
 * continue or finish dialog. The Clear, confirm and decide methods then save the item and leave
 * the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

public class JobSceneController : MonoBehaviour {
	public enum Mode {
		Explain,
		Hand,
		Brush,
		CleanUp,
		ContinueConfirm,
	}

	/// <summary>
	/// cleanCount must reach MinTask before Clear grants anything, and reaching MaxTask skips the
	/// continue dialog and ends with the higher grade.
	/// </summary>
	private const int MinTask = 1;
	private const int MaxTask = 5;
	private Mode currentMode;

	[SerializeField]
	private GameObject[] tasks;
	private IronBall ironBall;

	private bool washComplete;

	[SerializeField]
	private Sprite[] legsSprites;
	private int legsSpritesIndex;

	private int cleanCount;

	private List<GameObject> taskList = new List<GameObject>();

	[SerializeField]
	private GameObject loading;

	[SerializeField]
	private GameObject continueConfirm;
	[SerializeField]
	private GameObject finishConfirm;
	[SerializeField]
	private GameObject debugPanel;

	[SerializeField]
	private GameObject itemGain;

	private string continueConfirmText;
	private string finishConfirmText;

	[SerializeField]
	private GameObject[] explains;

	[SerializeField]
	private GameObject cleanessBg;
	[SerializeField]
	private Text cleaness;

	[SerializeField]
	private GameObject pedestal;

	private bool developMode;

	[SerializeField]
	private Animator cleanEffect;

	[SerializeField]
	private Text cleanCountText;

	private int explainPage;

	void Start() {
		SoundManager.PlayBgm (Sound.BGM_Job);

		// A null scenario label means the scene was opened without a scenario, so a fixed label is
		// used and ExitScene reloads a scene instead of going Home.
		developMode = GameContext.scenarioLabel == null;
		if (developMode) {
			Debug.Log ("アルバイト 開発モード");
			GameContext.scenarioLabel = "A-2-2";
		}

		continueConfirm.SetActive (false);
		// The dialog texts are kept as templates here, because ShowContinueGame and
		// ShowFinishConfirm overwrite the displayed text every time they run.
		continueConfirmText = continueConfirm.transform.Find ("Text").GetComponent<Text> ().text;
		finishConfirm.SetActive (false);
		finishConfirmText = finishConfirm.transform.Find ("Text").GetComponent<Text> ().text;
		debugPanel.SetActive (GlobalSetting.IsDebug);
		itemGain.SetActive (false);
		cleanessBg.SetActive (false);
		foreach (GameObject explain in explains) {
			explain.SetActive (false);
		}

		float loadingDelay = 2f;
		loading.SetActive (true);
		// After the 2-second loading panel, the first explanation page slides in from 800 units to
		// the right of its placed position.
		DOTween.Sequence ()
			.SetDelay (loadingDelay)
			.AppendCallback (() => {
				loading.SetActive (false);
				explains [0].SetActive (true);
				explains [0].transform.DOMoveX (800f, 0.8f)
				.From ()
				.SetRelative ();
			});

		legsSpritesIndex = UnityEngine.Random.Range(0, legsSprites.Length-1);

		foreach (GameObject g in tasks) {
			g.SetActive (false);
			// taskList keeps the scene order, and the element at index cleanCount is the next ball
			// PrepareNextTask activates.
			taskList.Add (g);
		}

		UpdateCleanCount ();

		// Raycasts from the mouse every frame and yields the hit object or null.
		// Publish().RefCount() shares a single raycast between the Dirt-press and brushing
		// streams.
		var touchAreaSelector = this.UpdateAsObservable()
			.Select(_ => {
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit)) {
					return hit.collider.gameObject;
				}
				return null;
			})
			.Publish()
			.RefCount();

		// During one Hand-mode press, Buffer(2,1) pairs each frame's mouse position with the one
		// before it and emits previous minus current. TakeUntil ends the stream on release, and
		// Repeat below resubscribes it for the next press.
		var rotation = this.UpdateAsObservable()
			.SkipUntil(this.UpdateAsObservable()
				.Where(_ => Input.GetMouseButtonDown(0) && currentMode == Mode.Hand))
			.TakeUntil(this.UpdateAsObservable()
				.Where(_ => Input.GetMouseButtonUp(0)))
			.Select(_ => Input.mousePosition)
			.Buffer(2, 1)
			.Where(pos => pos.Count == 2)
			.Select(pos => pos[0] - pos[1])
			.Where(_ => ironBall != null);
		float rotateRate = -0.8f;

		var pressedArea = touchAreaSelector
			.Where (_ => Input.GetMouseButtonDown (0));

		pressedArea.Where (obj => obj != null && obj.tag == "Dirt").Subscribe (_ => {
			Debug.Log ("回転ロック");
			currentMode = Mode.Brush;
		});

		rotation.Repeat().Subscribe (v => {
			// For example, moving the mouse 10 pixels right gives v.x = -10, which turns the ball
			// -8 degrees about Y. Moving it 5 pixels up gives v.y = -5, which turns it 4 degrees
			// about X.
			ironBall.transform.Rotate(v.y * rotateRate, -v.x * rotateRate, 0);
		});

		// The stream runs from a Brush-mode press until release. DistinctUntilChanged counts a hit
		// only when the pointer reaches a different object, so holding still over one dirt adds
		// damage just once.
		var dirtSelector = touchAreaSelector
			.SkipUntil(this.UpdateAsObservable()
				.Where(_ => currentMode == Mode.Brush && Input.GetMouseButtonDown(0)))
			.TakeUntil(this.UpdateAsObservable()
				.Where(_ => Input.GetMouseButtonUp(0)))
			.Where(obj => obj != null)
			.DistinctUntilChanged();
		
		dirtSelector.Where(obj => obj.tag == "Dirt").Repeat().Subscribe(obj => {
			SoundManager.PlaySe(Sound.SE_Break);
			// When AddDamage returns true, mode goes back to Hand so the next drag rotates again,
			// and the ball's clean rate pops up as a percentage.
			if(obj.GetComponent<Dirt>().AddDamage()) {
				currentMode = Mode.Hand;
				cleanessBg.SetActive(true);
				cleaness.text = ironBall.GetCleanRate() + "%";
				cleaness.transform.DOScale (1.6f, 0.15f).From ();
			}
		});

		// Runs once per finished task, because washComplete is cleared at the end of the same
		// frame. The ball rises and the legs leave after 1.8 s, and only when their move completes
		// is the task hidden and a dialog or the final grade shown.
		this.UpdateAsObservable()
			.Where(_ => washComplete)
			.Subscribe(_ => {
				pedestal.SetActive(true);

				cleanCount++;
				UpdateCleanCount();
				Transform temp = ironBall.transform.parent;
				ironBall.transform.DOMoveY(10f, 0.8f).SetDelay(1f);
				ironBall.transform.parent.Find("legs").DOMoveX(-10f, 1f).SetDelay(1.8f).OnComplete(() => {
					temp.gameObject.SetActive(false);
					if(cleanCount < MaxTask) {
						ShowContinueGame ();
						//　ここでダイアログを出す
					} else {
						// At the maximum count the finish dialog is skipped: DecideFinishConfirm
						// goes straight to ClearGood(true).
						currentSelectNormal = false;
						DecideFinishConfirm ();
					}
				});
				washComplete = false;
			});
	}

	#region 清掃数管理
	public void UpdateCleanCount() {
		cleanCountText.text = cleanCount + "/" + MaxTask;
	}

	private void ShowContinueGame() {
		
		// Replaces every letter C in the template with the cleaned count and every R with the
		// count remaining. With 2 cleaned, R becomes 3.
		continueConfirm.transform.Find ("Text").GetComponent<Text>().text = continueConfirmText.Replace("C", cleanCount.ToString()).Replace ("R", (MaxTask-cleanCount).ToString());
		continueConfirm.SetActive (true);
	}

	public void ContinueGame() {
		continueConfirm.SetActive (false);
		PrepareNextTask ();
	}
	#endregion

	#region 職場説明
	/// <summary>
	/// Slides the current page out to the left and the next page in from the right. explainPage
	/// only grows, so each call advances by one page.
	/// </summary>
	public void ShowNextExplain() {
		GameObject prev = explains [explainPage];

		prev.transform.DOMoveX (-800f, 0.8f).SetRelative ()
			.OnComplete (() => {prev.SetActive(false);});

		explainPage += 1;
		explains [explainPage].SetActive (true);

		explains [explainPage].transform.DOMoveX (800f, 0.8f)
			.From ()
			.SetRelative ();
	}

	public void CloseExplain() {
		SoundManager.PlaySe (Sound.SE_JobStart);
		foreach (GameObject explain in explains) {
			explain.SetActive (false);
		}

		// PrepareNextTask also sets Hand mode, so the next line repeats it.
		PrepareNextTask ();
		currentMode = Mode.Hand;
	}
	#endregion

	#region タスク開始
	private void PrepareNextTask() {
		GameObject currentTask = taskList [cleanCount];
		currentTask.SetActive (true);

		cleanessBg.SetActive (false);

		Transform legs = currentTask.transform.Find ("legs");

		// Advances the legs sprite from the random start and wraps at the array length, so
		// consecutive tasks differ when there is more than one sprite. With 3 sprites and index 2,
		// the next index is 0.
		legsSpritesIndex = (++legsSpritesIndex)%legsSprites.Length;
		legs.GetComponent<SpriteRenderer> ().sprite = legsSprites [legsSpritesIndex];

		legs.DOMoveX (10f, 1.2f)
			.From ();
		
		currentTask.transform.Find ("IronBall").DOMoveY (10f, 0.6f)
			.From ().SetDelay (1.2f).OnStart (() => {
				SoundManager.PlaySe (Sound.SE_IronFall);
			});
		
		ironBall = currentTask.GetComponentInChildren<IronBall> ();
		
		// Each ball starts at a random Y rotation, so the dirt faces a different way each time.
		ironBall.transform.Rotate(UnityEngine.Vector3.up, UnityEngine.Random.Range(0,360));
		
		washComplete = false;
		currentMode = Mode.Hand;


		// Each call adds its own Take(1) subscriptions, so the pedestal hides on the first click
		// of this task and the clean check fires once per task.
		this.UpdateAsObservable()
			.Where(_ => Input.GetMouseButtonDown(0))
			.Take(1)
			.Subscribe(_ => pedestal.SetActive(false));

		// When CheckClean first returns true, input locks in CleanUp mode, the effect plays after
		// 1.2 s, and washComplete is raised 1 s later for Start's handler.
		this.UpdateAsObservable()
			.Where(_ => ironBall.CheckClean())
			.Take(1)
			.Do(_ => currentMode = Mode.CleanUp)
			.Delay(TimeSpan.FromSeconds(1.2f))
			.Do(_ => {
				SoundManager.PlaySe (Sound.SE_CleanUp);
				cleanEffect.Play ("CleanEffect");})
			.Delay(TimeSpan.FromSeconds(1f))
			.Subscribe(_ => {
				washComplete = true;
			});
	}
	#endregion

	#region ノルマ評価
	public void CancelFinishConfirm() {
		SoundManager.PlaySe (Sound.SE_Cancel);
		finishConfirm.SetActive (false);
		// Cancelling goes back to the continue dialog, so the player can keep cleaning instead.
		continueConfirm.SetActive (true);
	}

	/// <summary>
	/// Picks the grade from the count: MaxTask or more goes to ClearGood, at least MinTask goes to
	/// ClearNormal, and zero does nothing.
	/// </summary>
	public void Clear() {
		continueConfirm.SetActive (false);
		if (cleanCount >= MaxTask) {
			ClearGood();
		} else if (cleanCount >= MinTask) {
			ClearNormal ();
		}
	}

	private bool currentSelectNormal;
	/// <summary>
	/// currentSelectNormal records which grade the dialog is for, and DecideFinishConfirm reads it
	/// to call the matching Clear method with confirmed set.
	/// </summary>
	private void ShowFinishConfirm(bool normal) {
		SoundManager.PlaySe (Sound.SE_Button);
		currentSelectNormal = normal;
		finishConfirm.transform.Find ("Text").GetComponent<Text> ().text = finishConfirmText.Replace ("<grade>", normal ? "普通の" : "高級な");
		finishConfirm.SetActive (true);
	}

	public void DecideFinishConfirm() {
		SoundManager.PlaySe (Sound.SE_Button);
		finishConfirm.SetActive (false);
		if (currentSelectNormal) {
			ClearNormal (true);
		} else {
			ClearGood (true);
		}
	}
	#endregion

	#region バイト終了処理
	/// <summary>
	/// Without confirmation this only opens the finish dialog. With confirmation it adds the
	/// normal-grade item and the scenario label to the save data, writes them, then shows the
	/// gained item.
	/// </summary>
	public void ClearNormal(bool confirmed = false) {
		if (!confirmed) {
			ShowFinishConfirm (true);
			return;
		}

		Debug.Log ("通常ノルマ");
		SoundManager.StopBgm ();
		SoundManager.PlaySe (Sound.SE_JobNormal);

		int itemId = ScenarioRoutingManager.GetItemIdByJob (GameContext.scenarioLabel, false);
		Debug.Log ("アイテム付与 " + itemId);
		SaveData.itemIds.Add (itemId);
		SaveData.jobEndScenarioSet.Add (GameContext.scenarioLabel);
		SaveData.SaveAll ();
		SaveData.Flush ();

		ShowItemGain (ScenarioRoutingManager.GetItemName(itemId));
	}

	/// <summary>
	/// Works like ClearNormal but asks ScenarioRoutingManager for the higher-grade item.
	/// </summary>
	public void ClearGood(bool confirmed = false) {
		if (!confirmed) {
			ShowFinishConfirm (false);
			return;
		}
		Debug.Log ("上位ノルマ");
		SoundManager.StopBgm ();
		SoundManager.PlaySe (Sound.SE_JobGood);

		int itemId = ScenarioRoutingManager.GetItemIdByJob (GameContext.scenarioLabel, true);
		Debug.Log ("アイテム付与 " + itemId);
		SaveData.itemIds.Add(itemId);
		SaveData.jobEndScenarioSet.Add (GameContext.scenarioLabel);
		SaveData.SaveAll ();
		SaveData.Flush ();

		ShowItemGain (ScenarioRoutingManager.GetItemName (itemId));
	}
	#endregion

	#region デバッグボタン
	public void CleanDebug() {
		ironBall.ForceClean();
	}
	#endregion

	#region バイト終了後イベント
	/// <summary>
	/// Fills the item name into the panel text and slides the panel in. It stays up for 3 s, then
	/// the loading panel shows for 2 s before ExitScene.
	/// </summary>
	private void ShowItemGain(string name) {
		Text text = itemGain.transform.Find ("Text").GetComponent<Text> ();
		text.text = text.text.Replace ("<name>", name);

		itemGain.SetActive (true);
		itemGain.transform.DOLocalMoveX (800f, 0.8f)
			.From ();
		Observable.Timer (TimeSpan.FromSeconds (3f))
			.Subscribe (__ => {
				itemGain.SetActive (false);
				loading.SetActive (true);
				Observable.Timer (TimeSpan.FromSeconds (2)).Subscribe (_ => {
					ExitScene ();
				});
			});
	}

	private void ExitScene() {
		// In develop mode this returns to the scenario's back scene, or reloads this scene when
		// none is set.
		if (developMode) {
			// 開発中のみ
			Application.LoadLevel (GameContext.scenarioBackSceneName ?? Application.loadedLevelName);
		} else {
			Application.LoadLevel (SceneName.Home);
		}
	}
	#endregion
}
