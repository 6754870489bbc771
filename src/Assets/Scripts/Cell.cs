/*
 * Holds one grid tile: which of the open and wall sprites show, whether the wall collider is
 * active, the crop objects spawned on it, and whether it is marked as a target. SetTarget and
 * UnSetTarget keep the isTarget flag, the outline and the static targetList in step. setState and
 * toggle always clear the mark after changing state.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cell : MonoBehaviour {
    public static List<Cell>targetList = new List<Cell>();

    public SpriteRenderer open;
    public SpriteRenderer wall;
    public SpriteRenderer stone;
    public GameObject outline;
    public GameObject FoodPrefab;
    public CellState state;
    public bool isTarget;
    public bool isStone;
    public int maxFood = 5;

    private List<GameObject>crops = new List<GameObject>();

    private void Awake() {

    }

    public void setVegitation(float growth) {
        // Only tops the crop list up to maxFood, so a full cell gains nothing. Offsets are whole
        // numbers from -16 to 15, scaled to -0.16 to 0.15. A growth of 0.5 gives each new food
        // size 50.
        while (crops.Count < maxFood) {
            GameObject newFood = Instantiate(FoodPrefab, transform);
            newFood.transform.localPosition = new Vector2(Random.Range(-16, 16) / 100.0f, Random.Range(-16, 16) / 100.0f);
            crops.Add(newFood);
            newFood.GetComponent<Food>().SetSize((int)(growth * 100));
        }
    }

    public bool hasCrops() {
        return crops.Count > 0;
    }

    public bool isOpen() {
        return state == CellState.open;
    }

    public void setStone() {
        isStone = true;
        stone.enabled = true;
        wall.enabled = false;
    }

    public void setState(CellState newState) {
        this.state = newState;
        if (isTarget)
            UnSetTarget();
        UpdateState();
        UnSetTarget();
    }

    public void toggle() {
        if (state == CellState.wall)
            state = CellState.open;
        else 
            state = CellState.wall;
        UpdateState();
        UnSetTarget();
    }

    /// <summary>
    /// Besides swapping sprites, this switches the wall child's GameObject and collider, so open
    /// cells can be crossed and wall cells block movement.
    /// </summary>
    void UpdateState() {
        switch (state) {
            case CellState.open:
                open.enabled = true;
                wall.enabled = false;
                wall.gameObject.SetActive(false);
                wall.GetComponent<Collider2D>().enabled = false;
                break;
            case CellState.wall:
                open.enabled = false;
                wall.enabled = true;
                wall.gameObject.SetActive(true);
                wall.GetComponent<Collider2D>().enabled = true;
                break;
        }
    }

    public void SetTarget() {
        if (isTarget)
            return;

        isTarget = true;
        outline.SetActive(true);
        targetList.Add(this);
    }
    public void UnSetTarget() {
        if (!isTarget)
            return;

        isTarget = false;
        outline.SetActive(false);
        targetList.Remove(this);
    }
    public void ToggleTarget() {
        if (isTarget) {
            UnSetTarget();
        } else {
            SetTarget();
        }
    }
}
