/*
 * Drives an enemy that hunts workers, digs through walls when allowed, and strikes the queen. When
 * travelTimer expires with adjusting set, FixedUpdate aims at the tracked worker or the queen for
 * queenSeekDuration. When it expires otherwise, FixedUpdate finishes any dig, picks a random clear
 * heading and sets adjusting for travelDuration. Update steers toward a worker only during the
 * seek period. Collisions attack workers, start digs or bounce, and a dig stops all movement until
 * it is finished.
 */
using UnityEngine;

public enum CellState { open, wall }

public class Wolf : BadGuy
{
    public Grid world;
    public Transform queen;
    public bool canDig;

    private Rigidbody2D rb;
    float travelTimer;
    bool adjusting;
    /// <summary>
    /// Kept until the worker is destroyed; Unity's null comparison then sends the wolf back toward
    /// the queen.
    /// </summary>
    Transform workerTarget;
    /// <summary>
    /// While set, FixedUpdate applies no force and Update stops steering.
    /// </summary>
    Cell digTarget;

    [SerializeField]
    float speed = 5f;
    [SerializeField]
    float queenSeekDuration = 5f;
    [SerializeField]
    float travelDuration = 1.6f;
    [SerializeField]
    float digDuration = 5f;
    [SerializeField]
    int health = 4;

    void Start()
    {
        Init();
        rb = GetComponent<Rigidbody2D>();

        adjusting = true;
        travelTimer = Time.time + travelDuration;
    }

    void FixedUpdate()
    {
        if (Time.time > travelTimer)
        {
            if (adjusting)
            {
                //target new direction
                if (workerTarget == null)
                {
                    // go towards queen cell
                    direction = (queen.position - transform.position).normalized;
                }
                else
                {
                    //set direction to worker target
                    direction = (workerTarget.position - transform.position).normalized;
                }
                // Seek period: adjusting is false, so Update may re-steer toward a worker.
                travelTimer = Time.time + queenSeekDuration;
                adjusting = false;
            }
            else
            {
                if (digTarget != null)
                {
                    // Opening the cell ends the dig; the wolf then wanders before aiming again.
                    digTarget.setState(CellState.open);
                    digTarget = null;
                    adjusting = true;
                    SetClearDirection();
                    travelTimer = Time.time + travelDuration;
                }
                else
                {
                    adjusting = true;
                    SetClearDirection();
                    travelTimer = Time.time + travelDuration;
                }
                
            }
        }
        if(digTarget == null)
        {
            rb.AddForce(direction * speed);
        }
    }

    private void Update()
    {
        // Steering happens only in the seek period and never while digging.
        if(adjusting || digTarget != null) { return; }
        if(workerTarget != null)
        {
            direction = (workerTarget.position - transform.position).normalized;
        }
        else
        {
            // Searches within ten grid units and keeps the nearest worker. For example, workers at
            // 3 and 7 units give the one at 3.
            float distToTarget = 10 * Grid.gridScale;
            foreach(Worker w in Worker.workerList)
            {
                float newDist = (w.transform.position - transform.position).magnitude;
                if(newDist < distToTarget)
                {
                    distToTarget = newDist;
                    workerTarget = w.transform;
                }
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Attack Worker!
        Worker hitWorker = collision.collider.GetComponent<Worker>();

        if (hitWorker != null)
        {
            rb.AddForce(collision.relativeVelocity * -10f);
            hitWorker.Attack(collision.relativeVelocity);
            adjusting = true;
            SetClearDirection();
            // A quarter-length wander after biting brings the wolf back to aiming sooner.
            travelTimer = Time.time + travelDuration / 4;
        }
        else if (canDig && collision.collider.transform.parent != null)
        {
            // Wall cells are found through the collider's parent object.
            Cell wall = collision.collider.transform.parent.GetComponent<Cell>();

            // Digs only into non-stone cells and only on about half of hits. A failed roll leaves
            // the heading and timers unchanged.
            if (wall != null && wall.isStone == false && Random.value > .5f)
            {
                rb.AddForce(collision.relativeVelocity * -5f);
                // Movement stops while digTarget is set. The non-aiming branch of FixedUpdate
                // opens the cell after the timer runs out.
                digTarget = wall;
                travelTimer = Time.time + digDuration;
            }
        }
        else
        {
            rb.AddForce(collision.relativeVelocity * -5f);
            adjusting = true;
            SetClearDirection();
            travelTimer = Time.time + travelDuration;
        }
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        Food f = coll.GetComponent<Food>();
        if(f != null)
        {
            // Wolves also take from food they cross and discard the result.
            f.Harvest();
        }
        else
        {
            // Attack Queen!
            Queen q = coll.GetComponent<Queen>();
            if (q != null)
            {
                // Recoils away from the queen and reverses heading. The short timer makes it
                // re-aim at the queen soon for another strike.
                rb.AddForce(-direction * speed * 30f);
                adjusting = true;
                direction = -direction;
                travelTimer = Time.time + travelDuration / 4f;
                // Passing itself lets the queen direct its guards at this wolf.
                q.Attack(this);
            }
        }
    }

    public override void Attack(Vector2 angle)
    {
        rb.AddForce(angle * 30f);
        health--;
        if (health <= 0)
        {
            Die();
        }
        
    }
}
