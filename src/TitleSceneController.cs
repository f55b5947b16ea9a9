/*
 * Runs the title screen: Start applies saved volumes, shows the continue button only when a clear
 * is saved, and either starts title music or plays the credit roll. Buttons lead to a new game, to
 * resuming after the last cleared scenario, or to a confirm dialog before progress is overwritten.
 * The credit roll is a chain of coroutines that hand off through flags: each text fades in behind
 * a mask, holds, then fades out. After the last text the music fades and the title music starts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TitleSceneController : MonoBehaviour {

  [SerializeField]
  private GameObject confirmDialog;

  [SerializeField]
  private GameObject continueBtn;

  [SerializeField]
  private Text version;

  [SerializeField]
  private Button debug;

  [SerializeField]
  private GameObject creditPanel;
  [SerializeField]
  private Sprite title2;
  [SerializeField]
  private Image titleBG;

  [SerializeField]
  private GameObject mask;

  private Image fadeMask;

  [SerializeField]
  private GameObject[] creditTexts;

  private bool closeCredit = false;
  private bool endBGM = false;
  private bool endFadeIn = false;
  private bool endFadeOut = false;

  void Start() {
    SoundManager.SetBgmVolume(SaveData.bgmVolume);
    SoundManager.SetSeVolume(SaveData.seVolume);

    debug.gameObject.SetActive(GlobalSetting.IsDebug);
    debug.onClick.AddListener(() => {
      GameContext.debugReturnTo = SceneName.Title;
      UnityEngine.Application.LoadLevel(SceneName.Debug);
    });

    confirmDialog.SetActive(false);
    continueBtn.SetActive(SaveData.lastClearScenario != null);
    version.text = "ver " + Version.GetAppVersion();
    // Any saved progress suppresses the credit roll, so it shows only when the flag is set with no
    // save.
    if (SaveData.lastClearScenario != null) {
      GameContext.viewCredit = false;
    }

    creditPanel.SetActive(GameContext.viewCredit);
    if (GameContext.viewCredit) {
      Debug.Log("クレジット表示");
      StartCoroutine(CreditLoop());
    } else {
      SoundManager.PlayBgm(Sound.BGM_Title);
    }
    // スン子編以降はtitle2に変更
    Debug.Log(SaveData.lastClearScenario);
    if (SaveData.lastClearScenario == "D-2-1") {
      titleBG.sprite = title2;
    }
  }

  public void ShowNewGameConfirm(bool show) {
    // After D-2-1 the title button continues straight away instead of asking to start over.
    if (SaveData.lastClearScenario == "D-2-1") {
      ContinueGame();
      return;
    }
    // With a save, show true opens the confirm dialog and false closes it; without one, a new game
    // starts at once.
    if (SaveData.lastClearScenario != null) {
      SoundManager.PlaySe(show ? Sound.SE_Button : Sound.SE_Cancel);
      confirmDialog.SetActive(show);
    } else {
      NewGame();
    }
  }

  public void NewGame() {
    SoundManager.PlaySe(Sound.SE_Button);
    SaveData.InitOnNewGame();
    GameContext.scenarioLabel = GlobalSetting.StartScenario;
    GameContext.scenarioBackSceneName = SceneName.Home;
    UnityEngine.Application.LoadLevel(SceneName.Scenario);
  }

  public void ContinueGame() {
    SoundManager.PlaySe(Sound.SE_Button);
    Debug.Log(SaveData.lastClearScenario + " をクリアしたところから再開");
    ScenarioRoutingManager.LoadNextScene(SaveData.lastClearScenario);
  }



  IEnumerator CreditLoop() {
    SoundManager.PlayBgm(Sound.BGM_Ending);

    mask.SetActive(true);
    fadeMask = mask.GetComponent<Image>();

    Image image = creditPanel.GetComponent<Image>();
    image.raycastTarget = false;

    for (int i = 0; i < creditTexts.Length; ++i) {
      creditTexts[i].SetActive(false);
    }

    for (int count = 0; count < creditTexts.Length; ++count) {
      Debug.Log("Start: " + count);
      if (count != 0) {
        // Waits for the fade-out started at the end of the previous pass; FadeOutCredit resets its
        // flag before its first yield, so no stale true is seen.
        while (!endFadeOut) {
          yield return null;
        }
        creditTexts[count - 1].SetActive(false);
      } else {
        yield return new WaitForSeconds(1.0f);
      }

      yield return new WaitForSeconds(0.5f);
      creditTexts[count].SetActive(true);

      // FadeInCredit clears endFadeIn before its first yield, so this wait cannot pass on the
      // previous text's true.
      StartCoroutine(FadeInCredit());
      while (!endFadeIn) {
        yield return null;
      }

      yield return new WaitForSeconds(2.5f);
      StartCoroutine(FadeOutCredit());
    }

    while (!endFadeOut) {
      yield return null;
    }

    yield return new WaitForSeconds(0.5f);
    StartCoroutine(ClosingCredit());
  }

  public void CloseCredit() {
    closeCredit = true;
  }

  IEnumerator ClosingCredit() {
    StartCoroutine(FadeOutBGMCredit());
    while (!endBGM) {
      yield return null;
    }

    yield return new WaitForSeconds(1.0f);

    creditPanel.SetActive(false);
    mask.SetActive(false);

    SoundManager.SetBgmVolume(1f);
    SoundManager.PlayBgm(Sound.BGM_Title);
  }

  IEnumerator FadeOutBGMCredit() {
    float volume = 1.0f;
    while (volume > 0.0f) {
      // Starting at 1.0 and losing 0.06 per 0.1 s step, the volume drops below zero on the 17th
      // step, about 1.7 s in.
      volume -= 0.06f;
      SoundManager.SetBgmVolume(volume);
      yield return new WaitForSeconds(0.1f);
    }
    SoundManager.StopBgm();
    endBGM = true;
  }

  IEnumerator FadeInCredit() {
    endFadeIn = false;
    Color color = fadeMask.color;
    // Mask alpha falls 0.1 every 0.1 s, about a second from opaque to clear, then a 0.5 s pause
    // comes before the flag is set.
    while (color.a > 0.0f) {
      color.a -= 0.1f;
      fadeMask.color = color;
      yield return new WaitForSeconds(0.1f);
    }
    yield return new WaitForSeconds(0.5f);
    endFadeIn = true;
  }

  IEnumerator FadeOutCredit() {
    endFadeOut = false;
    Color color = fadeMask.color;
    while (color.a < 1.0f) {
      color.a += 0.1f;
      fadeMask.color = color;
      yield return new WaitForSeconds(0.1f);
    }
    yield return new WaitForSeconds(0.5f);
    endFadeOut = true;
  }

}
