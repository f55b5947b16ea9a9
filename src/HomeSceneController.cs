/*
 * Drives the home screen. At start it picks the BGM, builds the mission list, sets the footer
 * character icon from the last cleared scenario, closes every panel, and reopens a character album
 * when returning from album playback. Each panel (character list, profile, album, missions, help,
 * settings) is opened by a public handler that first calls HideWindow, so only one of them is open
 * at a time. The selected character is shared state: the list sets it, and the profile and album
 * read it. Album playback stores the character and label in GameContext before loading the
 * scenario scene, and Start reads them back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;

public class HomeSceneController : MonoBehaviour
{
    [SerializeField] private Button debugButton;

    [SerializeField] private Transform canvas;

    [SerializeField] private GameObject footerMenu;
    [SerializeField] private Transform charaList;
    [SerializeField] private Transform charaProfile;
    [SerializeField] private Transform charaAlbum;
    [SerializeField] private Transform missionList;
    [SerializeField] private Transform help;
    [SerializeField] private Transform setting;

    [SerializeField] private Character[] characters;
    [SerializeField] private ScenarioInfo info;

    /// <summary>
    /// Fetched in Start before HideWindow runs, because HideWindow calls ClosePanels on it.
    /// </summary>
    private MapController map;

    [SerializeField] private Sprite[] charaIcons;

    /// <summary>
    /// Makes InitCharaList run once; without it, every opening would add another copy of each click
    /// listener.
    /// </summary>
    private bool charaListInitialized = false;
    /// <summary>
    /// Set by a character list click, or by GameContext when returning in album mode; the profile
    /// and album panels both read it.
    /// </summary>
    private Character selectedCharacter;
    [SerializeField] private Sprite[] charaStatusSprites;
    [SerializeField] private Sprite[] progressBarSprites;

    /// <summary>
    /// Hidden prototype that album entries are cloned from; its parent is the album content where
    /// the clones go.
    /// </summary>
    private GameObject albumItemTemplate;

    GameObject[] albumParts = new GameObject[2];
    /// <summary>
    /// Chapter header objects, indexed by chapter number minus one.
    /// </summary>
    GameObject[] albumChapters = new GameObject[4];

    /// <summary>
    /// Album entries of each chapter, indexed by chapter minus one, so ToggleChapterLabels can show
    /// or hide them as a group.
    /// </summary>
    List<GameObject>[] chapterLabelGroup;
    /// <summary>
    /// Reset to false on every album opening, so each chapter group starts collapsed.
    /// </summary>
    bool[] chapterLabelGroupVisible = new bool[4];

    private GameObject albumConfirm;
    /// <summary>
    /// The confirm text as authored, captured once so the "&lt;name&gt;" placeholder survives
    /// repeated replacements.
    /// </summary>
    private string albumConfirmStr;

    /// <summary>
    /// Holds the load action of the last album entry clicked; ConfirmAlbum runs it.
    /// </summary>
    private System.Action showAlbum;



    [SerializeField] private GameObject[] helpParagraph;


    private void Start()
    {
        map = GetComponent<MapController>();

        if (CheckBgmEnable())
        {
            SoundManager.PlayBgm(Sound.BGM_Home, false);
        }

        // Runs before PrepareMissionList and any album opening, because both read info.
        info.Init();

        debugButton.gameObject.SetActive(GlobalSetting.IsDebug);
        debugButton.onClick.AddListener(() =>
        {
            GameContext.debugReturnTo = SceneName.Home;
            Application.LoadLevel(SceneName.Debug);
        });

        albumParts[0] = charaAlbum.Find("Panel/Content/Part1").gameObject;
        albumParts[1] = charaAlbum.Find("Panel/Content/Part2").gameObject;

        for (int i = 0; i < albumChapters.Length; i++)
        {
            albumChapters[i] = charaAlbum.Find("Panel/Content/Chapter" + (i + 1)).gameObject;
        }
        albumItemTemplate = charaAlbum.Find("Panel/Content/Button").gameObject;

        // Hides the template so it does not appear as an entry of its own; clones are activated
        // one by one.
        albumItemTemplate.SetActive(false);

        PrepareMissionList();

        int part = ScenarioRoutingManager.GetPartByLabel(SaveData.lastClearScenario);
        Image charaIconImage = footerMenu.transform.Find("Chara").GetComponent<Image>();
        // In part 2 the footer shows one fixed icon and the character button is disabled.
        if (part == 2)
        {
            charaIconImage.sprite = charaIcons[3];

            float refScale = canvas.GetComponent<CanvasScaler>().referencePixelsPerUnit;
            // Sizes the image to the sprite's native pixel size: bounds in world units times
            // pixels per unit, e.g. 1.28 × 100 = 128 pixels.
            charaIconImage.rectTransform.sizeDelta = new Vector2(charaIconImage.sprite.bounds.size.x * refScale, charaIconImage.sprite.bounds.size.y * refScale);

            Button charaButton = footerMenu.transform.Find("Chara").gameObject.GetComponent<Button>();
            charaButton.interactable = false;

        }
        else
        {
            int chapter = ScenarioRoutingManager.GetChapterByLabel(SaveData.lastClearScenario);
            if (chapter >= 1) // Part.TitleとBadEndの場合は切り替えない
            {
                // The icon follows the first letter of the label; any other letter keeps the
                // current sprite but still resizes it.
                switch (SaveData.lastClearScenario[0])
                {
                    case 'A':
                        charaIconImage.sprite = charaIcons[0];
                        break;
                    case 'B':
                        charaIconImage.sprite = charaIcons[1];
                        break;
                    case 'C':
                        charaIconImage.sprite = charaIcons[2];
                        break;
                }

                float refScale = canvas.GetComponent<CanvasScaler>().referencePixelsPerUnit;
                charaIconImage.rectTransform.sizeDelta = new Vector2(charaIconImage.sprite.bounds.size.x * refScale, charaIconImage.sprite.bounds.size.y * refScale);
            }

            // The heart badge appears only from chapter 3 on.
            footerMenu.transform.Find("Chara/Heart").gameObject.SetActive(chapter >= 3);
        }

        // Comes after map is fetched and before the album objects below are used, leaving only the
        // footer visible.
        HideWindow();

        // アルバム

        albumConfirm = charaAlbum.Find("Confirm").gameObject;
        // albumConfirm and albumConfirmStr must be set before ShowCharacterAlbum below, which uses
        // both.
        albumConfirmStr = albumConfirm.transform.Find("Text").GetComponent<Text>().text;

        // Returning from album playback: reopen the same character's album, then clear the flag so
        // a later visit starts normally.
        if (GameContext.isAlbumMode)
        {
            selectedCharacter = GameContext.selectedCharacter;
            ShowCharacterAlbum();
            GameContext.isAlbumMode = false;
        }
    }

    /// <summary>
    /// Returns false when the last cleared scenario is one of the listed labels (exact string
    /// match), so Start then skips the home BGM.
    /// </summary>
    private bool CheckBgmEnable()
    {
        var noBGMScenarios = new string[]{
            "A-4-2",
            "A-S",
            "B-4-1",
            "B-4-a1",
            "B-4-d1",
            "B-S",
            "B-4-d2",
            "C-S",
            "C-4-d1",
            "2-3"
        };

        return System.Array.IndexOf(noBGMScenarios, SaveData.lastClearScenario) == -1;
    }

    /// <summary>
    /// Resets the screen to the footer alone. Callers that show a full-screen panel hide the footer
    /// again afterwards.
    /// </summary>
    public void HideWindow(bool sound = false)
    {
        if (sound) SoundManager.PlaySe(Sound.SE_Close);

        map.ClosePanels();

        charaList.gameObject.SetActive(false);
        charaProfile.gameObject.SetActive(false);
        charaAlbum.gameObject.SetActive(false);
        missionList.gameObject.SetActive(false);
        help.gameObject.SetActive(false);
        setting.gameObject.SetActive(false);
        footerMenu.SetActive(true);
    }

    public void ShowCharacterList()
    {
        SoundManager.PlaySe(Sound.SE_Button);

        HideWindow();
        footerMenu.SetActive(false);

        // The list is built lazily on first opening; later openings reuse the rows and their
        // stored progress values.
        if (!charaListInitialized)
        {
            InitCharaList();
        }

        charaList.gameObject.SetActive(true);

        // The slider value is set through Delay1Frame instead of directly, after the panel has
        // been activated.
        MonoBehaviourExt.Delay1Frame(this, () =>charaList.Find("Slider").GetComponent<Slider>().value = 1.0f);
    }

    /// <summary>
    /// Wires each character row found under Panel/Content by the character's id and fills in its
    /// progress from save data.
    /// </summary>
    private void InitCharaList()
    {
        Transform charaListParent = charaList.Find("Panel/Content");
        foreach (Character character in characters)
        {

            var temp = character; // forループ内の各要素がすべて同じクロージャを参照してしまう対策
            Transform charaObj = charaListParent.Find(character.id);
            UnityEngine.Events.UnityAction f = () =>
            {
                selectedCharacter = temp;
                ShowCharacterProfile();
            };

            charaObj.GetComponent<Button>().onClick.AddListener(f);
            // The row and its Select child share one handler, so both open the same profile.
            charaObj.Find("Select").GetComponent<Button>().onClick.AddListener(f);

            var gaugeImage = charaObj.Find("BarBack/Bar").GetComponent<Image>();
            // Cast before dividing so the fill is fractional: e.g. 3 cleared labels over a
            // denominator of 12 gives 0.25, not integer 0.
            gaugeImage.fillAmount = (float) SaveData.GetClearLabelCount(character.albumScenarioLabels) / character.clearCompRateDenomi;

            // An empty condition label leaves the row's visibility untouched.
            if (!string.IsNullOrEmpty(character.charaListVisibleConditionLabel)) {
                charaObj.gameObject.SetActive(SaveData.albumScenarioSet.Contains(character.charaListVisibleConditionLabel));
            }

            // This character gets no status icon and keeps the bar sprite it already has.
            if (character.id == "gorosuke") continue;

            int progressStatusIndex = -1;
            // Finds the last label of an unbroken cleared run from the start. With labels [L0, L1,
            // L2], L0 and L1 cleared and L2 not, the index is 1; with L0 uncleared it stays -1.
            for (int i = 0; i < character.progressStatusLabels.Length; i++)
            {
                if (!SaveData.clearedScenarioSet.Contains(character.progressStatusLabels[i])) break;
                progressStatusIndex = i;
            }

            Image statusImage = charaObj.Find("Status").GetComponent<Image>();
            // The status icon shows for a partly cleared run only: hidden at -1 and hidden when
            // every label is cleared.
            statusImage.gameObject.SetActive(0 <= progressStatusIndex && progressStatusIndex != character.progressStatusLabels.Length - 1);
            if (statusImage.gameObject.activeSelf)
            {
                statusImage.sprite = charaStatusSprites[progressStatusIndex];
            }

            // The clamp maps -1 to sprite 0 and keeps large indices within the sprite array.
            gaugeImage.sprite = progressBarSprites[Mathf.Clamp(progressStatusIndex, 0, progressBarSprites.Length - 1)];
            if (progressStatusIndex == character.progressStatusLabels.Length - 1)//チェックすべきラベルがないのでCountで合致するのはありえない
            {
                gaugeImage.color = Color.gray;
            }
        }

        charaListInitialized = true;
    }

    /// <summary>
    /// Fills the profile panel from selectedCharacter, so that field must be set before this is
    /// called.
    /// </summary>
    public void ShowCharacterProfile()
    {
        SoundManager.PlaySe(Sound.SE_Button);

        HideWindow();
        footerMenu.SetActive(false);

        charaProfile.Find("CaptionBack/Name").GetComponent<Text>().text = selectedCharacter.name;

        charaProfile.Find("Profile/Age").GetComponent<Text>().text = selectedCharacter.age;
        charaProfile.Find("Profile/Text").GetComponent<Text>().text = selectedCharacter.profile;

        // The album button appears only for characters with album labels.
        charaProfile.Find("Album").gameObject.SetActive(selectedCharacter.albumScenarioLabels.Length > 0);

        Transform charaBaseParent = charaProfile.Find("Base");
        for (int i = 0; i < charaBaseParent.childCount; i++)
        {
            var child = charaBaseParent.GetChild(i).gameObject;
            // Only the base child whose name equals the character id stays active.
            child.SetActive(child.name == selectedCharacter.id);
        }

        charaProfile.gameObject.SetActive(true);
    }

    public void ShowCharacterAlbum()
    {
        SoundManager.PlaySe(Sound.SE_Button);

        HideWindow();
        footerMenu.SetActive(false);

        charaAlbum.Find("CaptionBack/Name").GetComponent<Text>().text = selectedCharacter.name;

        albumConfirm.gameObject.SetActive(false);

        // 前の表示データが残ってると下記の処理で空行が表示されてしまう対策
        Transform contentParent = charaAlbum.Find("Panel/Content");
        // Besides stale entries, this also hides the part and chapter headers and the template,
        // because their names match no label; chapter headers are turned on again below as needed.
        for (int n = contentParent.childCount, i = 0; i < n; i++)
        {
            var child = contentParent.GetChild(i);
            bool found = false;
            foreach (var label in selectedCharacter.albumScenarioLabels)
            {
                if (child.name  == label)
                {
                    found = true;
                    break;
                }
            }
            child.gameObject.SetActive(found);
        }

        // Alternative scenes that share a slot: when one of them is unlocked, the locked ones in
        // the same set still show their titles.
        var groupedChoicesList = new List<HashSet<string>>();
        groupedChoicesList.Add(new HashSet<string>() { "A-2-3", "A-2-3ex" });
        groupedChoicesList.Add(new HashSet<string>() { "B-2-3", "B-2-3ex" });
        groupedChoicesList.Add(new HashSet<string>() { "C-2-3", "C-2-3ex" });
        groupedChoicesList.Add(new HashSet<string>() { "BAD-END", "GOOD-END" });
        groupedChoicesList.Add(new HashSet<string>() { "A-3-3","A-3-3-b", "A-3-3-c" });
        groupedChoicesList.Add(new HashSet<string>() { "B-4-2","B-4-2-a", "B-4-2-c" });
        groupedChoicesList.Add(new HashSet<string>() { "C-3-2","C-3-2-a", "C-3-2-b" });

        List<GameObject> albumObjs = new List<GameObject>();

        // 章による表示変更

        if (chapterLabelGroup == null)
        {
            // Created on first use, then only cleared on later openings.
            chapterLabelGroup = new List<GameObject>[4];
            for (int i = 0; i < 4; i++)
            {
                chapterLabelGroup[i] = new List<GameObject>();
            }
        }

        for (int i = 0; i < 4; i++)
        {
            chapterLabelGroup[i].Clear();
            chapterLabelGroupVisible[i] = false;
        }

        Transform albumObjParent = albumItemTemplate.transform.parent;

        foreach (var label in selectedCharacter.albumScenarioLabels)
        {

            // An entry created in an earlier opening is reused. It keeps the button state and
            // caption set when it was created, and is listed only if the loop above left it
            // active.
            var albumObj = contentParent.Find(label);
            if (albumObj != null)
            {
                if (albumObj.gameObject.activeSelf)
                {
                    albumObjs.Add(albumObj.gameObject);
                }
            }
            else
            {
                GameObject cur = GameObject.Instantiate(albumItemTemplate);

                cur.transform.SetParent(albumObjParent, false);
                cur.name = label;

                bool interactable = SaveData.albumScenarioSet.Contains(label);
                // Only scenes in the album set are playable; the grouping check below changes the
                // caption but not this button state.
                cur.GetComponent<Button>().interactable = interactable;

                var temp = label;
                var sceneName = ScenarioRoutingManager.GetNameByLabel(label);
                // Clicking an entry only opens the confirm dialog and stores the load action;
                // playback starts when ConfirmAlbum is called.
                cur.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Replaces the placeholder in the authored text, not in the currently shown
                    // text, so each click starts from the original.
                    albumConfirm.transform.Find("Text").GetComponent<Text>().text = albumConfirmStr.Replace("<name>", sceneName);
                    albumConfirm.gameObject.SetActive(true);

                    showAlbum = () =>
                    {
                        Debug.Log("アルバム " + temp);
                        SoundManager.PlaySe(Sound.SE_Button);

                        GameContext.isAlbumMode = true;
                        // Stored so that Start, back in the home scene, reopens this character's
                        // album.
                        GameContext.selectedCharacter = selectedCharacter;
                        GameContext.scenarioLabel = temp;
                        GameContext.scenarioBackSceneName = SceneName.Home;

                        Application.LoadLevel(ScenarioRoutingManager.GetScenarioScene(temp));
                    };
                });

                if (!interactable)
                {
                    foreach (var groupedChoices in groupedChoicesList)
                    {
                        if (groupedChoices.Contains(label))
                        {
                            // E.g. "A-2-3" locked but "A-2-3ex" in the album set: the caption
                            // shows the title while the button stays disabled.
                            interactable = SaveData.albumScenarioSet.Overlaps(groupedChoices);
                            break;
                        }
                    }
                }
                cur.transform.Find("Text").GetComponent<Text>().text = interactable ? sceneName : "？？？？？";

                cur.SetActive(true);

                albumObjs.Add(cur);
            }
        }

        if (selectedCharacter.id != "ririka") // ririkaは現在chapter指定が無い
        {
            // Places headers in order: a header for chapter n + 1 is placed only after chapter n's
            // header has been placed, each just before the first entry of its chapter.
            int chapter = 1;
            foreach (var albumObj in albumObjs)
            {
                if (info.partMap[albumObj.name].chapter == chapter)
                {
                    // Moved to the end first, so that inserting it at the entry's index puts the
                    // header right before that entry and pushes the entry one place down.
                    albumChapters[chapter - 1].transform.SetAsLastSibling();
                    albumChapters[chapter - 1].transform.SetSiblingIndex(albumObj.transform.GetSiblingIndex());
                    albumChapters[chapter - 1].SetActive(true);
                    chapter++;
                }

                if (info.partMap[albumObj.name].chapter >=1)
                {
                    // Entries of any chapter are collected and hidden, so they appear only when
                    // that chapter is toggled open.
                    chapterLabelGroup[info.partMap[albumObj.name].chapter - 1].Add(albumObj);
                    albumObj.SetActive(false);
                }
            }
        }

        float compRate = SaveData.CalcAlbumCompleteRate(selectedCharacter.albumScenarioLabels);
        compRate = Mathf.Floor(compRate * 1000) / 10; // 0.99509, 0.993590 -> 99.5, 99.3

        charaAlbum.Find("CompRate/Text").GetComponent<Text>().text = compRate.ToString();

        charaAlbum.gameObject.SetActive(true);

        MonoBehaviourExt.Delay1Frame(this, () => charaAlbum.Find("Slider").GetComponent<Slider>().value = 1.0f);
    }

    /// <summary>
    /// Runs the load action stored by the last album entry clicked.
    /// </summary>
    public void ConfirmAlbum()
    {
        showAlbum();
    }

    public void CancelAlbum()
    {
        charaAlbum.Find("Confirm").gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes a 1-based chapter number and flips the visibility of that chapter's entries; calling
    /// it twice restores the earlier state.
    /// </summary>
    public void ToggleChapterLabels(int chapter)
    {
        // 章による表示変更

        chapterLabelGroupVisible[chapter - 1] = !chapterLabelGroupVisible[chapter - 1];

        foreach (var albumObj in chapterLabelGroup[chapter - 1])
        {
            albumObj.SetActive(chapterLabelGroupVisible[chapter - 1]);
        }
    }

    /// <summary>
    /// Lists a mission only when its id is in SaveData.missionIds and neither of its clear
    /// scenarios has been cleared. Each listed mission gets a title row and a progress row, cloned
    /// from two templates into the same parent.
    /// </summary>
    private void PrepareMissionList()
    {
        GameObject content1 = missionList.Find("Panel/Content/Item").gameObject;
        GameObject content2 = missionList.Find("Panel/Content/Item2").gameObject;

        bool isExists = false;

        foreach (MissionData data in info.missionList)
        {
            bool scenarioCleared = SaveData.clearedScenarioSet.Contains(data.clearScenario1) || SaveData.clearedScenarioSet.Contains(data.clearScenario2);
            // A cleared mission is skipped, as is one the player does not have.
            if (scenarioCleared || !SaveData.missionIds.Contains(data.id)) continue;

            isExists = true;

            GameObject cur1 = Instantiate(content1);
            cur1.transform.SetParent(content1.transform.parent, false);

            cur1.transform.Find("Text").GetComponent<Text>().text = data.name;

            GameObject cur2 = Instantiate(content2);
            // Both clones go under content1's parent, so title and progress rows alternate in
            // mission order.
            cur2.transform.SetParent(content1.transform.parent, false);

            cur2.transform.Find("Progress1").GetComponent<Text>().text = data.progress1;

            bool progress1Cleared = SaveData.clearedScenarioSet.Contains(data.progress1CheckScenario);
            cur2.transform.Find("Check").gameObject.SetActive(progress1Cleared);

            Text tmpText = cur2.transform.Find("Progress2").GetComponent<Text>();
            // The second step stays masked until the first step's scenario is cleared.
            tmpText.text = progress1Cleared ? data.progress2 : "・？？？？？";
            // Missions without a second step hide that line entirely.
            tmpText.enabled = !string.IsNullOrEmpty(data.progress2);
        }

        // With no listed mission, the footer button is disabled and its badge hidden.
        footerMenu.transform.Find("Mission").GetComponent<Button>().interactable = isExists;
        footerMenu.transform.Find("Mission/Badge").gameObject.SetActive(isExists);

        // Templates are hidden after cloning; the clones were copied while still active and stay
        // visible.
        content1.SetActive(false);
        content2.SetActive(false); 
    }

    public void ShowMission()
    {
        SoundManager.PlaySe(Sound.SE_Button);
        HideWindow();

        missionList.gameObject.SetActive(true);

        MonoBehaviourExt.Delay1Frame(this, () => missionList.Find("Slider").GetComponent<Slider>().value = 1.0f);
    }

    public void ShowHelp()
    {
        SoundManager.PlaySe(Sound.SE_Button);

        HideWindow();

        // Every paragraph starts collapsed when help opens.
        for (int i = 0; i < helpParagraph.Length; i++) {
            helpParagraph [i].SetActive (false);
        }
        help.gameObject.SetActive(true);

        MonoBehaviourExt.Delay1Frame(this, () => help.Find("Slider").GetComponent<Slider>().value = 1.0f);
    }

    public void ShowHelpParagraph(int index )
    {
        for (int i = 0; i < helpParagraph.Length; i++) {
            // Acts as an accordion: clicking the open paragraph closes it, clicking another opens
            // it and closes the rest, and an index out of range closes all.
            helpParagraph [i].SetActive (i == index && !helpParagraph [i].activeSelf);
        }

        // Two nested Delay1Frame calls, so the slider is reset after a further frame.
        MonoBehaviourExt.Delay1Frame(this, () => {
            MonoBehaviourExt.Delay1Frame(this, () => help.Find ("Slider").GetComponent<Slider>().value = 1.0f);
        });
    }

    public void ShowSetting()
    {
        SoundManager.PlaySe(Sound.SE_Button);

        HideWindow();

        // Loads saved volumes into the sliders before showing the panel.
        setting.Find("BGM/Slider").GetComponent<Slider>().value = SaveData.bgmVolume;
        setting.Find("SE/Slider").GetComponent<Slider>().value = SaveData.seVolume;

        setting.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each change is stored, applied to playback and saved through SaveVolume; FlushVolumeSetting
    /// calls SaveData.Flush as a separate step.
    /// </summary>
    public void OnBgmVolumeChange(float value)
    {
        SaveData.bgmVolume = value;
        SoundManager.SetBgmVolume(value);
        SaveData.SaveVolume();
    }

    public void OnSeVolumeChange(float value)
    {
        SaveData.seVolume = value;
        SoundManager.SetSeVolume(value);
        SaveData.SaveVolume();
    }

    public void FlushVolumeSetting()
    {
        SaveData.Flush();
    }

    /// <summary>
    /// True when any character's album labels contain the label; with no characters it returns
    /// false.
    /// </summary>
    public bool CheckMainRouteScenarioLabel(string label)
    {

        foreach (var character in characters)
        {
            if( System.Array.IndexOf( character.albumScenarioLabels, label) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
