// Stands in for the mygame plug-in's ParticleSystem.Trajectory(): the trails that follow a particle
// system's particles, i.e. the TrailRenderers on its direct children.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace mygame
{
    public static class ParticleTrajectory
    {
        public static IEnumerable<TrailRenderer> Trajectory(this ParticleSystem ps)
        {
            return ps.transform.OfType<Transform>().Select(t => t.GetComponent<TrailRenderer>()).Where(r => r != null).ToList();
        }
    }
}
