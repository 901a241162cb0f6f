using RoR2;
using UnityEngine;

namespace LostInTransit.Components
{
    // loops the time curve driving an ObjectScaleCurve, for effects that pulse forever
    [RequireComponent(typeof(ObjectScaleCurve))]
    public class LoopObjectScaleCurve : MonoBehaviour
    {
        private ObjectScaleCurve scaleCurve;

        private void Awake()
        {
            scaleCurve = GetComponent<ObjectScaleCurve>();
        }

        private void Update()
        {
            if (scaleCurve && scaleCurve.time > scaleCurve.timeMax)
            {
                scaleCurve.Reset();
            }
        }
    }
}
