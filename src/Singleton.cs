/*
 * Keeps one persistent GameObject per identify key: a later Awake with a taken key destroys its
 * own object at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class Singleton : MonoBehaviour {

  [SerializeField]
  private string identify;

  private static Dictionary<string, Singleton> instances = new Dictionary<string, Singleton>();

  void Awake() {
    if (instances.ContainsKey(identify)) {
      DestroyImmediate(gameObject);
      return;
    }
    instances.Add(identify, this);
    DontDestroyOnLoad(gameObject);
  }

  public void Remove() {
    instances.Remove(identify);
    Destroy(this);
  }

  /// <summary>
  /// A duplicate destroyed in Awake is not in the map, so it never removes the kept instance's key.
  /// </summary>
  void OnDestroy() {
    if (instances.ContainsValue(this)) {
      Remove();
    }
  }
}
