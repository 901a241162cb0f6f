using RoR2;
using UnityEngine;

namespace LostInTransit.Components {
  [RequireComponent(typeof(ObjectScaleCurve))]
  public class LoopObjectScaleCurve : MonoBehaviour {
    private ObjectScaleCurve scaleCurve;

    private void Awake() {
      scaleCurve = GetComponent<ObjectScaleCurve>();
    }

    /// <summary>
    /// Once the curve runs past its end, Reset starts it again, so the scaling repeats for as long
    /// as the object lives.
    /// </summary>
    private void Update() {
      if (scaleCurve && scaleCurve.time > scaleCurve.timeMax) {
        scaleCurve.Reset();
      }
    }
  }
}
