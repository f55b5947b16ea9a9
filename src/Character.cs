/*
 * Defines a ScriptableObject asset, made from the Character create menu, that holds a character's
 * profile text and the scenario label lists tied to it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Character")]
public class Character : ScriptableObject
{
	public string id;
	public string name; // 名前
	public string age; // 年齢

	[Multiline(10)]
	public string profile; // プロフィール
	public string[] charaSelectScenarioLabels;
	public string charaListVisibleConditionLabel;
	public int clearCompRateDenomi; // 全体クリア率分母値
	public string[] albumScenarioLabels;
	public string[] progressStatusLabels;

	public static readonly Character None = null; // 未選択
}
