/*
 * Tests of the game on the stub engine. Load turns rows of characters into a map texture through
 * the colours table, seeds Random, loads the map with Scene.Load and runs one frame. Each test
 * then drives the scene with keys, clicks, pans and frames, and asserts on cells, units, food,
 * health and the GUI. The assembly attribute makes xunit run the tests one at a time. That matters
 * because they share static state: the engine's object list, Input, Time, Random, and lists and
 * counters such as Harvester.count and BadGuy.badGuyList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads a scene through the example's Scene, on a small map drawn with one character a cell, rows top first.
public class GameTests
{
    /// <summary>
    /// Maps each map character to the pixel colour that Scene.Load reads. The first test pins what
    /// they mean: '#' stone wall, '+' and 'x' walls, '.' and 'y' open, ',' open with crops, 'Q'
    /// queen, 'H' hive, 'W' a wolf that digs, 'w' one that does not, 'd' a digger.
    /// </summary>
    static readonly Dictionary<char, Color32> colours = new Dictionary<char, Color32>
    {
        ['#'] = new Color32(0, 0, 0, 255), ['+'] = new Color32(100, 100, 100, 255), ['.'] = new Color32(255, 255, 255, 255),
        ['Q'] = new Color32(0, 0, 255, 255), ['H'] = new Color32(255, 1, 1, 255), [','] = new Color32(255, 180, 255, 255),
        [';'] = new Color32(255, 254, 255, 255), ['x'] = new Color32(255, 255, 254, 255), ['y'] = new Color32(255, 255, 1, 255),
        ['W'] = new Color32(255, 0, 0, 255), ['w'] = new Color32(255, 100, 0, 255), ['d'] = new Color32(255, 200, 0, 255),
    };

    // A hive that is not on the map takes no part.
    static Scene Load(params string[] rows)
    {
        // Every row must be as long as the first, and every character must be a key of colours, or
        // the lookup below throws.
        int width = rows[0].Length, height = rows.Length;
        var pixels = new Color32[width * height];
        for (var j = 0; j < height; j++)
            for (var i = 0; i < width; i++)
                pixels[i + j * width] = colours[rows[height - 1 - j][i]];
        var map = new Texture2D(width, height);
        map.SetPixels32(pixels);
        // Seeding before Scene.Load makes every draw from UnityEngine.Random, during the load and
        // in later frames, repeat the same way on each run.
        Random.InitState(1);
        var scene = Scene.Load(map);
        // This is set before the first frame, which is when the stub engine sends Start; it sends
        // Start, FixedUpdate and Update only to enabled MonoBehaviours.
        scene.hive.enabled = rows.Any(r => r.Contains('H'));
        // One frame, so each behaviour has had Start and a first Update before a test presses keys
        // or reads values.
        Engine.RunFrame();
        return scene;
    }

    static bool WaitFor(Func<bool> done, float seconds)
    {
        // Runs up to seconds × 50 frames, each 0.02 s of game time at speed 1, and stops as soon
        // as done holds; 8 seconds gives at most 400 frames.
        for (var n = 0; n < seconds * 50 && !done(); n++)
            Engine.RunFrame();
        // Checked once more, so a condition that came true on the last frame still counts.
        return done();
    }

    static float Distance(Component a, Component b) => (a.transform.position - b.transform.position).magnitude;
    /// <summary>
    /// Reads the non-public int field health by reflection; for a type without such a field,
    /// GetField returns null and the call throws.
    /// </summary>
    static int Health(Component c) => (int)c.GetType().GetField("health", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c);
    /// <summary>
    /// Yields every entry of BadGuy.badGuyList that carries a T.
    /// </summary>
    static IEnumerable<T> Enemies<T>() => BadGuy.badGuyList.Select(g => g.GetComponent<T>()).Where(e => e != null);

    [Fact]
    public void EachColourOfTheMapGivesItsCellOrObject()
    {
        // y counts from the bottom, so the second string is row y = 2 and the third is y = 1:
        // CellAt(1, 2) is '+' and CellAt(1, 1) is 'Q'.
        var s = Load(
            "#########",
            "#+.,xyH.#",
            "#Q..Wwd.#",
            "#########");
        var (stone, wall, open, crops) = (s.CellAt(0, 0), s.CellAt(1, 2), s.CellAt(2, 2), s.CellAt(3, 2));
        Assert.True(stone.isStone && stone.state == CellState.wall);
        Assert.True(!wall.isStone && wall.state == CellState.wall);
        Assert.True(open.isOpen() && !open.hasCrops() && crops.isOpen() && crops.hasCrops());
        Assert.True(s.CellAt(4, 2).state == CellState.wall && s.CellAt(5, 2).isOpen());
        Assert.True(Distance(s.queen, s.CellAt(1, 1)) < 0.01f && Distance(s.hive, s.CellAt(6, 2)) < 0.01f);
        Assert.Equal((2000, 1), (s.queen.totalFood, Harvester.count));
        Assert.True(Enemies<Wolf>().Single(w => Distance(w, s.CellAt(4, 1)) < 0.1f).canDig);
        Assert.False(Enemies<Wolf>().Single(w => Distance(w, s.CellAt(5, 1)) < 0.1f).canDig);
        Assert.Contains(Enemies<Digger>(), d => Distance(d, s.CellAt(6, 1)) < 0.1f);
    }

    [Fact]
    public void TheGuiTextsFollowFoodAndUnits()
    {
        var s = Load("######", "#Q...#", "######");
        Assert.Equal(("2000", "1", "0", "0"), (s.gui.foodText.text, s.gui.hCount.text, s.gui.wCount.text, s.gui.gCount.text));
        // Worked from the asserts here and in the next test: x adds 10000 food, q and w buy a
        // harvester and a builder for 1000 each, and e buys a guard for 10000. So 2000 + 10000 −
        // 1000 − 10000 = 1000.
        s.Key("x");
        s.Key("w");
        s.Key("e");
        s.Wait(0.1f);
        Assert.Equal(("1000", "1", "1", "1"), (s.gui.foodText.text, s.gui.hCount.text, s.gui.wCount.text, s.gui.gCount.text));
    }

    [Fact]
    public void SpawningPaysOrDoesNothing()
    {
        var s = Load("#######", "#Q....#", "#######");
        s.Key("q");
        s.Key("w");
        s.Wait(0.1f);
        Assert.Equal((0, 2, 1), (s.queen.totalFood, Harvester.count, Builder.count));
        // With no food left, q, w and e change nothing.
        s.Key("q");
        s.Key("w");
        s.Key("e");
        s.Wait(0.1f);
        Assert.Equal((0, 2, 1, 0), (s.queen.totalFood, Harvester.count, Builder.count, Guard.guardList.Count));
        // 0 + 10000 − 10000 = 0, with one guard bought.
        s.Key("x");
        s.Key("e");
        s.Wait(0.1f);
        Assert.Equal((0, 1), (s.queen.totalFood, Guard.guardList.Count));
    }

    [Fact]
    public void ClicksMarkAndUnmarkCells()
    {
        var s = Load("#######", "#Q..+.#", "#######");
        var (open, wall) = (s.CellAt(3, 1), s.CellAt(4, 1));
        // Marking the '+' wall costs 250 (2000 → 1750), and a second click unmarks it and gives
        // the 250 back. Marking an open cell costs 100, and the stone border cannot be marked.
        s.Click(4, 1);
        Assert.Equal((true, 1750), (wall.isTarget, s.queen.totalFood));
        s.Click(4, 1);
        Assert.Equal((false, 2000), (wall.isTarget, s.queen.totalFood));
        s.Click(3, 1);
        Assert.Equal((true, 1900), (open.isTarget, s.queen.totalFood));
        s.Click(3, 1);
        s.Click(0, 1);
        Assert.Equal((false, false, 2000), (open.isTarget, s.CellAt(0, 1).isTarget, s.queen.totalFood));
        // 200 is below the 250 that a wall mark costs, so the click marks nothing and takes
        // nothing.
        s.queen.totalFood = 200;
        s.Click(4, 1);
        Assert.Equal((false, 200), (wall.isTarget, s.queen.totalFood));
    }

    [Fact]
    public void WellsGoInSightOfTheQueenForTheirPrice()
    {
        var s = Load(
            "##########",
            "#.....+..#",
            "#Q....+..#",
            "#.....+..#",
            "##########");
        // x lifts food to 12000, and the well at (4,2) takes 5000, leaving 7000. The well list
        // then holds two wells, the second at the clicked cell.
        s.Key("x");
        s.Key("r");
        s.Click(4, 2);
        s.Wait(0.1f);
        var lumps = Enumerable.Range(0, s.grid.transform.childCount).Count(k => s.grid.transform.GetChild(k).gameObject.name == "Lump(Clone)");
        Assert.Equal((7000, 2, 12), (s.queen.totalFood, Well.wellList.Count, lumps));
        Assert.True((Well.wellList[1].position - s.CellAt(4, 2).transform.position).magnitude < 0.01f);
        // Neither click places a well, so the list stays at two: (8,2) is behind the '+' column at
        // x = 6, and at (3,3) only 4000 is left, below the 5000 price.
        s.Key("r");
        s.Click(8, 2);
        s.queen.totalFood = 4000;
        s.Key("r");
        s.Click(3, 3);
        s.Wait(0.1f);
        Assert.Equal((4000, 2), (s.queen.totalFood, Well.wellList.Count));
    }

    [Fact]
    public void GuardsHeadForTheRallyPoint()
    {
        var s = Load(
            "############",
            "#..........#",
            "#..........#",
            "#..Q.......#",
            "#..........#",
            "#..........#",
            "############");
        // t followed by a click sets Grid.rallyPoint to the clicked cell; the guard bought next
        // must come within 0.2 of it in 8 s.
        s.Key("t");
        s.Click(9, 3);
        Assert.True(Distance(Grid.rallyPoint, s.CellAt(9, 3)) < 0.01f);
        s.Key("x");
        s.Key("e");
        s.Wait(0.1f);
        var guard = Guard.guardList.Single();
        Assert.True(WaitFor(() => Distance(guard, Grid.rallyPoint) < 0.2f, 8));
    }

    [Fact]
    public void KeysSetSpeedPauseFoodAndQuit()
    {
        var s = Load("#####", "#Q..#", "#####");
        // The keys 1 to 4 set Time.timeScale to their number.
        foreach (var (key, speed) in new[] { ("2", 2f), ("4", 4f), ("1", 1f), ("3", 3f) })
        {
            s.Key(key);
            Assert.Equal(speed, Time.timeScale);
        }
        // With timeScale at 0 the engine adds no game time, so a second of frames leaves Time.time
        // unchanged. Pressing space again restores the speed of 3, and x adds 10000 to 2000.
        s.Key("space");
        var paused = Time.time;
        s.Wait(1);
        Assert.Equal((0f, paused), (Time.timeScale, Time.time));
        s.Key("space");
        s.Key("x");
        Assert.Equal((3f, 12000), (Time.timeScale, s.queen.totalFood));
        s.Key("escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void ARightDragPansAndTheNextClickLandsUnderTheMouse()
    {
        var s = Load("##########", "#Q..+....#", "##########");
        var start = s.camera.WorldToScreenPoint(s.CellAt(7, 1).transform.position);
        var x = s.camera.transform.position.x;
        Input.mousePosition = start;
        // The 80-pixel pan moves the camera 0.96 world units towards −x, 0.012 a pixel. The same
        // screen point then lies over cell (4,1), three cells left of (7,1). The press is down for
        // the next frame only, and it marks that wall.
        s.Pan(80, 0);
        Assert.Equal(x - 0.96f, s.camera.transform.position.x, 3);
        Input.mousePosition = start;
        Input.PressMouseButton(0);
        Engine.RunFrame();
        Assert.True(s.CellAt(4, 1).isTarget);
    }

    [Fact]
    public void HarvestersBringFoodHome()
    {
        var s = Load("#########", "#,,,,,,,#", "#,,,Q,,,#", "#,,,,,,,#", "#########");
        // Crops cover every open cell round the queen, and the harvesters must raise food above
        // its starting 2000 within 90 s.
        Assert.True(WaitFor(() => s.queen.totalFood > 2000, 90));
    }

    [Fact]
    public void BuildersDigAndBuildMarkedCells()
    {
        var s = Load("########", "#......#", "#Q....+#", "#......#", "########");
        // The builder costs 1000 (2000 → 1000), which leaves enough for the 250 dig mark on the
        // '+' at (6,2) and the 100 build mark on the open (4,3).
        s.Key("w");
        s.Click(6, 2);
        Assert.True(WaitFor(() => s.CellAt(6, 2).isOpen(), 30));
        s.Click(4, 3);
        Assert.True(WaitFor(() => !s.CellAt(4, 3).isOpen(), 30));
    }

    [Fact]
    public void CropsGrowBackAndSpread()
    {
        // The '#' column at x = 4 walls the ';' crops at (6,2) off from the queen. After 35 s, a
        // harvest hides the crop's renderChild, which must show again within 100 s; by then, one
        // of its four neighbours has crops.
        var s = Load("#########", "#Q..#...#", "#...#.;.#", "#...#...#", "#########");
        var crops = s.CellAt(6, 2).transform;
        var food = Enumerable.Range(0, crops.childCount).Select(k => crops.GetChild(k).GetComponent<Food>()).First(f => f != null);
        s.Wait(35);
        food.Harvest();
        Assert.False(food.renderChild.gameObject.activeSelf);
        Assert.True(WaitFor(() => food.renderChild.gameObject.activeSelf, 100));
        Assert.Contains(new[] { (5, 2), (7, 2), (6, 1), (6, 3) }, n => s.CellAt(n.Item1, n.Item2).hasCrops());
    }

    [Fact]
    public void TheHiveSendsDiggersThenWolvesThenDiggingWolves()
    {
        var s = Load("########", "#......#", "#....H.#", "#......#", "########");
        // At 170 s there are diggers but no wolves. Wolves follow within 50 s, none of them
        // digging at first, and digging wolves come within 240 s more.
        s.Wait(170);
        Assert.True(Enemies<Digger>().Any() && !Enemies<Wolf>().Any());
        Assert.True(WaitFor(() => Enemies<Wolf>().Any(), 50));
        Assert.DoesNotContain(Enemies<Wolf>(), w => w.canDig);
        Assert.True(WaitFor(() => Enemies<Wolf>().Any(w => w.canDig), 240));
    }

    [Fact]
    public void EnemiesHurtTheQueenAndWorkersAndDigWalls()
    {
        // Counting from the bottom, the queen and a 'w' wolf are on row 4, '+' walls fill row 2,
        // and a digging 'W' is on row 1 below them. The last wait expects one of those walls to
        // become open.
        var s = Load(
            "##########",
            "#........#",
            "#.Q....w.#",
            "#........#",
            "#++++++++#",
            "#....W...#",
            "##########");
        // The wolf must kill the one harvester within 60 s and then hurt the queen within 30 s
        // more.
        Assert.True(WaitFor(() => Harvester.count == 0, 60));
        Assert.True(WaitFor(() => Health(s.queen) < 12, 30));
        Assert.True(WaitFor(() => Enumerable.Range(1, 8).Any(i => s.CellAt(i, 2).isOpen()), 60));
    }

    [Fact]
    public void GuardsFightHealAndDefendTheQueen()
    {
        // A '#' column at x = 9 parts the near wolf at (7,2) from the far one at (21,2). The guard
        // kills the near wolf, drops below 12 health and heals back to 12. When the queen attacks
        // the far wolf, the guard takes that wolf as its target.
        var s = Load(
            "########################",
            "#........#.............#",
            "#.Q....w.#...........w.#",
            "#........#.............#",
            "########################");
        var wolf = Enemies<Wolf>().Single(w => Distance(w, s.CellAt(7, 2)) < 0.1f);
        s.Key("x");
        s.Key("e");
        s.Wait(0.1f);
        var guard = Guard.guardList.Single();
        Assert.True(WaitFor(() => wolf == null, 60));
        Assert.True(Health(guard) < 12);
        Assert.True(WaitFor(() => Health(guard) == 12, 60));
        var far = Enemies<Wolf>().Single();
        s.queen.Attack(far);
        Assert.Equal(far.transform, guard.target);
    }

    [Fact]
    public void TheHiveFallingWinsAndTheQueenFallingLoses()
    {
        // The hive is three cells from the queen, and the guard bought with x and e must bring it
        // down within 180 s, which shows win and stops time. On the second map, four wolves round
        // the queen must bring lose.
        var s = Load("#########", "#Q..H...#", "#########");
        s.Key("x");
        s.Key("e");
        Assert.True(WaitFor(() => s.gui.win.activeSelf, 180));
        Assert.Equal(0f, Time.timeScale);

        s = Load("########", "#.w..w.#", "#..Q...#", "#.w..w.#", "########");
        Assert.True(WaitFor(() => s.gui.lose.activeSelf, 180));
        Assert.Equal(0f, Time.timeScale);
    }
}
