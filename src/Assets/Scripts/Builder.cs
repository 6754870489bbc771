/*
 * Moves a worker toward the nearest cell marked as a target, waits there for workDuration, then
 * flips the cell between wall and open. Update picks the target every frame. FixedUpdate acts each
 * time travelTimer runs out: it finishes the work, steers toward the target, or wanders.
 * Collisions and triggers reset that timer. The static count feeds the GUI.
 */
using UnityEngine;

public class Builder : Worker {

    public static int count = 0;
    private float travelDuration = 1.6f;
    private float workDuration = 3.5f;
    private int health = 10;
    private float speed = 3f;

    private float travelTimer;
    private Cell workTarget;
    private Cell workingOn;
    private bool adjusting;

    void Start() {
        count++;
        Init();
        SetClearDirection();
        travelTimer = Time.time + travelDuration;
    }

    void Update() {
        // minD starts at 10000, so any target closer than that wins. When targetList is empty, the
        // previous workTarget is kept and only dropped below once it is no longer a target.
        var minD = 10000f;
        foreach (var g in Cell.targetList) {
            var d = (g.transform.position - transform.position).magnitude;
            if (d < minD) {
                minD = d;
                workTarget = g;
            }
        }


        if (workTarget != null && !workTarget.isTarget) {
            workTarget = null;
        }
    }

    void FixedUpdate() {
        if (Time.time > travelTimer) {
            if (workingOn != null) {
                // The cell may have stopped being a target in the meantime, so it is toggled only
                // if it still is one. Cell.toggle also removes it from targetList.
                if (workingOn.isTarget)
                    workingOn.toggle();
                workingOn = null;
            } else if (workTarget != null) {
                direction = (workTarget.transform.position - transform.position).normalized;
            } else {
                SetClearDirection();
            }

            travelTimer = Time.time + travelDuration;
        }

        // Movement
        if (workingOn == null) {
            rb.AddForce(direction * speed);
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        rb.AddForce(collision.relativeVelocity * -5f);
        adjusting = true;
        SetClearDirection();
        travelTimer = Time.time + travelDuration / 2;
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (coll.transform.parent != null) {
            var cell = coll.transform.parent.GetComponent<Cell>();
            if (cell && cell.isTarget) {
                workingOn = cell;
                travelTimer = Time.time + workDuration;
            }
        }
    }

    public override void Attack(Vector2 angle) {
        rb.AddForce(angle * 30f);
        health--;
        if (health <= 0) {
            count--;
            Die();
        }
    }


}
