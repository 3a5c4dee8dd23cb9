/*
 * Moves one pooled rocket from where it stands to a target along a curved, swirling path, then
 * bursts and returns itself to the pool. Launch starts the Flight coroutine. Each frame, Flight
 * samples the static path function f, turns the sprite along its motion and grows then shrinks it.
 * On arrival it shows the burst and calls bursted after 0.2 s, then hides the sprites. After
 * another 0.3 s it releases itself and calls completed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MinigameKit;

/// <summary>
/// Pool
/// </summary>
public class Missle : MonoBehaviour
{
	public float defaultRotation = 0f;

	const float normalScale = 1f;
	const float maxScale = 1.25f;
	const float needOffset = 4f;
	const int pointsForSize = 6;

	public GameObject burst;
	public SpriteRenderer basic;
	public SpriteRenderer highlight;
	public TrailRenderer trail;

	/// <summary>
	/// Runs each time the pooled object is activated, undoing the scale, rotation, hidden sprites
	/// and trail left by the previous flight.
	/// </summary>
	public void OnEnable()
	{
		transform.localScale = normalScale * Vector3.one;
		transform.eulerAngles = new Vector3(0f, 0f, defaultRotation);
		burst.SetActive(false);
		basic.enabled = true;
		highlight.enabled = true;
		trail.enabled = false;
	}

	/// <summary>
	/// Gives the point at progress t in [0,1]: a t-squared ease from src to dst, plus a sideways
	/// swirl of radius r that is zero at both ends because of sin(t·π). At t = 0.5 the eased part
	/// has covered a quarter of the distance.
	/// </summary>
	public static Vector2 f(Vector3 src, Vector3 dst, float t, float s, float r, float a)
	{
		return new Vector2
		(
			src.x + (dst.x - src.x) * t * t + r * Mathf.Sin(t * Mathf.PI) * Mathf.Sin(Mathf.PI * Mathf.Sin((t * Mathf.PI) / 2f) * s * a),
			src.y + (dst.y - src.y) * t * t + r * Mathf.Sin(t * Mathf.PI) * Mathf.Cos(Mathf.PI * Mathf.Sin((t * Mathf.PI) / 2f) * s * a)
		);
	}

	/// <summary>
	/// Stopping running coroutines first means a relaunch replaces any flight still in progress.
	/// </summary>
	public void Launch(Transform target, Action bursted, Action completed)
	{
		StopAllCoroutines();
		StartCoroutine(Flight(target, bursted, completed));
	}

	private IEnumerator Flight(Transform target, Action bursted, Action completed)
	{
		trail.enabled = true;
		trail.Clear();

		var src = transform.position;
		var tmpGrid = GlobalCacheFinder.FindObjectOfType<GridState>();
		// The sign of the grid's x offset from the start sets which way the swirl turns.
		var s = Mathf.Sign(tmpGrid.transform.position.x - src.x);

		const float maxSpeed = 15f;
		const float maxRLength = 2.5f;
		const float maxALength = 2f;

		float r = UnityEngine.Random.Range(maxRLength - 0.5f, maxRLength);
		float a = UnityEngine.Random.Range(maxALength - 0.5f, maxALength);

		float fullLength = 0f;
		// Estimates path length from samples at t = 0 to 29/30. Flight time is that length at 15
		// units per second.
		for (int i = 1; i < 30; ++i)
		{
			fullLength += (f(src, target.position, i / 30f, s, r, a) - f(src, target.position, (i - 1) / 30f, s, r, a)).magnitude;
		}

		var flightTime = fullLength / maxSpeed;

		for (var t = 0f; t < flightTime; t += Time.deltaTime)
		{
			var next = (Vector3)f(src, target.position, t / flightTime, s, r, a);

			var delta = next - transform.position;
			if (delta.magnitude > 0.01f)
			{
				var angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
				transform.eulerAngles = new Vector3(0f, 0f, angle);
			}

			// position
			transform.position = next;

			// scale
			var factor = t / flightTime;
			// Scale rises from 1 to 1.25 over the first half and falls back over the second. At
			// 25% or 75% progress the factor becomes 0.5, giving 1.125.
			if (factor < 0.5)
			{
				factor = factor * 2;
				transform.localScale = Vector3.one * Mathf.Lerp(normalScale, maxScale, factor);
			}
			else
			{
				factor = factor - 0.5f;
				factor = factor * 2;
				transform.localScale = Vector3.one * Mathf.Lerp(maxScale, normalScale, factor);
			}

			yield return null;
			// target.position is read every frame, so a moving target is followed. The flight ends
			// early within 0.1 units.
			if ((transform.position - target.position).magnitude < 0.1)
			{
				break;
			}
		}

		transform.position = target.position;

		burst.SetActive(true);
		Broadcaster.Broadcast("PlayOneShotWithoutSkip", "rocket_bang");

		yield return new WaitForSeconds(0.2f);

		bursted();

		basic.enabled = false;
		highlight.enabled = false;

		yield return new WaitForSeconds(0.3f);
		trail.enabled = false;
		burst.SetActive(false);

		gameObject.PoolRelease();

		completed();
	}
}
