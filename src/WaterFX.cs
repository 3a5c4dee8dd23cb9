using UnityEngine;


[ExecuteInEditMode]
public class WaterFX : MonoBehaviour {
  public Material proto;
  public Texture2D heightMap;

  /// <summary>
  /// A copy of proto is made so the height map and texture set here do not change the shared asset;
  /// without proto the renderer's existing material is changed.
  /// </summary>
  void Awake() {
    var sr = GetComponent<SpriteRenderer>();
    sr.material = null;

    if (proto != null) {
      sr.sharedMaterial = Instantiate(proto);
    }

    sr.sharedMaterial.SetTexture("_HeightMap", heightMap);
    sr.sharedMaterial.SetTexture("_MainTex", sr.sprite.texture);
  }
}
