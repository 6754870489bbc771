// The host's part that the Unity editor's scene would do: the prefabs and the scene's objects with the fields the scripts read,
// and the player's input, a frame at a time. The art is blank: the SpriteRenderers show nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Scene
{
    public Grid grid;
    public Queen queen;
    public Hive hive;
    public GUI gui;
    public Camera camera;

    // Clears what the scripts keep in static fields, as Unity's reload would, then builds the scene; Grid lays out the map on the first frame.
    public static Scene Load(Texture2D levelMap)
    {
        Worker.workerList.Clear();
        BadGuy.badGuyList.Clear();
        Guard.guardList.Clear();
        Well.wellList.Clear();
        Cell.targetList.Clear();
        Harvester.count = 0;
        Builder.count = 0;
        Grid.rallyPoint = null;
        var scene = new Scene();
        // Build has to run inside StartScene: the engine clears its object list first, and each
        // GameObject made in Build then joins that list and is awoken.
        Engine.StartScene(() => scene.Build(levelMap));
        return scene;
    }

    void Build(Texture2D levelMap)
    {
        var size = Grid.gridScale;
        var cameraObject = new GameObject("Main Camera");
        camera = cameraObject.AddComponent<Camera>();
        camera.orthographicSize = 3;
        // Centres the camera on the map: for a map 5 cells wide, x is 4 × gridScale / 2, the
        // middle column, and a z of -10 puts it in front of the plane.
        cameraObject.transform.position = new Vector3((levelMap.width - 1) * size / 2, (levelMap.height - 1) * size / 2, -10);

        // A prefab gets no messages and no physics, but a copy made from it by Instantiate is an
        // ordinary object.
        var lump = Prefab("Lump");
        lump.AddComponent<SpriteRenderer>();
        var food = Prefab("Food");
        Circle(food, 0.05f, true);
        var render = Child(food, "render");
        render.AddComponent<SpriteRenderer>();
        // renderChild points inside the Food prefab, so Instantiate turns it to the copy's own
        // render child.
        food.AddComponent<Food>().renderChild = render.transform;

        var cell = Prefab("Cell").AddComponent<Cell>();
        Box(cell.gameObject, true);
        cell.open = Child(cell.gameObject, "open").AddComponent<SpriteRenderer>();
        Box(cell.open.gameObject, true);
        cell.wall = Child(cell.gameObject, "wall").AddComponent<SpriteRenderer>();
        // Only the wall child is a solid box on the Wall layer, so a CircleCast whose mask holds
        // just that layer meets walls and not the cell's trigger boxes.
        cell.wall.gameObject.layer = LayerMask.NameToLayer("Wall");
        Box(cell.wall.gameObject, false);
        cell.stone = Child(cell.gameObject, "stone").AddComponent<SpriteRenderer>();
        cell.stone.enabled = false;
        cell.outline = Child(cell.gameObject, "outline");
        cell.outline.SetActive(false);
        cell.FoodPrefab = food;

        var well = Prefab("Well");
        well.AddComponent<Well>();
        Circle(well, size / 2, true);
        var wolf = Unit<Wolf>("Wolf");
        var digger = Unit<Digger>("Digger");

        gui = new GameObject("GUI").AddComponent<GUI>();
        gui.foodText = Child(gui.gameObject, "food").AddComponent<Text>();
        gui.hCount = Child(gui.gameObject, "harvesters").AddComponent<Text>();
        gui.wCount = Child(gui.gameObject, "builders").AddComponent<Text>();
        gui.gCount = Child(gui.gameObject, "guards").AddComponent<Text>();
        gui.win = Child(gui.gameObject, "win");
        gui.win.SetActive(false);
        gui.lose = Child(gui.gameObject, "lose");
        gui.lose.SetActive(false);

        gui.queen = queen = new GameObject("Queen").AddComponent<Queen>();
        Circle(queen.gameObject, size / 2, true);
        queen.workerPrefab = Unit<Harvester>("Harvester");
        queen.builderPrefab = Unit<Builder>("Builder");
        queen.guardPrefab = Unit<Guard>("Guard");
        queen.gui = gui;

        hive = new GameObject("Hive").AddComponent<Hive>();
        Circle(hive.gameObject, size / 2, true);
        hive.wolfPrefab = wolf;
        hive.diggerPrefab = digger;
        hive.gui = gui;

        grid = new GameObject("Grid").AddComponent<Grid>();
        grid.cellPrefab = cell;
        grid.workerPrefab = queen.workerPrefab;
        grid.wolfPrefab = wolf;
        grid.diggerPrefab = digger;
        grid.wellPrefab = well;
        grid.lumpPrefab = lump;
        grid.levelMap = levelMap;
        grid.rally = new GameObject("Rally");
        grid.rally.SetActive(false);
        grid.queen = queen;
        grid.hive = hive;
        grid.camera = cameraObject.transform;
    }

    static GameObject Prefab(string name) => new GameObject(name) { isPrefab = true };

    /// <summary>
    /// A new object starts at the world origin and SetParent keeps its world place; every parent
    /// here is also new at the origin, so the child sits on it.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static void Circle(GameObject g, float radius, bool isTrigger)
    {
        var c = g.AddComponent<CircleCollider2D>();
        c.radius = radius;
        c.isTrigger = isTrigger;
    }

    static void Box(GameObject g, bool isTrigger)
    {
        var c = g.AddComponent<BoxCollider2D>();
        // Each box is one cell wide, so the boxes of neighbouring cells meet edge to edge.
        c.size = Vector2.one * Grid.gridScale;
        c.isTrigger = isTrigger;
    }

    static GameObject Unit<T>(string name) where T : MonoBehaviour
    {
        var unit = Prefab(name);
        unit.AddComponent<T>();
        // With drag 5, each 0.02 s step divides the velocity by 1 + 5 × 0.02 = 1.1, so a unit left
        // alone slows quickly.
        unit.AddComponent<Rigidbody2D>().drag = 5;
        Circle(unit, 0.1f, false);
        return unit;
    }

    public void Wait(float seconds)
    {
        // A frame is 0.02 s, so a second is 50 frames: wait 1.5 runs 75 frames, and wait 0.01
        // gives 0.5, which Math.Round takes to the even 0, so no frame runs.
        for (var n = (int)Math.Round(seconds * 50); n > 0 && !Application.quitRequested; n--)
            Engine.RunFrame();
    }

    public void Key(string name)
    {
        Input.PressKey(name);
        Engine.RunFrame();
    }

    // A left click on the middle of the cell in column i, row j, through the camera.
    public void Click(int i, int j)
    {
        // mousePosition stays where the click leaves it, so a later pan starts from this point.
        Input.mousePosition = camera.WorldToScreenPoint(grid.transform.position + new Vector3(i * Grid.gridScale, j * Grid.gridScale));
        Input.PressMouseButton(0);
        Engine.RunFrame();
    }

    // A right-drag: press, move, release, a frame each.
    public void Pan(float dx, float dy)
    {
        Input.PressMouseButton(1);
        Engine.RunFrame();
        Input.mousePosition += new Vector3(dx, dy);
        Engine.RunFrame();
        Input.ReleaseMouseButton(1);
        Engine.RunFrame();
    }

    /// <summary>
    /// Lumps are children of Grid too, but they have no Cell, so the filter drops them.
    /// </summary>
    public IEnumerable<Cell> Cells() => Enumerable.Range(0, grid.transform.childCount)
        .Select(k => grid.transform.GetChild(k).GetComponent<Cell>()).Where(c => c != null);

    /// <summary>
    /// Index rounds, so a cell 0.4 of a cell away from its slot still matches; the result is null
    /// when no cell is there.
    /// </summary>
    public Cell CellAt(int i, int j) => Cells().FirstOrDefault(c => Index(c.transform.position) == (i, j));

    (int, int) Index(Vector3 p) => ((int)Math.Round((p.x - grid.transform.position.x) / Grid.gridScale),
        (int)Math.Round((p.y - grid.transform.position.y) / Grid.gridScale));

    public string Show()
    {
        // The map is indexed [column, row], with row 0 at the bottom, as in the level map's
        // pixels.
        var map = new char[grid.levelMap.width, grid.levelMap.height];
        // A target shows as * even on a wall; stone walls show as #, other walls as +, cells with
        // crops as a comma and the rest as a dot.
        foreach (var c in Cells())
            Mark(map, c.transform, c.isTarget ? '*' : c.state == CellState.wall ? (c.isStone ? '#' : '+') : c.hasCrops() ? ',' : '.');
        // Lumps have no list of their own, so they are found by the name that Instantiate gives
        // copies of the Lump prefab.
        for (var k = 0; k < grid.transform.childCount; k++)
            if (grid.transform.GetChild(k).gameObject.name == "Lump(Clone)")
                Mark(map, grid.transform.GetChild(k), 'o');
        // A later mark overwrites an earlier one in the same place, so units cover the queen, the
        // hive, the rally point, wells, lumps and cells.
        foreach (var w in Well.wellList)
            Mark(map, w, 'O');
        if (Grid.rallyPoint != null)
            Mark(map, Grid.rallyPoint, 'R');
        Mark(map, queen.transform, 'Q');
        Mark(map, hive.transform, 'H');
        foreach (var w in Worker.workerList)
            Mark(map, w.transform, w is Harvester ? 'h' : 'b');
        foreach (var g in Guard.guardList)
            Mark(map, g.transform, 'g');
        foreach (var b in BadGuy.badGuyList)
            if (b != hive.gameObject)
                Mark(map, b.transform, b.GetComponent<Wolf>() != null ? 'w' : 'd');

        var text = new StringBuilder($"food {gui.foodText.text}  harvesters {gui.hCount.text}  builders {gui.wCount.text}  guards {gui.gCount.text}  camera {camera.transform.position}\n");
        if (gui.win.activeSelf)
            text.AppendLine("YOU WIN");
        if (gui.lose.activeSelf)
            text.AppendLine("YOU LOSE");
        // Rows print from the top, so row 0 comes last and the map reads upright; unmarked places
        // print as spaces.
        for (var j = map.GetLength(1) - 1; j >= 0; j--)
        {
            for (var i = 0; i < map.GetLength(0); i++)
                text.Append(map[i, j] == '\0' ? ' ' : map[i, j]);
            text.AppendLine();
        }
        return text.ToString();
    }

    void Mark(char[,] map, Transform t, char symbol)
    {
        var (i, j) = Index(t.position);
        // A transform outside the map, such as a unit pushed past the edge, is left off rather
        // than throwing.
        if (i >= 0 && j >= 0 && i < map.GetLength(0) && j < map.GetLength(1))
            map[i, j] = symbol;
    }
}
