/*
 * Mirrors a ScrollRect's vertical position onto a slider and back, clamping scroll values to 0–1
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderScroll : MonoBehaviour {

  [SerializeField]
  private Slider slider;

  private ScrollRect scroll;

  void Start() {
    scroll = GetComponent<ScrollRect>();
    scroll.onValueChanged.AddListener((v) => {
      slider.value = Mathf.Clamp(v.y, 0f, 1f);
    });
    slider.onValueChanged.AddListener((v) => {
      scroll.verticalNormalizedPosition = v;
    });
  }
}
