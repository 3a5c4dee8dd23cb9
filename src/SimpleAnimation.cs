/*
 * Flies each object along a random quadratic Bézier curve to its target, with start times
 * staggered over startTimeout. OnEnable builds one Trajectory per object. Update moves every
 * started object at roughly constant world speed with QuadInOut easing, fires the start and finish
 * callbacks, and sets finished once all have arrived. OnDisable puts the objects back at their
 * start points.
 */
using UnityEngine;
using System;

public class SimpleAnimation : MonoBehaviour
{
	/// <summary>
	/// A, B and C are the start, control and end points. t is curve progress from 0 to 1, v is
	/// world speed, and v1 and v2 give the curve's derivative.
	/// </summary>
	[Serializable]
	public class Trajectory
	{
		public bool hasStarted;
		public Vector3 A;
		public Vector3 B;
		public Vector3 C;
		public float start;
		public float t;
		public float v;

		public Vector3 v1;
		public Vector3 v2;
	}

	public bool finished{get; private set;}

	public Transform[] objects;
	public Transform[] targets;

	public float startTimeout = 0.5f;

	public Action<int> onObjectStarted;
	public Action<int> onObjectFinished;

	public float width = 1f;
	public float velocity = 10;

	Trajectory[] trajectories;
	float timeStart;

	void OnEnable()
	{
		finished = false;
		timeStart = Time.time;

		trajectories = new Trajectory[objects.Length];
		int sum = 0;
		for (int i = 0; i < objects.Length; i++)
		{
			var trajectory = trajectories[i] = new Trajectory();
			trajectory.hasStarted = false;
			// The integer Range excludes its upper bound, so each weight is 5 to 9.
			int randomRange = UnityEngine.Random.Range (5, 10);
			trajectory.start = randomRange;
			sum += randomRange;
		}
		float summ = 0;
		for (var i = 0; i < objects.Length; i++)
		{
			var trajectory = trajectories[i];
			// Each start is the running sum of the weight shares of startTimeout, so the last
			// object always starts at startTimeout. For example, weights 5 and 5 with 0.5 give
			// starts at 0.25 and 0.5.
			trajectory.start = summ + startTimeout * trajectory.start / sum;
			summ = trajectory.start;
		}

		for (var i = 0; i < objects.Length; i++)
		{
			var trajectory = trajectories[i];

			var position = objects[i].position;
			// Objects beyond the number of targets all fly to the last target.
			var target = (i < targets.Length ? targets[i] : targets[targets.Length - 1]).position;
			trajectory.v = UnityEngine.Random.Range(0.95f * velocity, 1.05f * velocity);

			trajectory.A = position;
			// The control point sits 20–80% of the way to the target and is shifted sideways by up
			// to width, which bends each path differently.
			trajectory.B = position + UnityEngine.Random.Range(0.2f, 0.8f) * (target - position) 
				+ UnityEngine.Random.Range(-width, width) * Vector3.right;
			trajectory.C = target;

			trajectory.start += timeStart;
			trajectory.t = 0;

			// With these terms, t*v1 + v2 equals 2(1-t)(B-A) + 2t(C-B), the derivative of the
			// curve.
			trajectory.v1 = 2 * trajectory.A - 4 * trajectory.B + 2 * trajectory.C;
			trajectory.v2 = -2 * trajectory.A + 2 * trajectory.B;
		}
	}

	void OnDisable()
	{
		for (var i = 0; i < objects.Length; i++)
		{
			objects[i].position = trajectories[i].A;
		}
	}

	void Update()
	{
		float now = Time.time;

		bool finished = true;

		for (var i = 0; i < trajectories.Length; i++)
		{
			var trajectory = trajectories[i];

			// The check uses t from before this frame's step, so finished turns true one frame
			// after the last arrival.
			finished &= trajectory.t >= 1;

			if (now >= trajectory.start && trajectory.t < 1) 
			{
				if (!trajectory.hasStarted)
				{
					if (onObjectStarted != null)
						onObjectStarted(i);
					trajectory.hasStarted = true;
				}

				var delta = trajectory.v * Time.deltaTime;
				// Dividing the distance for this frame by the curve's speed at t turns it into a
				// step in t, so objects travel about v units per second.
				var time = delta / (trajectory.t*trajectory.v1 + trajectory.v2).magnitude;

				trajectory.t += time;
				var t = Tween.QuadInOut(Mathf.Clamp01(trajectory.t));

				objects[i].position =  (1-t)*(1-t)*trajectory.A + 2*t*(1-t)*trajectory.B + t*t*trajectory.C;

				if (trajectory.t >= 1)
				{
					if (onObjectFinished != null)
						onObjectFinished(i);
				}
			}
		}

		this.finished = finished;
	}

}
