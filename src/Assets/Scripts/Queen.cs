/*
 * Holds the colony's food store and health. Harvesters deposit through DropOff, and each spawn or
 * action spends a fixed cost only when the store covers it. Spawned units are placed beside the
 * last entry of Well.wellList, so they appear at the newest well, or at the queen while it is the
 * only entry. SpawnWell, Build and Dig only charge and report success, and Undig and Unbuild
 * refund one charge. When health runs out the game is lost; otherwise every guard is told to
 * defend.
 */
using UnityEngine;

public class Queen : MonoBehaviour
{
    public int totalFood;

    public GameObject workerPrefab;
    public GameObject builderPrefab;
    public GameObject guardPrefab;

    public GUI gui;

    [SerializeField]
    int workerCost = 1000;
    [SerializeField]
    int builderCost = 1000;
    [SerializeField]
    int guardCost = 10000;
    [SerializeField]
    int digCost = 250;
    [SerializeField]
    int buildCost = 100;
    [SerializeField]
    int wellCost = 5000;

    [SerializeField]
    int health = 12;

    private void Awake()
    {
        // With the default costs, this starting stock buys three workers or builders.
        totalFood = 3000;
        // Listing the queen here puts it in nearest-well searches and makes it the spawn point
        // until a well registers.
        Well.wellList.Add(transform);
    }

    void Update()
    {

    }




    public void DropOff(int load)
    {
        totalFood += load;
    }

    public void SpawnBuilder()
    {
        if(totalFood >= builderCost)
        {
            totalFood -= builderCost;

            Transform origin = Well.wellList[Well.wellList.Count - 1];

            GameObject builder = Instantiate(builderPrefab, transform.parent);

            builder.transform.position = origin.position + new Vector3(.2f, .2f);
        }
    }

    public void SpawnWorker()
    {
        if(totalFood >= workerCost)
        {
            totalFood -= workerCost;

            Transform origin = Well.wellList[Well.wellList.Count - 1];

            GameObject harvester = Instantiate(workerPrefab, transform.parent);

            harvester.transform.position = origin.position + new Vector3(.2f, .2f);

            // Harvesters always unload into this queen, whichever well they touch.
            harvester.GetComponent<Harvester>().SetHome(transform);
        }
    }

    public void SpawnGuard()
    {
        if(totalFood >= guardCost)
        {
            totalFood -= guardCost;

            Transform origin = Well.wellList[Well.wellList.Count - 1];

            GameObject guard = Instantiate(guardPrefab, transform.parent);

            guard.transform.position = origin.position + new Vector3(-.2f, -.2f);

            guard.GetComponent<Guard>().SetHome(transform);
        }
    }

    public bool SpawnWell()
    {
        if(totalFood >= wellCost)
        {
            totalFood -= wellCost;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Charge-only check: true means buildCost was already taken.
    /// </summary>
    public bool Build()
    {
        if(totalFood >= buildCost)
        {
            totalFood -= buildCost;
            return true;
        }
        return false;
    }

    public bool Dig()
    {
        if(totalFood >= digCost)
        {
            totalFood -= digCost;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refunds exactly digCost, matching one successful Dig.
    /// </summary>
    public void Undig()
    {
        totalFood += digCost;
    }

    public void Unbuild()
    {
        totalFood += buildCost;
    }

    public void Attack(BadGuy attacker)
    {
        health--;

        if(health <= 0)
        {
            gui.YouLose();
            Time.timeScale = 0;
        }
        else
        {
            // Each hit calls Defend on every guard in Guard.guardList.
            foreach(Guard g in Guard.guardList)
            {
                g.Defend(attacker);
            }
        }
    }


}
