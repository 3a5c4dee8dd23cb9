/*
 * Gives each water sprite its own material clone, with the height map and sprite texture bound;
 * the clone is destroyed with the object.
 */
using UnityEngine;


[ExecuteInEditMode]
public class WaterFX : MonoBehaviour {
  public Material proto;
  public Texture2D heightMap;
  Material clone;

  void Awake() {
    var sr = GetComponent<SpriteRenderer>();

    if (proto != null) {
      sr.material = null;
      // The clone keeps texture changes off the shared proto asset; without a proto, the
      // renderer's current material is edited.
      sr.sharedMaterial = clone = Instantiate(proto);
    }

    sr.sharedMaterial.SetTexture("_HeightMap", heightMap);
    sr.sharedMaterial.SetTexture("_MainTex", sr.sprite.texture);
  }

  void OnDestroy() {
    // DestroyImmediate is used because the component also runs in edit mode.
    if (clone != null) DestroyImmediate(clone);
  }
}
