/*
 * Base for units that register in a shared static list, cache their rigidbody and circle collider,
 * and move along a stored direction. Init must run before rb, c or SetClearDirection are used. Die
 * unregisters the unit and destroys it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Worker : MonoBehaviour
{
    public static List<Worker> workerList = new List<Worker>();
    protected Vector2 direction;
    protected Rigidbody2D rb;
    protected CircleCollider2D c;

    protected void Die()
    {
        // Removing first keeps worker searches from finding a destroyed object.
        workerList.Remove(this);
        Destroy(gameObject);
    }

    protected void Init()
    {
        workerList.Add(this);
        rb = GetComponent<Rigidbody2D>();
        c = GetComponent<CircleCollider2D>();
    }

    protected void SetClearDirection()
    {
        int limit = 6;
        bool clear = false;

        var collisionLayer = 1 << LayerMask.NameToLayer("Wall");

        // Tries up to six random headings; if none is clear, the last one tried is kept.
        while (!clear && limit > 0)
        {
            limit--;
            direction = Random.insideUnitCircle.normalized;
            // Clear means the collider's circle, swept 1.5 radii along the heading, hits nothing
            // on the Wall layer.
            if (Physics2D.CircleCast(transform.position, c.radius, direction, c.radius * 1.5f, collisionLayer).collider == null)
            {
                clear = true;
            }
        }
    }

    /// <summary>
    /// The default ignores attacks; Harvester overrides it to take damage.
    /// </summary>
    public virtual void Attack(Vector2 angle)
    {

    }



}
