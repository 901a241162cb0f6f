/*
 * Abstract Unity component base storing a character body and buff definition for subclasses.
 */
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace LostInTransitLegacy.Content {
  public abstract class BuffBehaviour : MonoBehaviour {
    public CharacterBody body;
    public BuffDef buffDef;
  }
}
