/*
 * Builds the level from a map texture and handles player input. Start turns each pixel into a Cell
 * spaced gridScale apart; the colour chooses wall, stone, crops or random wall, or places the
 * queen, hive, wolves or diggers. Update sends left clicks on non-stone cells to rally placement,
 * well placement, or dig and build marking tied to the queen's counters. It also pans the camera
 * on right-drag and maps keys to spawning, time scale and quitting. FixedUpdate now and then
 * spreads crops to empty open neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grid : MonoBehaviour {
    /// <summary>
    /// World distance between neighbouring cells. Guards also use it to turn a range in cells into
    /// world units.
    /// </summary>
    public static float gridScale = 0.32f;
    /// <summary>
    /// Static so Guard can read the rally target. It stays null until the first rally point is
    /// placed.
    /// </summary>
    public static Transform rallyPoint;

    public Cell cellPrefab;
    public GameObject workerPrefab;
    public GameObject wolfPrefab;
    public GameObject diggerPrefab;
    public GameObject wellPrefab;
    public GameObject lumpPrefab;
    public Texture2D startRoomMap;
    public Texture2D levelMap;
    public GameObject rally;
    public Queen queen;
    public Hive hive;
    public Transform camera;

    private GameObject worker;
    private bool rightButtonDown = false;
    private Vector2 mDownPos;
    private Vector2 cameraPos;
    private bool placingWell;
    private bool placingRally;

    private int width = 64;
    private int height = 64;

    /// <summary>
    /// Indexed [x][y], so levelData[i][j] is the cell at column i, row j.
    /// </summary>
    List<List<Cell>> levelData = new List<List<Cell>>();
    private float oldTimeScale = 1;

    // Start is called before the first frame update
    void Start() {
        // Time.timeScale is global and persists between scene loads, so it is reset to normal
        // speed here.
        Time.timeScale = 1;
        width = levelMap.width;
        height = levelMap.height;
        // GetPixels32 returns rows from the bottom up, so pixel (i, j) sits at index i + j *
        // width. On a 64-wide map, (3, 2) is index 131, and its cell is placed at local (0.96,
        // 0.64).
        Color32[] pixels = levelMap.GetPixels32();
        for (int i = 0; i < width; i++) {
            levelData.Add(new List<Cell>());
            for (int j = 0; j < height; j++) {
                var c = Instantiate(cellPrefab, transform);
                c.transform.localPosition = new Vector2(i * gridScale, j * gridScale);
                levelData[i].Add(c);

                var col = pixels[i + j * width];


                // Branch order matters because ColEq treats -1 as a wildcard. Pure white is caught
                // here, before the wildcard cases (255, -1, 255) and (255, 255, -1), which would
                // also match it.
                if (ColEq(col, 255, 255, 255)) {
                    c.setState(CellState.open);
                } else if (ColEq(col, 0, 0, 0)) {
                    c.setState(CellState.wall);
                    // Black pixels make stone walls, which are never dug and ignore clicks.
                    c.setStone();
                } else if (ColEq(col, 100, 100, 100)) {
                    c.setState(CellState.wall);
                } else if (ColEq(col, 0, 0, 255)) {
                    c.setState(CellState.open);
                    queen.transform.position = new Vector2(i * gridScale, j * gridScale);
                    queen.SpawnWorker();
                    // The queen's and hive's cells are open but flagged as stone, so clicks and
                    // diggers leave them alone.
                    c.isStone = true;
                } else if (ColEq(col, 255, 1, 1)) {
                    c.setState(CellState.open);
                    hive.transform.position = new Vector2(i * gridScale, j * gridScale);
                    c.isStone = true;
                } else if (ColEq(col, 255, -1, 255)) {
                    c.setState(CellState.open);
                    // Green scales the starting food size: g = 128 gives a growth of about 0.502,
                    // so each food starts at size 50.
                    c.setVegitation(col.g / 255.0f);
                } else if (ColEq(col, 255, 255, -1)) {
                    // Blue sets the chance of a wall. With b = 64 the cell stays open when
                    // Random.value exceeds about 0.251, so roughly a quarter of such cells become
                    // walls.
                    if (Random.value > col.b / 255.0f) {
                        c.setState(CellState.open);
                    } else {
                        c.setState(CellState.wall);
                    }
                } else if (ColEq(col, 255, 0, 0)) {
                    c.setState(CellState.open);
                    // Pure red spawns a wolf that may dig; orange (255, 100, 0) below spawns one
                    // that cannot.
                    var e = Instantiate(wolfPrefab, transform);
                    e.transform.position = new Vector2(i * gridScale, j * gridScale);
                    e.GetComponent<Wolf>().world = this;
                    e.GetComponent<Wolf>().queen = queen.transform;
                    e.GetComponent<Wolf>().canDig = true;
                } else if (ColEq(col, 255, 100, 0)) {
                    c.setState(CellState.open);
                    var e = Instantiate(wolfPrefab, transform);
                    e.transform.position = new Vector2(i * gridScale, j * gridScale);
                    e.GetComponent<Wolf>().world = this;
                    e.GetComponent<Wolf>().queen = queen.transform;
                    e.GetComponent<Wolf>().canDig = false;
                } else if (ColEq(col, 255, 200, 0)) {
                    c.setState(CellState.open);
                    var e = Instantiate(diggerPrefab, transform);
                    e.transform.position = new Vector2(i * gridScale, j * gridScale);
                } else {
                    c.setState(CellState.open);
                }
            }
        }
    }

    /// <summary>
    /// Compares RGB against a pattern in which -1 in one channel means any value. Color32 channels
    /// are bytes, so -1 never matches a real value. Only one channel can be a wildcard: (255, -1,
    /// 255) matches (255, 128, 255) but not (254, 128, 255).
    /// </summary>
    bool ColEq(Color32 c, int r, int g, int b) {
        return ((c.r == r) &&
                (c.g == g) &&
                (c.b == b)) ||
                ((c.r == r) &&
            (c.g == g) &&
            (b == -1)) ||
            ((c.r == r) &&
            (g == -1) &&
            (c.b == b)) || ((r == -1)  &&
            (c.g == g) &&
            (c.b == b));
    }

    /// <summary>
    /// Runs on every physics step but returns early 80% of the time. Otherwise each open cell with
    /// crops gives each open, crop-free neighbour a 0.5% chance of new crops at growth 0.1, which
    /// is food size 10.
    /// </summary>
    void SpreadCrops() {
        if (Random.value > 0.2f)
            return;

        for (int i = 0; i < width; i++) {
            for (int j = 0; j < height; j++) {
                Cell c = levelData[i][j];
                if (c.isOpen() && c.hasCrops()) {
                    if ((i > 0 && levelData[i - 1][j].isOpen()) &&
                        (!levelData[i - 1][j].hasCrops()) &&
                        (Random.value < 0.005f)) {
                        levelData[i - 1][j].setVegitation(.1f);
                    }
                    if (j > 0 && levelData[i][j - 1].isOpen() &&
                        (!levelData[i][j - 1].hasCrops()) &&
                        (Random.value < 0.005f)) {
                        levelData[i][j - 1].setVegitation(.1f);
                    }
                    if (i < width - 1 && levelData[i + 1][j].isOpen() &&
                        (!levelData[i + 1][j].hasCrops()) &&
                        (Random.value < 0.005f)) {
                        levelData[i + 1][j].setVegitation(.1f);
                    }
                    if (j < height - 1 && levelData[i][j + 1].isOpen()
                        && (!levelData[i][j + 1].hasCrops()) &&
                        (Random.value < 0.005f)) {
                        levelData[i][j + 1].setVegitation(.1f);
                    }
                }
            }
        }
    }

    void FixedUpdate() {
        SpreadCrops();
    }

    /// <summary>
    /// Casts a circle half a cell wide from each well toward targetPos against the Wall layer. It
    /// returns the nearest well with a clear path, or null when no well has one or wellList is
    /// empty.
    /// </summary>
    Vector2? GetLineOfSightWell(Vector3 targetPos) {
        var closestWells = new List<Transform>();

        var mask = 1 << LayerMask.NameToLayer("Wall");
        RaycastHit2D ray;

        foreach (var w in Well.wellList) {
            var wPos = (Vector2)w.position;
            var wdir = (targetPos - w.position).normalized;
            var wdist = (w.position - targetPos).magnitude;
            var wrad = gridScale / 2f;

            ray = Physics2D.CircleCast(wPos, wrad, wdir, wdist, mask);

            if (ray.collider == null) {
                closestWells.Add(w);
            }

        }

        if (closestWells.Count == 0)
            return null;

        var first = closestWells[0];
        var minD = (closestWells[0].position - targetPos).magnitude;
        foreach (var w in closestWells) {
            var d = (w.position - targetPos).magnitude;
            if (d < minD) {
                first = w;
                minD = d;
            }
        }
        return first.position;
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // A 2D raycast along the camera ray finds the first collider under the cursor. The
            // Cell must be on the hit object itself, not on a parent.
            var hit = Physics2D.Raycast(ray.origin, ray.direction);

            if (hit != null && hit.collider != null) {
                var c = hit.transform.gameObject.GetComponent<Cell>();
                if (c != null && !c.isStone) {
                    if (placingRally) {
                        rally.SetActive(true);
                        rally.transform.position = c.transform.position;
                        rallyPoint = rally.transform;
                        placingRally = false;
                    } else if (placingWell) {
                        if (c.state == CellState.open) {

                            // check for a line of sight to a closest Well
                            var wellPos = GetLineOfSightWell(c.transform.position);
                            
                            // if there is, create a well here  a lump at that pos and stop placing
                            if (wellPos != null && queen.SpawnWell()) {
                                var newWell = Instantiate(wellPrefab, transform);
                                newWell.transform.position = c.transform.position;
                                // leave paths of lumps back to the nearest well
                                var lumpsPerUnit = 14.0f;
                                // One lump per 1/14 unit of distance. At distance 2, count is 28
                                // and lumps sit at i/28 of the way for i = 1 to 27, leaving both
                                // ends free.
                                var count = (int)(((Vector2)c.transform.position - wellPos.Value).magnitude * lumpsPerUnit);
                                for (var i = 1; i < count; i++) {
                                    var newLump = Instantiate(lumpPrefab, transform);
                                    newLump.transform.position = (Vector2)wellPos + (((Vector2)c.transform.position - wellPos.Value) * i * 1.0f / count);
                                }

                                placingWell = false;
                                // A well built on a cell marked for building clears that mark and
                                // calls Unbuild to match the earlier Build.
                                if(c.isTarget) {
                                    c.ToggleTarget();
                                    queen.Unbuild();
                                }


                            }

                            // Placement mode ends after any click on an open cell, even when no
                            // well was placed.
                            placingWell = false;
                        }
                    } else  if (c.state == CellState.wall) {
                        // Clicking a marked wall clears the mark and calls Undig. An unmarked wall
                        // is marked only when queen.Dig() returns true. Open cells work the same
                        // way with Build and Unbuild.
                        if (c.isTarget) {
                            c.ToggleTarget();
                            queen.Undig();
                        } else if (queen.Dig()) {
                            c.ToggleTarget();
                        }
                    } else {
                        if (c.isTarget) {
                            c.ToggleTarget();
                            queen.Unbuild();
                        } else if (queen.Build()) {
                            c.ToggleTarget();
                        }
                    }
                }
            }
        } else if (Input.GetMouseButtonDown(1)) {
            rightButtonDown = true;
            mDownPos = Input.mousePosition;
            // The press position and camera position are stored so the drag moves the camera
            // relative to where it began.
            cameraPos = camera.position;
        }
        
        if(Input.GetMouseButtonUp(1)) {
            rightButtonDown = false;
        }

        if (rightButtonDown) {
            var d = mDownPos - (Vector2)Input.mousePosition;
            // The camera moves 0.012 world units per pixel, opposite to the mouse motion, with z
            // kept at -10. Dragging 100 pixels left moves it 1.2 units right.
            camera.position = new Vector3(0, 0, -10) + (Vector3)(cameraPos + d * .012f);
        }


        // Keys q, e, w and 1 to 4 also cancel well and rally placement. Keys r and t toggle their
        // own mode and cancel the other.
        if (Input.GetKeyDown("q")) {
            queen.SpawnWorker();
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("r")) {
            placingWell = !placingWell;
            placingRally = false;
        }
        if (Input.GetKeyDown("t")) {
            placingRally = !placingRally;
            placingWell = false;
        }
        if (Input.GetKeyDown("e")) {
            queen.SpawnGuard();
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("w")) {
            queen.SpawnBuilder();
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("1")) {
            Time.timeScale = 1;
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("2")) {
            Time.timeScale = 2;
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("3")) {
            Time.timeScale = 3;
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("4")) {
            Time.timeScale = 4;
            placingWell = false;
            placingRally = false;
        }
        if (Input.GetKeyDown("space")) {
            // Pausing saves the current scale, so unpausing returns to the chosen speed.
            if (Time.timeScale == 0) {
                Time.timeScale = oldTimeScale;
            } else {
                oldTimeScale = Time.timeScale;
                Time.timeScale = 0;
            }
        }
        if (Input.GetKeyDown("escape")) {
            Application.Quit();
        }
        if(Input.GetKeyDown("x")) {
            queen.DropOff(10000);
        }
    }
}
