/*
 * Drives the home map where the player picks the next place to visit. On start, places come either
 * from a fixed limit list for the last cleared scenario or, without one, from SetupPlace, which
 * always keeps triggered places and shows a random subset of the rest. The school button shows
 * when any school place is available. Picking a place fills a confirm dialog. Confirming stores a
 * GameContext callback that sets place parameters, then loads the scene for that trigger, falling
 * back to the NoEvent scenario.
 */
using UnityEngine;
using System;
using System.Linq;
using Utage;
using System.Collections.Generic;
using UnityEngine.UI;

public class MapController : MonoBehaviour
{
    [SerializeField] AdvEngine engine;

    [SerializeField] Transform mapPanel;
    [SerializeField] GameObject schoolPanel;
    [SerializeField] GameObject confirmPanel;

    Text confirmPlaceText;
    string confirmPlaceStr;
    string selectedPlace;

    void Start()
    {
        // The original text holds the "<place>" token and is cached, so each selection substitutes
        // into the template and not into the previous result.
        confirmPlaceText = confirmPanel.transform.Find("Text").GetComponent<Text>();
        confirmPlaceStr = confirmPlaceText.text;

        ClosePanels();

        // A non-null limit fixes exactly which places appear; it bypasses the random selection.
        var limit = ScenarioRoutingManager.GetMapLimit(SaveData.lastClearScenario);

        if (limit == null)
        {
            this.SetupPlace();
        }
        else
        {
            foreach (var place in new[] { "room", "arcade", "road", "park", "tearoom" })
            {
                mapPanel.Find(place).gameObject.SetActive(limit.Contains(place));
            }

            bool active = false;
            foreach (var place in new[] { "school", "classroom", "rooftop" })
            {
                schoolPanel.transform.Find(place).gameObject.SetActive(limit.Contains(place));
                active |= limit.Contains(place);
            }
            mapPanel.Find("ShowSchool").gameObject.SetActive(active);
        }
    }

    private void SetupPlace()
    {
        List<GameObject> candidate = new List<GameObject>();

        foreach (var place in new[] { "room", "arcade", "road", "park", "tearoom" })
        {
            // Places with a scene for this trigger keep their current state; all others are hidden
            // and become candidates for random display.
            if (!ScenarioRoutingManager.CheckSceneByTrigger(SaveData.lastClearScenario, place))
            {
                var go = mapPanel.Find(place).gameObject;
                go.SetActive(false);
                candidate.Add(go);
            }
        }

        bool active = false;
        foreach (var place in new[] { "school", "classroom", "rooftop" })
        {
            active |= ScenarioRoutingManager.CheckSceneByTrigger(SaveData.lastClearScenario, place);
        }
        mapPanel.Find("ShowSchool").gameObject.SetActive(active);


        var candidateArray = candidate.ToArray();

        // シャッフル
        for (int i = candidateArray.Length - 1; i > 0; i--)
        {
            // Integer Range excludes its upper bound, so r is in 0..i, giving a uniform
            // Fisher–Yates shuffle.
            int r = UnityEngine.Random.Range(0, i + 1);
            GameObject tmp = candidateArray[i];
            candidateArray[i] = candidateArray[r];
            candidateArray[r] = tmp;
        }

        // Shows all but two candidates, yet at least one (school available) or two, capped by the
        // count. Five candidates without school: max(2, 3) = 3 shown; one candidate: min(1, 2) =
        // 1.
        int count = Mathf.Min(candidateArray.Length, Mathf.Max(active ? 1 : 2, candidateArray.Length - 2));
        for (int i = 0; i < count; i++)
            candidateArray[i].SetActive(true);
    }

    public void ClosePanels()
    {
        schoolPanel.SetActive(false);
        confirmPanel.SetActive(false);
    }

    public void ShowSchoolPanel()
    {
        SoundManager.PlaySe(Sound.SE_Button);
        schoolPanel.SetActive(true);
    }

    public void CloseSchoolPanel()
    {
        SoundManager.PlaySe(Sound.SE_Close);
        schoolPanel.SetActive(false);
    }

    public void OnSelectPlace(string place)
    {
        Debug.Log("マップ上で " + place + " が選ばれた。");
        selectedPlace = place;
        SoundManager.PlaySe(Sound.SE_Button);

        // The display name comes from the engine parameter named by the place id.
        confirmPlaceText.text = confirmPlaceStr.Replace("<place>", (string)engine.Param.GetParameter(place));
        confirmPanel.transform.Find("Notify").gameObject.SetActive(false);
        confirmPanel.SetActive(true);
    }

    public void GotoSelectedPlace(GameObject o)
    {
        SoundManager.PlaySe(Sound.SE_Button);

        string label = ScenarioRoutingManager.GetLabelByTrigger(SaveData.lastClearScenario, selectedPlace);

        object placeName = engine.Param.GetParameter(selectedPlace);

        // Runs later, once the scenario engine is ready. placeName is captured now, while
        // selectedPlace is read when the callback runs. For "park", place_bg becomes "park_1".
        GameContext.utageParamSetProc = e => {
            e.Param.TrySetParameter("place", placeName);
            e.Param.TrySetParameter("place_id", selectedPlace);
            e.Param.TrySetParameter("place_bg", selectedPlace + "_1");
        };

        Action loadScene = () =>
        {
            // If no scene matches this trigger, the NoEvent scenario plays and then returns to
            // Home.
            if (!ScenarioRoutingManager.LoadSceneByTrigger(SaveData.lastClearScenario, selectedPlace))
            {
                // エラー！
                GameContext.scenarioLabel = "NoEvent";

                GameContext.scenarioBackSceneName = SceneName.Home;
                Application.LoadLevel(SceneName.Scenario);
            }
        };

        // For a main-route label, the Notify particle plays and loading waits 0.5 s so the effect
        // is seen.
        if (this.GetComponent<HomeSceneController>().CheckMainRouteScenarioLabel(label))
        {
            var notify = confirmPanel.transform.Find("Notify");
            notify.gameObject.SetActive(true);
            var particle = notify.GetComponent<ParticleSystem>();
            particle.Play();

            this.DelayCall(0.5f, () => loadScene());
        }
        else
        {
            loadScene();
        }

        Button btn = o.GetComponent<Button>();
        // Disabled on both paths, including during the delay, so a second press can't start
        // another load.
        btn.interactable = false; // 二度と押せない
    }

    public void CloseConfirmPanel()
    {
        SoundManager.PlaySe(Sound.SE_Close);
        confirmPanel.SetActive(false);
    }

    /// <summary>
    /// Sets the label and the Home return scene before loading the Scenario scene, the same handoff
    /// as the NoEvent fallback.
    /// </summary>
    void LoadScenario(string label)
    {
        SoundManager.PlaySe(Sound.SE_Button);
        GameContext.scenarioLabel = label;

        GameContext.scenarioBackSceneName = SceneName.Home;
        Application.LoadLevel(SceneName.Scenario);
    }
}
