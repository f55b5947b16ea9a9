/*
 * Drives a scenario scene on the Utage engine. Start seeds engine parameters, volumes and message
 * speed from save data and GameContext, then jumps to the scenario label. A coroutine polls for
 * the scenario's end and routes onward in one of three ways: directly, through the additive
 * CharaProgress scene, or through a sliding loading panel that can hold for an ad. While the
 * scenario runs, engine callbacks arrive here to speed up and fade in text for the full-text-fade
 * window and to block on an ending dialog. In the line-chat layout they also build a scrolling log
 * from cloned message windows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Utage;
using DG.Tweening;

public class ScenarioSceneController : MonoBehaviour {

  [SerializeField]
  private AdvEngine engine;

  [SerializeField]
  private Canvas edgeCanvas;

  [SerializeField]
  private GameObject mission;

  [SerializeField]
  private float DefaultMessageSpeed = 0.5f;

  [SerializeField]
  private Image dummyLoadingImage;

  [SerializeField]
  private Sprite noAdSprite;

  /// <summary>
  /// True while an interstitial is on screen; WaitForDummyLoading holds its panel in place until
  /// the ad's close callback clears it.
  /// </summary>
  private bool showAd = false;

  void Start() {
    edgeCanvas.gameObject.SetActive(false);
    SoundManager.StopBgm();
    SoundManager.StopAllSe();

    if (string.IsNullOrEmpty(GameContext.scenarioLabel)) {
      // Fallback label when none was set: the scene named Scenario plays Sample, and any other
      // scene (such as the line view) plays SampleLine.
      GameContext.scenarioLabel = UnityEngine.Application.loadedLevelName == "Scenario" ? "Sample" : "SampleLine";
    }

    var abc_2_2_set = new HashSet<string>() {
      "A-2-2",
      "B-2-2",
      "C-2-2",
    };
    // Set only for one of the three 2-2 scenes outside album mode: true if any of the three was
    // already cleared, e.g. playing B-2-2 after clearing A-2-2 gives true.
    if (!GameContext.isAlbumMode && abc_2_2_set.Contains(GameContext.scenarioLabel)) {
      engine.Param.TrySetParameter("flag_ABC_2_2", SaveData.clearedScenarioSet.Overlaps(abc_2_2_set));
    }

    engine.Param.TrySetParameter("B_clear", SaveData.clearedScenarioSet.Contains("B-4-3"));

    // ボリューム設定
    engine.SoundManager.BgmVolume = SaveData.bgmVolume;
    engine.SoundManager.SeVolume = SaveData.seVolume;

    if (dummyLoadingImage != null) {
      dummyLoadingImage.GetComponent<Button>().interactable = false;
    }
    engine.Config.MessageSpeed = DefaultMessageSpeed;
    if (isLineView) {
      engine.Config.MessageWindowTransparency = 0f;
    }
    if (GameContext.utageParamSetProc != null) {
      GameContext.utageParamSetProc(engine);
    }

    Debug.Log("シーン： " + GameContext.scenarioLabel);
    engine.JumpScenario(GameContext.scenarioLabel);

    StartCoroutine(WaitForScenarioEnd());
    edgeCanvas.gameObject.SetActive(true);
  }

  IEnumerator WaitForScenarioEnd() {
    while (!engine.IsEndScenario) {
      yield return 0;
    }

    // edgeCanvasをOFFにしたまま返す
    edgeCanvas.gameObject.SetActive(false);

    if (GameContext.scenarioBackSceneName == SceneName.Debug) {
      // デバッグメニューから遷移してきたら返す
      UnityEngine.Application.LoadLevel(GameContext.scenarioBackSceneName);

    } else if (GameContext.isAlbumMode) {
      // アルバムから来たら返す
      UnityEngine.Application.LoadLevel(SceneName.Home);

    } else {

      // Read only on the normal story path; album and debug runs leave the saved true-end flag
      // untouched.
      SaveData.trueEnd = (bool)engine.Param.GetParameter("true_end_flg");

      //セーブデータ記録
      ScenarioRoutingManager.SaveSceneClear(GameContext.scenarioLabel);
      //強制分岐
      if (ScenarioRoutingManager.CheckSceneIsMainRoute(GameContext.scenarioLabel)) {
        //キャラ別進行度演出
        StartCoroutine(WaitForCharaProgress());
      } else if ((ScenarioRoutingManager.CheckNextSceneIsMap(GameContext.scenarioLabel))
                 && GameContext.scenarioLabel != "NoEvent") {
        // Map-bound scenes other than NoEvent get the loading panel, which may offer an ad before
        // the next scene loads.
        StartCoroutine(WaitForDummyLoading());
      } else {
        ScenarioRoutingManager.LoadNextScene(GameContext.scenarioLabel);
      }
    }
  }

  private IEnumerator WaitForCharaProgress() {
    if (mission != null) {
      mission.SetActive(false);
    }
    // The additive scene creates its controller a frame later, so the loop first waits for the
    // instance to exist, then for its animation to finish.
    UnityEngine.Application.LoadLevelAdditive("CharaProgress");
    while (true) {
      if (CharaProgressController.instance != null && CharaProgressController.instance.animEnd) {
        break;
      }
      yield return null;
    }
    ScenarioRoutingManager.LoadNextScene(GameContext.scenarioLabel);
  }

  private IEnumerator WaitForDummyLoading() {
    bool ad = AdManager.instance.CheckInterstitialLoaded();
    dummyLoadingImage.GetComponent<Button>().interactable = ad;
    dummyLoadingImage.transform.Find("TapArea").gameObject.SetActive(ad);

    if (!ad) {
      dummyLoadingImage.sprite = noAdSprite;
      // Bounds are in world units; times 100 gives pixels at 100 per unit, e.g. a 3.2 by 1.28 unit
      // sprite sizes the panel to 320 by 128.
      dummyLoadingImage.rectTransform.sizeDelta = new Vector2(noAdSprite.bounds.size.x * 100f, noAdSprite.bounds.size.y * 100f);
      AdManager.instance.Re_requestInterstitial();
    }

    float duration1 = 0.7f;
    float wait = 1.2f;
    float duration2 = 0.7f;

    dummyLoadingImage.gameObject.SetActive(true);
    dummyLoadingImage.rectTransform.DOAnchorPosX(0f, duration1);
    dummyLoadingImage.rectTransform.DOAnchorPosY(-50f, duration1).SetEase(Ease.OutBack);

    // The panel slides in for 0.7 s and rests 1.2 s, so the earliest exit is 1.9 s after start; an
    // ad shown meanwhile extends the hold until it closes.
    float time = Time.time + duration1 + wait;
    while (Time.time < time || showAd) {
      yield return null;
    }

    dummyLoadingImage.rectTransform.DOAnchorPosX(-1100f, duration2).SetDelay(0.3f);
    dummyLoadingImage.rectTransform.DOAnchorPosY(800f, duration2).SetEase(Ease.InQuart);
    yield return new WaitForSeconds(duration2);

    ScenarioRoutingManager.LoadNextScene(GameContext.scenarioLabel);
  }

  public void ShowAd() {
    // showAd takes ShowInterstitial's result, and the callback resets it to false, which releases
    // the hold loop in WaitForDummyLoading.
    showAd = AdManager.instance.ShowInterstitial(() => {
      showAd = false;
    });
  }

  public void ExitForAlbum() {
    if (GameContext.isAlbumMode) {
      UnityEngine.Application.LoadLevel(SceneName.Home);
    }
  }

  // テキスト出力ボタン
  // Utage.AdvMessageWindowManager.OnTextParcialがOnになる
  // 1回押したときには Utage.AdvMessageWindowManager.currentWindowが切り替わっていないので注意
  // そのため、1つ前のウインドウ名を引き継いで、速度変更あり→速度変更なしで比較する
  // 引数のManagerが直近に表示したウインドウのデータとして扱える
  public void OnCheckTextFadeInWindow(Utage.AdvMessageWindowManager man) {
    if (man.CurrentWindow.Name == "MessageWindowFullTextFade") {
      // Very high speed so the whole page is placed at once and TextFadeIn handles the visual
      // reveal.
      man.Engine.Config.MessageSpeed = 10000f;
    } else if (prevWindowName == "MessageWindowFullTextFade") {
      man.Engine.Config.MessageSpeed = DefaultMessageSpeed;
    }
    prevWindowName = man.CurrentWindow.Name;
  }

  // テキスト出力ボタン
  // Utage.AdvMessageWindowManager.OnTextParcialChangeがOnになる
  // ウインドウが切り替わっていることがOn契機なので、
  // 直近に表示したウインドウを引数から使う
  public void TextFadeIn(Utage.AdvMessageWindowManager man) {
    if (man.CurrentWindow.Name == "MessageWindowFullTextFade") {
      if (textFadeIn != null) {
        // Stops a fade still in progress so two coroutines never write the text alpha at once.
        StopCoroutine(textFadeIn);
      }
      textFadeIn = TextFadeIn();
      StartCoroutine(textFadeIn);
    }
  }

  string prevWindowName;
  IEnumerator textFadeIn;

  [SerializeField]
  Text fadeInTarget;

  [SerializeField]
  Image[] fadeInWaitImages;

  IEnumerator TextFadeIn() {
    var color = fadeInTarget.color;
    foreach (var img in fadeInWaitImages) {
      img.enabled = false;
    }
    // 21 steps of 0.05 alpha, from 0 to 1, each 0.05 s apart: about 1.05 s in total.
    for (int i = 0; i <= 20; ++i) {
      color.a = 0.05f * i;
      fadeInTarget.color = color;
      yield return new WaitForSeconds(0.05f);
    }
    foreach (var img in fadeInWaitImages) {
      img.enabled = true;
    }
    textFadeIn = null;
  }

  [SerializeField]
  GameObject endingConfirm;

  bool endingConfirmWait;

  void OnDoCommand(AdvCommandSendMessage command) {
    switch (command.Name) {
      case "EndingConfirm":
        endingConfirm.SetActive(true);
        endingConfirmWait = true;
        break;
      default:
        Debug.Log("Unknown Message:" + command.Name);
        break;
    }
  }

  void OnWait(AdvCommandSendMessage command) {
    switch (command.Name) {
      case "EndingConfirm":
        // The engine keeps this command waiting while IsWait stays true, that is until
        // OnEndingDecide or OnEndingCancel runs.
        command.IsWait = endingConfirmWait;
        break;
      default:
        command.IsWait = false;
        break;
    }
  }

  public void OnEndingDecide() {
    endingConfirm.SetActive(false);
    endingConfirmWait = false;
  }

  public void OnEndingCancel() {
    endingConfirm.SetActive(false);
    endingConfirmWait = false;
    engine.JumpScenario("EndingSelect");
  }

  [SerializeField]
  bool isLineView;

  [SerializeField]
  Transform windowHolder;

  [SerializeField]
  ScrollRect scroll;

  [SerializeField]
  GameObject blankItem;

  [SerializeField]
  GameObject monoLogueBG;

  /// <summary>
  /// Clone of the last shown window, kept hidden until the next text change reveals it as a log
  /// entry; null after a monologue.
  /// </summary>
  private GameObject nextLog;

  Queue<GameObject> logQueue = new Queue<GameObject>();

  [SerializeField]
  Sprite[] targetCharaSprites;
  Sprite targetCharaIcon;

  bool prevWindowIsLeft;

  public void OnTextChange(AdvMessageWindowManager man) {
    Debug.Log("OnTextChange()");
    // The icon is resolved once per scene from the line_chara parameter; an unknown or empty name
    // leaves it null, which hides left-side icons.
    if (targetCharaIcon == null) {
      string targetChara = (string)engine.Param.GetParameter("line_chara");
      if (!string.IsNullOrEmpty(targetChara)) {
        Debug.Log("LINEの相手: " + targetChara);

        switch (targetChara) {
          case "mei":
            targetCharaIcon = targetCharaSprites[0];
            break;
          case "chacha":
            targetCharaIcon = targetCharaSprites[1];
            break;
          case "meguri":
            targetCharaIcon = targetCharaSprites[2];
            break;
        }
      }
    }

    if (nextLog != null) {
      nextLog.SetActive(true);

      // At most one clone is destroyed per call, so with MaxLog 50 the queue settles at 51
      // entries, including the hidden newest one.
      if (logQueue.Count > engine.BacklogManager.MaxLog) {
        var go = logQueue.Dequeue();
        Destroy(go);
      }

      scroll.verticalNormalizedPosition = 0f;
    }

    bool isLeft = man.CurrentWindow.Name.Contains("Left");

    Transform currentTransform = windowHolder.Find(man.CurrentWindow.Name);
    var monoLogue = man.CurrentWindow.Name == "MonoLogue";
    if (monoLogue) {
      blankItem.SetActive(false);
      monoLogueBG.SetActive(true);
      monoLogueBG.transform.SetAsLastSibling();
      nextLog = null;
    } else {
      // The live template window stays in place; its copy goes under the same parent and is held
      // hidden in nextLog.
      nextLog = Instantiate<GameObject>(currentTransform.gameObject);
      nextLog.transform.SetParent(currentTransform.parent, false);
      nextLog.SetActive(false);
      logQueue.Enqueue(nextLog);

      // 左側のウインドウには相手のアイコンを設定する
      if (isLeft) {
        if (targetCharaIcon != null) {
          // The icon is set on both the live window and the clone, since the clone was copied
          // before this step and would not pick the change up.
          currentTransform.FindChild("RootChildren/Icon").GetComponent<Image>().sprite = targetCharaIcon;
          currentTransform.FindChild("RootChildren/Icon").GetComponent<Image>().enabled = true;
          nextLog.transform.FindChild("RootChildren/Icon").GetComponent<Image>().sprite = targetCharaIcon;
          nextLog.transform.FindChild("RootChildren/Icon").GetComponent<Image>().enabled = true;
        } else {
          currentTransform.FindChild("RootChildren/Icon").GetComponent<Image>().enabled = false;
          nextLog.transform.FindChild("RootChildren/Icon").GetComponent<Image>().enabled = false;
        }
      }
    }
    prevWindowIsLeft = isLeft;
    // Moving the live window, then the blank spacer, to the end keeps them below every log entry.
    currentTransform.SetAsLastSibling();

    if (!monoLogue) {
      blankItem.transform.SetAsLastSibling();
      blankItem.SetActive(true);
      monoLogueBG.SetActive(false);
    }
  }

  public void OnTap() {
    engine.Page.InputSendMessage();
  }
}
