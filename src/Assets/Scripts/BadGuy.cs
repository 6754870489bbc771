/*
 * Shared base for hostile units. Init adds the object to the static badGuyList, which guards scan
 * for targets, and caches its circle collider. Die takes the object off that list before
 * destroying it. Init must run before SetClearDirection, because SetClearDirection reads the
 * cached collider.
 */
using System.Collections.Generic;
using UnityEngine;

public class BadGuy : MonoBehaviour {
    public static List<GameObject>badGuyList = new List<GameObject>();

    protected Vector2 direction;
    protected CircleCollider2D c;

    public BadGuy() {
    }
    
    protected void Init() {
        badGuyList.Add(gameObject);
        c = GetComponent<CircleCollider2D>();
    }

    protected void Die() {
        badGuyList.Remove(gameObject);
        Destroy(gameObject);
    }

    public virtual void Attack(Vector2 angle) {
        // Undefined in base Class
    }

    protected void SetClearDirection() {
        var mask = 1 << LayerMask.NameToLayer("Wall");
        var found = false;
        // It tries at most six random unit headings. If every one is blocked, direction keeps the
        // last one tried.
        var attempt = 6;

        while (!found && attempt > 0) {
            --attempt;
            direction = Random.insideUnitCircle.normalized;
            if (Physics2D.CircleCast(transform.position, c.radius, direction, c.radius * 1.5f, mask).collider == null) {
                found = true;
            }
        }
    }
}
