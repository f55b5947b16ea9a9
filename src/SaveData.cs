/*
 * Keeps game progress, unlocks and volume settings in static fields that are loaded through the
 * BaseSaveData getters when the class is first used. The static constructor creates the sets and
 * then calls LoadAll. LoadAll runs Init when the store has no "Init" flag, so a new uuid and empty
 * progress are written before anything is read. Sets are stored as comma-terminated strings by the
 * Save*Set and Load*Set helpers. Flush is a separate step from SaveAll and SaveVolume.
 */
using UnityEngine;
using PreviewLabs;
using System;
using System.Collections.Generic;

/// <summary>
/// 可能なかぎり既存のデータを使いまわしたかったので、
/// その結果として混ぜ混ぜになってるゲーム部分です
/// </summary>
public class SaveData : BaseSaveData
{
    public static string uuid;
    public static string lastClearScenario;
    public static HashSet<int> itemIds;
    public static HashSet<int> missionIds;
    public static HashSet<string> clearedScenarioSet;
    public static HashSet<string> jobEndScenarioSet;
    public static bool clear1;
    public static bool trueEnd;

    /// <summary>
    /// クリア 回想set
    /// </summary>
    public static HashSet<string> albumScenarioSet;

    public static float bgmVolume;
    public static float seVolume;

    /// <summary>
    /// Runs once, on first use of any SaveData member; the sets must exist before LoadAll, because
    /// the loaders add into them.
    /// </summary>
    static SaveData()
    {
        Debug.Log("SaveData static initialize.");
        itemIds = new HashSet<int>();
        missionIds = new HashSet<int>();
        clearedScenarioSet = new HashSet<string>();
        jobEndScenarioSet = new HashSet<string>();
        albumScenarioSet = new HashSet<string>();

        lastClearScenario = null;

        LoadAll();
    }

    public static void LoadAll()
    {
        Debug.Log("SaveData.LoadAll()");
        // A store that was never set up has no "Init" key, so it reads 0 and goes through Init
        // first.
        bool bInit = GetInt("Init", 0) == 1;
        if (!bInit)
        {
            Init();
        }

        uuid = GetString("uuid", string.Empty);
        // SaveAll stores null as an empty string, which stays empty when encrypted, so it reads
        // back as the default null.
        lastClearScenario = GetString("lastClearScenario", null);
        LoadTextSet("clearedScenarioSet", clearedScenarioSet);
        LoadTextSet("jobEndScenarioSet", jobEndScenarioSet);
        LoadIdSet("itemIds", itemIds);
        LoadIdSet("missionIds", missionIds);
        clear1 = GetInt("clear1", 0) == 1;
        trueEnd = GetInt("trueEnd", 0) == 1;
        LoadTextSet("albumScenarioSet", albumScenarioSet);
        bgmVolume = GetFloat("bgmVolume", 1.0f);
        seVolume = GetFloat("seVolume", 1.0f);

        Log();
    }

    private static void Init()
    {
        Debug.Log("SaveData.Init()");
        uuid = Guid.NewGuid().ToString();
        SetString("uuid", uuid);

	    // The album is cleared here but not by InitOnNewGame, so a new game keeps album entries
	    // and both volumes.
	    InitOnNewGame();
        albumScenarioSet.Clear();

        SetInt("Init", 1);
        Flush();
    }

    /// <summary>
    /// Resets progress in memory only; nothing is written until SaveAll.
    /// </summary>
    public static void InitOnNewGame()
    {
        lastClearScenario = null;
        itemIds.Clear();
        missionIds.Clear();
        clearedScenarioSet.Clear();
        jobEndScenarioSet.Clear();
        clear1 = false;
        trueEnd = false;
    }

    /// <summary>
    /// Writes every loaded field except uuid, which only Init stores, and does not call Flush.
    /// </summary>
    public static void SaveAll()
    {
        SetString("lastClearScenario", lastClearScenario??string.Empty);
        SaveIdSet("itemIds", itemIds);
        SaveIdSet("missionIds", missionIds);
        SaveTextSet("clearedScenarioSet", clearedScenarioSet);
        SaveTextSet("jobEndScenarioSet", jobEndScenarioSet);
        SetInt("clear1", clear1 ? 1 : 0);
        SetInt("trueEnd", trueEnd ? 1 : 0);
        SaveTextSet("albumScenarioSet", albumScenarioSet);
        SetFloat("bgmVolume", bgmVolume);
        SetFloat("seVolume", seVolume);

        Log();
    }

