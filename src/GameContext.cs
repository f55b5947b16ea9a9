/*
 * Static fields that carry state across scene loads: album mode, the scenario label to play, the
 * return scene, and an AdvEngine parameter callback.
 */
using UnityEngine;
using System;



public static class GameContext
{
	public static bool isAlbumMode = false;

	public static Character selectedCharacter = Character.None;


	public static string scenarioLabel = null;

	public static string scenarioBackSceneName = null;

	public static Action<Utage.AdvEngine> utageParamSetProc;

    public static string debugReturnTo = null;

    public static bool viewCredit = false;
}
