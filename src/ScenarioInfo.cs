/*
 * Holds scenario parts, items, missions and extra jumps as a Unity asset built from spreadsheet
 * data, and turns the lists into lookup maps on demand. The Add methods fill the serialized lists.
 * Init then indexes parts by label and items and missions by gainScenario. Clear empties lists and
 * maps so that Init can run again. Lookups by id scan the lists instead of using a map.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// シナリオ情報報。
/// スプレッドシートの情報を元に構成する。
/// </summary>
public class ScenarioInfo : ScriptableObject
{
    /// <summary>
    /// partList is private, so parts reach partMap only through Init.
    /// </summary>
    [SerializeField]
    private List<ScenarioPart> partList = new List<ScenarioPart>();
    /// <summary>
    /// The maps are filled only by Init; Unity does not serialize Dictionary fields, so they start
    /// empty after the asset loads.
    /// </summary>
    public Dictionary<string, ScenarioPart> partMap = new Dictionary<string, ScenarioPart>();
    [SerializeField]
    public List<ItemData> itemList = new List<ItemData>();
    public Dictionary<string, ItemData> itemGainMap = new Dictionary<string, ItemData>();
    [SerializeField]
    public List<MissionData> missionList = new List<MissionData>();
    public Dictionary<string, MissionData> missionGainMap = new Dictionary<string, MissionData>();
    [SerializeField]
    public List<ExtraJump> extraJumpList = new List<ExtraJump>();
    /// <summary>
    /// Not stored with the asset, so each loaded instance starts uninitialized and builds its maps
    /// on its first Init.
    /// </summary>
    [NonSerialized]
    private bool initialized = false;

    public void AddPart(ScenarioPart part)
    {
        partList.Add(part);
    }

    public void AddItem(ItemData item)
    {
        itemList.Add(item);
    }

    /// <summary>
    /// Scans in list order and returns the first item whose id matches, or null when none does.
    /// </summary>
    public ItemData GetItem(int id)
    {
        foreach (ItemData item in itemList)
        {
            if (item.id == id)
            {
                return item;
            }
        }
        return null;
    }

    public void AddMission(MissionData mission)
    {
        missionList.Add(mission);
    }

    /// <summary>
    /// Uses the same linear search as GetItem, over missionList.
    /// </summary>
    public MissionData GetMission(int id)
    {
        foreach (MissionData msn in missionList)
        {
            if (msn.id == id)
            {
                return msn;
            }
        }
        return null;
    }

    public void Init()
    {
        // Init builds the maps only once per instance, until Clear empties them.
        if (initialized) return;

        foreach (var part in partList)
        {
            // Dictionary.Add throws on a duplicate or null label, so every part label must be set
            // and unique.
            partMap.Add(part.label, part);
        }

        foreach (ItemData item in itemList)
        {
            // Items without a gain scenario stay out of the map, and two items with the same
            // gainScenario make Add throw.
            if (!string.IsNullOrEmpty(item.gainScenario))
            {
                itemGainMap.Add(item.gainScenario, item);
            }
        }

        foreach (MissionData mission in missionList)
        {
            // Missions follow the same rule as items.
            if (!string.IsNullOrEmpty(mission.gainScenario))
            {
                missionGainMap.Add(mission.gainScenario, mission);
            }
        }

        initialized = true;
    }

    public void Clear()
    {
        // extraJumpList is emptied too, although Init builds no map from it.
        partList.Clear();
        itemList.Clear();
        missionList.Clear();
        extraJumpList.Clear();
        partMap.Clear();
        itemGainMap.Clear();
        missionGainMap.Clear();
        initialized = false;
    }

    public override string ToString()
    {
        // Builds one line per part, in list order.
        string s = string.Empty;
        foreach (var part in partList)
        {
            s += part.ToString() + "\n";
        }
        return s;
    }
}

/// <summary>
/// シナリオ情報
/// xlsから取得し、ScenarioCreatorで加工して確認を行う
/// </summary>
[Serializable]
public class ScenarioPart
{
    /// <summary>
    /// ユニークで、シナリオを樹構造にした際の木構造のノードを一意に識別できるキーにする
    /// </summary>
    public string label;
    /// <summary>
    /// シナリオを識別するラベル。被ることがあるが方針に問題なし
    /// </summary>
    public string name;
    public int part;
    public int chapter;
    public bool lineView;
    public bool viewProgress;
    public string trigger;
    public string type;
    /// <summary>
    /// 遷移先のシナリオパートのラベル
    /// </summary>
    public List<string> nextList;

    public override string ToString()
    {
        string str = string.Empty;
        str = str + "label: " + label;
        str = str + ", name:" + name;
        str = str + ", part: " + part;
        str = str + ", chapter:" + chapter;
        str = str + ", lineView:" + lineView;
        str = str + ", viewProgress:" + viewProgress;
        str = str + ", trigger:" + trigger;
        str = str + ", type:" + type;
        // nextList must be non-null here, or ToString throws.
        str = str + ", nextList:" + string.Join(", ", nextList.ToArray());
        return str;
    }
}

/// <summary>
/// Marked Serializable so Unity can store these inside itemList.
/// </summary>
[Serializable]
public class ItemData
{
    public int id;
    public string name;
    public string gainScenario;
    /// <summary>
    /// 就職後 
    /// </summary>
    public string jobScenario;
    public string useScenario;
    public bool jobGood;
}

/// <summary>
/// Stored in missionList, and keyed by gainScenario in missionGainMap once Init runs.
/// </summary>
[Serializable]
public class MissionData
{
    public int id;
    public string name;
    public string gainScenario;
    public int itemId1;
    public int itemId2;
    /// <summary>
    /// 進行状況がnullでないなら、msn_prog1ラベルで進行状況を渡す
    /// </summary>
    public string progress1;
    /// <summary>
    /// 進行状況がnullでないなら、msn_prog2ラベルで進行状況を渡す
    /// </summary>
    public string progress2;
    /// <summary>
    /// 進行状況毎のシナリオ1のチェックに行くシナリオならラベルを設定する。手動でのニヤリーが必要とする
    /// </summary>
    public string progress1CheckScenario;
    /// <summary>
    /// あればmsn_cleared1にトリガーを入れてclearScenario1に遷移、なければバットエンド
    /// </summary>
    public string clearScenario1;
    /// <summary>
    /// あればmsn_cleared2にトリガーを入れてclearScenario2に遷移、なければバットエンド
    /// </summary>
    public string clearScenario2;
}

/// <summary>
/// Kept in extraJumpList only; Init builds no map for these.
/// </summary>
[Serializable]
public class ExtraJump
{
    /// <summary>
    /// 発生元シナリオ
    /// （採用・不採用では未使用）
    /// </summary>
    public string srcLabel;
    /// <summary>
    /// 飛び先シナリオ
    /// </summary>
    public string dstLabel;
    /// <summary>
    /// ジャンプする条件
    /// </summary>
    public string type;
    /// <summary>
    /// srcLabel ラベルの設定等で利用。
    /// </summary>
    public string param;
}
