/*
 * Defender that alternates two phases on travelTimer: a short adjusting phase moving in a random
 * wall-clear direction, then a longer phase heading for a goal. When adjusting ends, it heads for
 * the nearest bad guy, a well if hurt, or the rally point. While not adjusting, Update keeps
 * steering toward the target or scans for one within range. Bumping a bad guy hurts both sides,
 * and touching the queen or a well restores full health.
 */
using System.Collections.Generic;
using UnityEngine;

public class Guard : MonoBehaviour
{
    public Grid world;
    public Transform target;
    public Transform queen;

    /// <summary>
    /// Holds every live guard, added in Start and removed in Die. The GUI shows its count.
    /// </summary>
    public static List<Guard>guardList = new List<Guard>();

    private float speed = 6f;
    private float targetSeekDuration = 5f;
    private float travelDuration = 1.6f;
    /// <summary>
    /// Measured in cells. Multiplied by gridScale, it is 3.2 world units at the default 0.32.
    /// </summary>
    private float chaseRange = 10f;
    private int maxHealth = 12;
    private int health = 12;

    private Rigidbody2D rb;
    private Vector2 direction;
    private CircleCollider2D c;
    private float travelTimer;
    private bool adjusting;

    void Start() {
        guardList.Add(this);
        rb = GetComponent<Rigidbody2D>();
        c = GetComponent<CircleCollider2D>();
        // Starting in the adjusting phase means the first real heading is chosen when the initial
        // timer runs out.
        adjusting = true;
        travelTimer = Time.time + travelDuration;
    }

    protected void Die() {
        guardList.Remove(this);
        Destroy(gameObject);
    }

    public void SetHome(Transform target) {
        this.queen = target;
    }

    public void Defend(BadGuy newTarget) {
        this.target = newTarget.transform;
    }

    void Update() {

        // While adjusting, the random direction from SetClearDirection is left alone.
        if (adjusting) {

        } else if(target != null) {
            direction = (target.position - transform.position).normalized;
        } else {
            // Only bad guys closer than chaseRange in world units are picked, and the nearest one
            // wins.
            var minD = chaseRange * Grid.gridScale;
            foreach (var b in BadGuy.badGuyList) {
                var d = (b.transform.position - transform.position).magnitude;
                if (d < minD) {
                    minD = d;
                    target = b.transform;
                }
            }
        }
    }

    void FixedUpdate() {
        if(Time.time > travelTimer) {
            if (adjusting) {
                if (target != null) {
                    // The existing target is kept unless a bad guy is found within range; if one
                    // is, the nearest replaces it.
                    var minD = chaseRange * Grid.gridScale;
                    foreach (var b in BadGuy.badGuyList) {
                        var d = (b.transform.position - transform.position).magnitude;
                        if (d < minD) {
                            minD = d;
                            target = b.transform;
                        }
                    }

                    direction = (target.position - transform.position).normalized;
                } else if (health < maxHealth) {
                    // Any missing health sends the guard toward the nearest well to refill.
                    direction = (getWellTarget() - transform.position).normalized;
                } else if (Grid.rallyPoint != null) {
                    direction = (Grid.rallyPoint.position - transform.position).normalized;
                    Debug.Log("me: " + transform.position + " rally: " + Grid.rallyPoint.position, Grid.rallyPoint);
                }
                // A chosen heading is followed for targetSeekDuration before the next adjusting
                // phase.
                travelTimer = Time.time + targetSeekDuration;
                adjusting = false;

            } else {
                adjusting = true;
                SetClearDirection();
                travelTimer = Time.time + travelDuration;
            }
        }

        // With no target, full health and no rally point, only the adjusting phase moves the
        // guard.
        if (adjusting || target != null || health < maxHealth || Grid.rallyPoint != null) {
            rb.AddForce(direction * speed);
        }
    }

    /// <summary>
    /// Linear scan for the nearest well, starting from the first entry.
    /// </summary>
    Vector3 getWellTarget() {
        var pos = Well.wellList[0].position;
        float minD = (Well.wellList[0].position - transform.position).magnitude;
        foreach (var w in Well.wellList) {
            var d = (w.position - transform.position).magnitude;
            if (d < minD) {
                minD = d;
                pos = w.position;
            }
        }
        return pos;
    }

    /// <summary>
    /// Makes up to six tries for a random heading whose short circle cast hits no wall. If all six
    /// fail, the last heading tried is kept.
    /// </summary>
    void SetClearDirection() {
        var mask = 1 << LayerMask.NameToLayer("Wall");
        var found = false;
        var attempt = 6;

        while (!found && attempt > 0) {
            --attempt;
            direction = Random.insideUnitCircle.normalized;
            if (Physics2D.CircleCast(transform.position, c.radius, direction, c.radius * 1.5f, mask).collider == null) {
                found = true;
            }
        }

    }

    void OnCollisionEnter2D(Collision2D collision) {

        var e = collision.collider.GetComponent<BadGuy>();
        if (e != null) {
            rb.AddForce(collision.relativeVelocity * -10f);
            e.Attack(collision.relativeVelocity);
            adjusting = true;
            SetClearDirection();
            travelTimer = Time.time + travelDuration / 4;
            // Each bump into a bad guy costs the guard one health, on top of calling the bad guy's
            // Attack.
            health--;
            if (health <= 0) {
                Die();
            }
        } else {
            rb.AddForce(collision.relativeVelocity * -5f);
            adjusting = true;
            SetClearDirection();
            travelTimer = Time.time + travelDuration;
        }
    }

    void OnTriggerEnter2D(Collider2D coll) {
        var q = coll.GetComponent<Queen>();
        var w = coll.GetComponent<Well>();
        var hive = coll.GetComponent<Hive>();

        if (q != null || w != null) {
            health = maxHealth;
        } else if (hive != null) {
            // Reverses away from the hive with a large push and cuts the timer to a quarter, then
            // calls the hive's Attack.
            rb.AddForce(-direction * speed * 30);
            adjusting = true;
            direction = -direction;
            travelTimer = Time.time + travelDuration / 4;
            hive.Attack();
        }
    }

}
