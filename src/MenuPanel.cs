/*
 * Runs the in-scenario menu button and its sliding function panel, and hides or restores the menu
 * controls around AdvUiManager state. The button toggles menuOpen and tweens the panel. HideMenu
 * hides everything and sets a flag that Update polls until the UI reports Active, then shows it
 * all again. OnChangeWindow keeps this object shown only while the target window is among the
 * active windows.
 */
using UnityEngine;
using Utage;
using DG.Tweening;
using UnityEngine.UI;

public class MenuPanel : MonoBehaviour 
{
    [SerializeField] GameObject targetWindow;
    RectTransform funcPanel;
    Button menu;
    bool menuOpen;
    Vector2 funcPanelInitPos;

    [SerializeField] GameObject[] hideTargets;
    bool checkAdvUiState;

	[SerializeField] AdvUiManager advUiManager;

    void Awake()
    {
        funcPanel = transform.Find("Panel") as RectTransform;
        // Captured as the rest position; every toggle resets the panel to it before tweening.
        funcPanelInitPos = funcPanel.anchoredPosition;
        // menuOpen starts false, so the panel starts hidden.
        funcPanel.gameObject.SetActive(menuOpen);

        menu = transform.Find("MenuButton").GetComponent<Button>();
    }

    void Start()
    {
        menu.onClick.AddListener(() => {
            menuOpen = !menuOpen;
            // A running tween is killed and the panel reset to its rest position before each tween,
            // so an interrupted close can't hide a reopened panel. Opening slides in from 400 left
            // of rest; closing slides 400 left, then hides.
            funcPanel.DOKill();
            funcPanel.anchoredPosition = funcPanelInitPos;

            if (menuOpen) {
                funcPanel.gameObject.SetActive(true);
                funcPanel.DOLocalMoveX(-400, 0.25f).From().SetRelative();
            }
            else {
                funcPanel.DOLocalMoveX(-400, 0.25f).SetRelative().OnComplete(() => {
                    funcPanel.gameObject.SetActive(false);
                });
            }
        });

        funcPanel.Find("End").gameObject.SetActive(GameContext.isAlbumMode);

        // Log closes the panel at once, without the slide.
        funcPanel.Find("Log").GetComponent<Button>().onClick.AddListener(this.HideFuncPanel);

        // Outside album mode the End button is hidden and the rest position moves 130 left; this
        // takes effect at the next toggle's reset.
        if (!GameContext.isAlbumMode) funcPanelInitPos.x -= 130;
    }

    public void HideFuncPanel()
    {
        menuOpen = false;
        funcPanel.gameObject.SetActive(false);
    }

    public void HideMenu()
    {
        this.HideFuncPanel();
        menu.gameObject.SetActive(false);

        foreach (var target in hideTargets) {
            target.SetActive(false);
        }

		checkAdvUiState = true;
    }

    void Update()
    {
		// Polled every frame after HideMenu until the ADV UI returns to Active, then cleared so
		// the restore runs once.
		if (checkAdvUiState && advUiManager.Status == AdvUiManager.ScreenStatus.Active) {
			menu.gameObject.SetActive(true);
			foreach (var target in hideTargets) {
				target.SetActive(true);
			}
			checkAdvUiState = false;
		}
    }

    public void OnChangeWindow(AdvMessageWindowManager manager)
    {
        foreach (var w in manager.ActiveWindows)
        {
            // Matched by name: window keys are compared to the target GameObject's name.
            if (w.Key == targetWindow.name) {
                if (!this.gameObject.activeInHierarchy) this.gameObject.SetActive(true);
                return;
            }
        }

        // With the target window inactive, the panel is closed without animation and the whole
        // menu is hidden.
        menuOpen = false;
        funcPanel.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
    }
}
