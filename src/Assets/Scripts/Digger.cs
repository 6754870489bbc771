/*
 * Hostile wanderer that moves in a clear random direction, chosen again whenever travelTimer runs
 * out. Bumping a worker damages it and bounces the digger away. Bumping a non-stone wall cell
 * gives a one-in-two chance of stopping for digDuration, after which FixedUpdate opens that cell.
 * Passing over food harvests it, and touching the queen reverses course and calls the queen's
 * Attack with this digger.
 */
using UnityEngine;

public class Digger : BadGuy {
    private float travelDuration = 1.6f;
    private float digDuration = 5f;
    private int health = 6;
    private float speed = 3f;

    private Rigidbody2D rb;
    private float travelTimer;
    private Cell digTarget;

    void Start() {
        Init();
        rb = GetComponent<Rigidbody2D>();
        SetClearDirection();
        travelTimer = Time.time + travelDuration;
    }

    void FixedUpdate() {
        if (Time.time > travelTimer) {
            if (digTarget != null) {
                digTarget.setState(CellState.open);
                digTarget = null;
            }
            SetClearDirection();
            travelTimer = Time.time + travelDuration;
        }

        // Movement
        if (digTarget == null) {
            // No force is applied while digTarget is set, so the digger stays at the wall until
            // the cell opens.
            rb.AddForce(direction * speed);
        }
    }



    void OnCollisionEnter2D(Collision2D collision) {

        var e = collision.collider.GetComponent<Worker>();
        if (e != null) {    // bump into another worker
            rb.AddForce(collision.relativeVelocity * -10f);
            e.Attack(collision.relativeVelocity);
            SetClearDirection();
            travelTimer = Time.time + travelDuration / 4;
            return;
        }

        // Wall colliders sit on a child of the Cell, so the Cell is looked up on the collider's
        // parent. Stone cells are never chosen for digging.
        if (collision.collider.transform.parent != null) {
            var cell = collision.collider.transform.parent.GetComponent<Cell>();
            if (cell != null && !cell.isStone && Random.value > 0.5f) {
                rb.AddForce(collision.relativeVelocity * -5f);
                digTarget = cell;
                travelTimer = Time.time + digDuration;
            } else {
                rb.AddForce(collision.relativeVelocity * -5f);
                SetClearDirection();
                travelTimer = Time.time + travelDuration;
            }
        } else {
            rb.AddForce(collision.relativeVelocity * -5f);
            SetClearDirection();
            travelTimer = Time.time + travelDuration;
        }

    }

    void OnTriggerEnter2D(Collider2D coll) {
        var f = coll.GetComponent<Food>();
        var q = coll.GetComponent<Queen>();
        if (f != null) {
            f.Harvest();
        } else if (q != null) {
            // Force and heading are both reversed and the timer is cut to a quarter, so the digger
            // backs off and soon picks a new direction.
            rb.AddForce(-direction * speed * 30);
            direction = -direction;
            travelTimer = Time.time + travelDuration / 4;
            q.Attack(this);
        }
    }


    public override void Attack(Vector2 angle) {
        rb.AddForce(angle * 30f);
        health--;
        if (health <= 0) {
            Die();
        }
    }
}
