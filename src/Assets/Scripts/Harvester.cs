/*
 * Drives a food-carrying worker that wanders on timed random headings, collects from Food triggers
 * up to a carry limit, then heads for the nearest well or the queen to unload. FixedUpdate pushes
 * the rigidbody each step once the pause after a turn ends, and it calls ChangeDirection whenever
 * travelTimer expires; collisions and triggers also call it. currState picks the heading rule:
 * wander uses a random clear direction, home aims at the closest entry in Well.wellList. SetHome
 * must be called before any home-state turn or drop-off, since both read home.
 */
using UnityEngine;
public enum wState { wander, home };

public class Harvester : Worker
{
    /// <summary>
    /// Counts live harvesters. Start raises it, and only a killing Attack lowers it.
    /// </summary>
    public static int count = 0;

    [SerializeField]
    int maxCarry = 2400;
    [SerializeField]
    float speed = 6f;
    [SerializeField]
    float waitDuration = 1f;
    [SerializeField]
    float travelDuration = 10f;
    [SerializeField]
    float homingDuration = 45f;
    [SerializeField]
    int health = 3;

    private Transform home;
    float waitTimer;
    float travelTimer;
    float homingTimer;
    wState currState;
    bool homeWalking;
    /// <summary>
    /// Can end above maxCarry, because one whole Harvest result is added whenever the load is still
    /// under the limit.
    /// </summary>
    int harvest;

    public void SetHome(Transform target)
    {
        home = target;
    }


    void Start()
    {
        count++;
        Init();
        direction = Random.insideUnitCircle.normalized;
        travelTimer = Time.time + travelDuration;
        homingTimer = Time.time + homingDuration;
    }

    void ChangeDirection()
    {
        // Each turn starts with a pause of waitDuration with no force applied. Adding waitDuration
        // to travelTimer keeps the walking time at its full length.
        waitTimer = Time.time + waitDuration;

        if(currState == wState.wander)
        {
            travelTimer = Time.time + travelDuration + waitDuration;
            SetClearDirection();
        }
        else if(homeWalking)
        {
            // if we are close to home then walk randomly until we get a new target.
            travelTimer = Time.time + travelDuration/10 + waitDuration;
            SetClearDirection();
            // Clearing the flag makes the next home-state turn aim at a well again; a collision
            // toggles it back on.
            homeWalking = false;
        }
        else
        {
            //pick a new well. Set direction towards target. Go home once we get to well.
            travelTimer = Time.time + travelDuration + waitDuration;
            // If no well is closer than home, getWellTarget returns home's position, so the
            // harvester walks to the queen.
            direction = (getWellTarget() - transform.position).normalized;
        }
    }

    
    //returns the closest well position
    Vector3 getWellTarget()
    {
        // Starting from home means the result stays home unless a well is strictly closer. For
        // example, with home 8 away and a well 5 away, the well is chosen.
        Vector3 target = home.position;
        float distanceToTarget = (home.position - transform.position).magnitude;
        foreach(Transform well in Well.wellList)
        {
            float newDist = (well.position - transform.position).magnitude;
            if(newDist < distanceToTarget)
            {
                distanceToTarget = newDist;
                target = well.position;
            }
        }

        return target;
    }

    void FixedUpdate()
    {
        if(Time.time > waitTimer)
        {
            rb.AddForce(direction * speed);
        }
        if(Time.time > travelTimer)
        {
            ChangeDirection();
        }

        if(currState == wState.wander)
        {
            // The homing deadline or a full load sends the harvester home. Calling ChangeDirection
            // immediately aims it without waiting for travelTimer.
            if(Time.time > homingTimer || harvest >= maxCarry)
            {
                currState = wState.home;
                ChangeDirection();
            }
        }

    }

    void OnCollisionEnter2D(Collision2D collision)
    {

        rb.AddForce(collision.relativeVelocity * -27f);



        if(currState == wState.home)
        {
            // In home state each bump switches between a short random walk and re-aiming, so a
            // second bump restores targeting.
            homeWalking = !homeWalking;
        }
        ChangeDirection();
    }


    void OnTriggerEnter2D(Collider2D coll)
    {
        Queen q = coll.GetComponent<Queen>();
        Well w = coll.GetComponent<Well>();

        // Touching the queen or any well unloads into the home queen, so wells act as remote drop
        // points. The trip state and the homing deadline reset here.
        if(q != null || w != null)
        {
            home.GetComponent<Queen>().DropOff(harvest);
            harvest = 0;
            currState = wState.wander;
            homeWalking = false;
            homingTimer = Time.time + homingDuration;
            ChangeDirection();
        }
        else
        {
            Food f = coll.GetComponent<Food>();
            // Once the load reaches maxCarry, food contacts take nothing.
            if (f != null && harvest < maxCarry)
            {
                harvest += f.Harvest();
            }
        }
    }

    public override void Attack(Vector2 angle)
    {
        rb.AddForce(angle * 30f);
        health--;
        if (health <= 0)
        {
            count--;
            Die();
        }
    }
}
