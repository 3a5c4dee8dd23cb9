/*
 * Plays the click of the wheel arrow and kicks it when sectors pass. Both handlers share a 0.3
 * second throttle. Trigger contacts, which happen when Wheel makes sector colliders triggers above
 * speed 70, reset the arrow's spin and push it with a torque. Physical contacts only click once
 * the arrow angle passes 125.
 */
using System;
using UnityEngine;

public class WheelArrow : MonoBehaviour
{
    private Wheel wheel;

    private void Awake()
    {
        // Puts the centre of mass at the body's origin, so torque turns the arrow about its own
        // position.
        GetComponent<Rigidbody2D>().centerOfMass = Vector2.zero;
        wheel = GlobalCacheFinder.FindObjectOfType<Wheel>();
    }

    private const float collisionDelay = 0.3f;
    private DateTime lastCollision;

    private void OnTriggerEnter2D(Collider2D c)
    {
        // lastCollision starts at DateTime.MinValue, so the first contact always passes.
        if ((DateTime.Now - lastCollision).TotalSeconds < collisionDelay) return;
        lastCollision = DateTime.Now;
        var rb = GetComponent<Rigidbody2D>();
        Broadcaster.Broadcast("PlayOneShot", "Roulette_Click");
        rb.angularVelocity = 0f;
        // Torque is 10 when the screen is wider than tall, and 60 otherwise.
        rb.AddTorque(Camera.main.aspect > 1f ? 10 : 60);
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if ((DateTime.Now - lastCollision).TotalSeconds < collisionDelay) return;
        lastCollision = DateTime.Now;
        if (wheel.capitisAngle > 125f)
        {
            Broadcaster.Broadcast("PlayOneShot", "Roulette_Click");
        }
    }
}
