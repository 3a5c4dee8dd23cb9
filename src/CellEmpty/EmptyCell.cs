/*
 * A pooled empty-cell tile. It subscribes to the "CollectionCompleted" broadcast and plays its
 * particle effect when that arrives. Reused puts the particle renderer back in the "Cells" layer
 * at order -1, stops the effect and hides it.
 */
using UnityEngine;

namespace CellEmpty
{
  public class EmptyCell : MonoBehaviour
  {
    public int row;
    public int column;
    private ParticleSystem ps;

    void Awake()
    {
      Broadcaster.Subscribe(gameObject, "CollectionCompleted");

      foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
        sr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
      ps = GetComponentInChildren<ParticleSystem>();
    }

    public void Reused()
    {
      ps.GetComponentCached<Renderer>().sortingLayerName = "Cells";
      ps.GetComponentCached<Renderer>().sortingOrder = -1;
      ps.Stop();
      ps.GetComponentCached<Renderer>().enabled = false;
    }

    public void CollectionCompleted()
    {
      ps.GetComponentCached<Renderer>().enabled = true;
      ps.Play();
    }
  }
}
