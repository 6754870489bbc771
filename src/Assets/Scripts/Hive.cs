/*
 * Runs the enemy hive. Update spawns attackers on a timer in four escalating phases, and Attack
 * counts down health toward a win. Phase 0 spawns diggers every 12 seconds, phase 1 non-digging
 * wolves every 20, phase 2 digging wolves every 20, and phase 3 one of each kind of wolf every 30
 * with no later change. A phase ends at its first spawn after phaseTime has passed. Wolves are
 * aimed at the first entry of Well.wellList.
 */
using UnityEngine;

public class Hive : MonoBehaviour
{
    public GameObject wolfPrefab;
    public GameObject diggerPrefab;
    public GUI gui;

    [SerializeField]
    int health = 20;
    [SerializeField]
    float phaseTime = 180f;

    /// <summary>
    /// Zero at start, so the first Update spawns at once.
    /// </summary>
    float spawnTime;
    int phase;

    private void Start()
    {
        BadGuy.badGuyList.Add(gameObject);
    }

    void Update()
    {
        if (Time.time > spawnTime)
        {
            if (phase == 0)
            {
                SpawnDigger();
                spawnTime = Time.time + 12f;
                // phaseTime starts as an absolute time (180 s by default), so phase 0 lasts until
                // the first spawn after that moment, and each later phase lasts 180 s from its
                // switch.
                if (Time.time > phaseTime)
                {
                    phase = 1;
                    phaseTime = Time.time + 180f;
                }
            }
            else if (phase == 1)
            {
                SpawnWolf();
                spawnTime = Time.time + 20f;
                if (Time.time > phaseTime)
                {
                    phase = 2;
                    phaseTime = Time.time + 180f;
                }
            }
            else if (phase == 2)
            {
                SpawnDiggerWolf();
                spawnTime = Time.time + 20f;
                if (Time.time > phaseTime)
                {
                    phase = 3;
                    phaseTime = Time.time + 180f;
                }
            }
            else if (phase == 3)
            {
                SpawnWolf();
                SpawnDiggerWolf();
                spawnTime = Time.time + 30f;
            }
        }
    }

    void SpawnDigger()
    {

        GameObject digger = Instantiate(diggerPrefab, transform);

        // Spawns one grid step left and up from the hive; digging wolves appear one step left and
        // down.
        digger.transform.position = transform.position + new Vector3(-1 * Grid.gridScale, 1 * Grid.gridScale);
    }

    void SpawnWolf()
    {
        GameObject wolf = Instantiate(wolfPrefab, transform);

        wolf.transform.position = transform.position + new Vector3(-1 * Grid.gridScale, 1 * Grid.gridScale);
        wolf.GetComponent<Wolf>().queen = Well.wellList[0];
        wolf.GetComponent<Wolf>().canDig = false;
    }

    void SpawnDiggerWolf()
    {
        GameObject wolf = Instantiate(wolfPrefab, transform);
        
        wolf.transform.position = transform.position + new Vector3(-1 * Grid.gridScale, -1 * Grid.gridScale);
        wolf.GetComponent<Wolf>().queen = Well.wellList[0];
        wolf.GetComponent<Wolf>().canDig = true;
    }

    public void Attack()
    {
        health--;

        if(health <= 0)
        {
            gui.YouWin();
            // A time scale of zero halts Time.time and FixedUpdate, which freezes play.
            Time.timeScale = 0;
        }
    }
}
