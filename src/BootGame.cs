/*
 * Loads the title scene as soon as the boot scene starts.
 */
using UnityEngine;

public class BootGame : MonoBehaviour
{
	void Start ()
	{
		Application.LoadLevel(SceneName.Title);
	}
}