    /// <summary>
    /// 全削除
    /// デバッグ用
    /// </summary>
    public static void DeleteAll()
    {
        PreviewLabs.PlayerPrefs.DeleteAll();
    }

    public static void Flush()
    {
        PreviewLabs.PlayerPrefs.Flush();
    }

    public static void Log()
    {
        string msg = "SaveData.Log()";
        msg += "\n lastClearScenario: " + lastClearScenario;
        msg += "\n itemIds: ";
        foreach (int id in itemIds)
        {
            msg += id + ",";
        }
        msg += "\n bgmVolume: " + bgmVolume;
        msg += "\n seVolume: " + seVolume;

        Debug.Log(msg);
    }

    /// <summary>
    /// Each value is followed by a comma, so {3, 7} becomes "3,7," and an empty set becomes "".
    /// </summary>
    private static void SaveIdSet(string label, HashSet<int> data)
    {
        string str = string.Empty;
        foreach (int w in data)
        {
            str = str + w + ",";
        }
        SetString(label, str);
    }

    private static void LoadIdSet(string label, HashSet<int> dist)
    {
        string str = GetString(label, string.Empty);
        string[] words = str.Split(',');
        // The piece after the trailing comma is skipped: "3,7," splits into "3", "7", "" and adds
        // 3 and 7, while "" gives one piece and adds nothing. A piece that is not a number makes
        // int.Parse throw.
        for (int i = 0; i < words.Length - 1; ++i)
        {
            dist.Add(int.Parse(words[i]));
        }
    }

    private static void SaveTextSet(string label, HashSet<string> data)
    {
        string str = string.Empty;
        foreach (string w in data)
        {
            str = str + w + ",";
        }
        SetString(label, str);
    }

    private static void LoadTextSet(string label, HashSet<string> dist)
    {
        // Reads the format SaveTextSet writes, skipping the empty piece after the trailing comma
        // just as LoadIdSet does.
        string str = GetString(label, string.Empty);
        string[] words = str.Split(',');
        for (int i = 0; i < words.Length - 1; ++i)
        {
            dist.Add(words[i]);
        }
    }

    /// <summary>
    /// Ending到達シーンとして登録する
    /// </summary>
    public static void AddClearedScenario(string label)
    {
        // A label already present is left as is, so repeated calls have no further effect.
        if (!clearedScenarioSet.Contains(label))
        {
            clearedScenarioSet.Add(label);
        }
    }

    /// <summary>
    /// 回想済
    /// </summary>
    public static void AddAlbumScenario(string label)
    {
        if (!albumScenarioSet.Contains(label))
        {
            albumScenarioSet.Add(label);
        }
    }

    /// <summary>
    /// 音量情報のみ保存
    /// </summary>
    public static void SaveVolume()
    {
        // Writes only the two volumes, without Log or Flush, so settings can be saved apart from
        // progress.
        SetFloat("bgmVolume", bgmVolume);
        SetFloat("seVolume", seVolume);
    }

    public static float CalcAlbumCompleteRate(string[] labels)
    {
        int n = 0;
        foreach (var label in labels)
        {
            if (albumScenarioSet.Contains(label))
            {
                n++;
            }
        }
        // Gives the share of the given labels found in the album; for example, 3 of 4 gives 0.75.
        // A repeated label counts each time, and an empty array gives 0/0, which is NaN as a
        // float.
        return (float)n / labels.Length;
    }

    /// <summary>
    /// Counts the given labels found in clearedScenarioSet; a repeated label counts each time.
    /// </summary>
    public static int GetClearLabelCount(string[] labels)
    {
        int n = 0;
        foreach (var label in labels)
        {
            if (clearedScenarioSet.Contains(label))
            {
                n++;
            }
        }
        return n;
    }
}
