/*
 * Exercises the game through the start's Scene. Play's constructor seeds Random, redirects
 * standard output, builds the scene in a fresh temporary folder and runs one frame, so every
 * script's Start has run before a test begins. Tests then drive frames with named keys held and
 * the mouse aimed. They read back tile Data, the map files, the money text, bar fills and printed
 * sounds. Parallel runs are off because the stub engine keeps its scene, input and console in
 * statics that all tests share.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the start's scene in a new folder with seeded Random and runs its first frame.
/// </summary>
public abstract class Play : IDisposable
{
    /// <summary>
    /// A new temporary folder for each test instance, passed to Scene.Build as Application.dataPath
    /// so map.map and blocks.map are written here; Dispose deletes it recursively.
    /// </summary>
    protected readonly string folder = Directory.CreateTempSubdirectory("mining").FullName;
    protected readonly Scene scene;
    private readonly StringWriter printed = new StringWriter();
    private readonly TextWriter console = Console.Out;

    protected Play()
    {
        // Seeding before Build and the first frame makes the generated world the same on every
        // run.
        UnityEngine.Random.InitState(5);
        // Redirected before Build so sounds from the first frame are counted too.
        Console.SetOut(printed);
        scene = Scene.Build(folder);
        Frames(1);
    }

    protected void Frames(int count, params string[] held)
    {
        // Held keys are replaced, not added to, so keys from an earlier call are released; since
        // EndFrame copies held into the previous set, a key named in two calls in a row is down
        // only in the first call's first frame.
        Input.held.Clear();
        Input.held.UnionWith(held);
        for (int i = 0; i < count; i++)
            Engine.Frame(Scene.FrameTime);
    }

    protected void Aim(float x, float y)
    {
        // The stub camera adds this to its own position, which is the player's, so (0, -1) from a
        // player at y 0.95 points at world (0, -0.05), the point the tests use for tile (0, 0).
        Input.mousePosition = new UnityEngine.Vector3(x, y, 0);
    }

    protected landtype Tile(int x, int y)
    {
        return scene.map.getat(x, y).GetComponent(typeof(landtype)) as landtype;
    }

    protected void Teleport(float x, float y)
    {
        scene.player.transform.position = new UnityEngine.Vector3(x, y, 0);
        Frames(2);
    }

    /// <summary>
    /// How often a sound was printed since the last call.
    /// </summary>
    protected int Sounds(string name)
    {
        string text = printed.ToString();
        // Clearing makes each call count only what was printed since the previous one; Trim drops
        // a trailing carriage return.
        printed.GetStringBuilder().Clear();
        return text.Split('\n').Count(line => line.Trim() == "sound: " + name);
    }

    /// <summary>
    /// Digs the 0xA1 ore (armor 1, worth 8000) laid under the player.
    /// </summary>
    protected void Earn()
    {
        Tile(0, 0).setdata('\xA1');
        Aim(0, -1);
        Frames(1, "1");
        Frames(3, "mouse0");
        // Puts the player back at its starting place and refills (0, 0) with 0x11, the surface
        // row's starting data, so callers go on from the starting layout with 8000 money.
        scene.player.transform.position = new UnityEngine.Vector3(0, 0.95f, 0);
        Tile(0, 0).setdata('\x11');
    }

    public void Dispose()
    {
        Console.SetOut(console);
        Directory.Delete(folder, true);
    }
}

public class WorldTests : Play
{
    [Fact]
    public void NewWorldWritesFourChunksAndPlacesTheWindow()
    {
        string[] index = File.ReadAllLines(Path.Combine(folder, "map.map"));
        // Index lines read X<chunk x>Y<chunk y>P<blocks.map line>; the window is 4 by 4 chunks,
        // hence 16 entries, and each blocks.map line holds one chunk's 16 × 16 = 256 tile
        // characters.
        Assert.Equal(new[] { "X-1Y-1P0", "X0Y-1P1", "X-1Y-2P2", "X0Y-2P3" }, index.Take(4));
        Assert.Equal(16, index.Length);
        Assert.All(File.ReadAllLines(Path.Combine(folder, "blocks.map")), line => Assert.Equal(256, line.Length));
        for (int x = -32; x < 32; x++)
        {
            for (int y = -31; y <= 32; y++)
                Assert.NotNull(scene.map.getat(x, y));
            Assert.Equal('\x11', Tile(x, 0).Data);
            Assert.Equal(x == -1 ? '\xF0' : '\0', Tile(x, 1).Data);
        }
        Assert.Contains(Enumerable.Range(-31, 31).SelectMany(y => Enumerable.Range(-32, 64).Select(x => Tile(x, y).Data)), data => (data & 0xF0) > 0x10);
    }

    [Fact]
    public void TheWindowOpensAroundAPlayerWhoStartsFarFromTheOrigin()
    {
        // Building again clears the shared roots, so Frames now drives this scene; x 100 is in
        // chunk 6 (100 / 16 = 6.25), so the window covers chunks 4..7, x 64..127, and x 63 stays
        // unloaded.
        Scene far = Scene.Build(folder);
        far.player.transform.position = new UnityEngine.Vector3(100, 0.95f, 0);
        (far.player.GetComponent(typeof(plmove)) as plmove).x = 100;
        Frames(1);
        Assert.NotNull(far.map.getat(64, -31));
        Assert.NotNull(far.map.getat(127, 32));
        Assert.Null(far.map.getat(63, 0));
    }

    [Fact]
    public void ChunksAreReadAsWrittenAndKeepChangesAcrossStreaming()
    {
        string[] blocks = File.ReadAllLines(Path.Combine(folder, "blocks.map"));
        foreach (string entry in File.ReadAllLines(Path.Combine(folder, "map.map")))
        {
            // "X0Y-1P1" gives 0, -1, 1; tile i of that chunk lies at (i % 16, -(i / 16)), so i 0
            // is (0, 0) and i 255 is (15, -15). Only chunks with y below 0 are compared.
            int[] xyp = entry.Split('X', 'Y', 'P').Skip(1).Select(int.Parse).ToArray();
            for (int i = 0; i < 256 && xyp[1] < 0; i++)
                Assert.Equal(blocks[xyp[2]][i], Tile(xyp[0] * 16 + i % 16, (xyp[1] + 1) * 16 - i / 16).Data);
        }
        Tile(-5, -3).setdata('\x21');
        // At x 32 the window is chunks 0..3, x 0..63, so (-5, -3) is dropped and (63, -3) loaded;
        // back at x 0 the 0x21 written before must return.
        Teleport(16, 0.95f);
        Teleport(32, 0.95f);
        Assert.Null(scene.map.getat(-5, -3));
        Assert.NotNull(scene.map.getat(63, -3));
        Teleport(16, 0.95f);
        Teleport(0, 0.95f);
        Assert.Equal('\x21', Tile(-5, -3).Data);
        Assert.Null(scene.map.getat(63, -3));
    }

    [Fact]
    public void TileShowsSheetSpriteColliderAndAngleOfItsData()
    {
        landtype tile = Tile(2, -2);
        tile.setdata('\x3F');
        GameObject diag = tile.transform.Find("diag").gameObject;
        Assert.True(diag.activeSelf);
        Assert.False(tile.transform.Find("full").gameObject.activeSelf);
        Assert.Same(Resources.LoadAll<Sprite>("diag")[2], (diag.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite);
        Assert.True((diag.GetComponent(typeof(Collider2D)) as Collider2D).enabled);
        // 270 follows the turning rule 90 * (low nibble >> 2): 0xF >> 2 is 3.
        Assert.Equal(270, diag.transform.eulerAngles.z);
        tile.setdata('\x40');
        GameObject full = tile.transform.Find("full").gameObject;
        Assert.True(full.activeSelf);
        Assert.Same(Resources.LoadAll<Sprite>("full")[3], (full.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite);
        Assert.False((full.GetComponent(typeof(Collider2D)) as Collider2D).enabled);
        Tile(-1, 1).setdata('\0');
        Assert.Equal('\xF0', Tile(-1, 1).Data);
    }
}

public class ToolTests : Play
{
    [Fact]
    public void DiggingPaysTheWorthOfTheBrokenTileAndShowsTheDamage()
    {
        landtype tile = Tile(0, 0);
        tile.setdata('\x21');
        Aim(0, -1);
        // 30 frames at 1/30 s are one second and fill the damage bar about halfway; 62 frames in
        // all break the 0x21 tile, which pays 10.
        Frames(30, "mouse0");
        Assert.InRange(Scene.Fill(tile.transform.Find("pbar").GetComponent(typeof(progress)) as progress), 0.49f, 0.51f);
        Frames(32, "mouse0");
        Assert.Equal('\0', tile.Data);
        Assert.Equal("10", scene.moneytext.text);
        Assert.Equal(1, Sounds("getmoney"));
    }

    [Fact]
    public void AirPaysNothingAndAnUntouchedTileHealsAfterThreeSeconds()
    {
        Aim(0, 1);
        Frames(100, "mouse0");
        Assert.Equal('\0', Tile(0, 2).Data);
        Assert.Equal("0", scene.moneytext.text);
        Aim(0, -1);
        // After 40 frames of damage, 95 idle frames (about 3.2 s) hide the bar, and the next 45
        // frames leave the tile whole with no break sound.
        Frames(40, "mouse0");
        Frames(95);
        Assert.False(Tile(0, 0).transform.Find("pbar").gameObject.activeSelf);
        Frames(45, "mouse0");
        Assert.Equal('\x11', Tile(0, 0).Data);
        Assert.Equal(0, Sounds("break"));
    }

    [Fact]
    public void BuildingPaysForAPipeAndACompressorThatThePipePowers()
    {
        Earn();
        // Key 2 picks the pipe, placed at (-1, 2) for 8000 - 7950 = 50; key 3 picks the compressor
        // at (0, 2) for 7950 - 7450 = 500.
        Frames(1, "2");
        Aim(-1, 1);
        Frames(2, "mouse0");
        Assert.Equal("7950", scene.moneytext.text);
        Assert.Equal(1, Sounds("placetile"));
        Frames(1, "3");
        Aim(0, 1);
        Frames(3, "mouse0");
        Assert.Equal("7450", scene.moneytext.text);
        Assert.Equal('\xDC', Tile(-1, 2).Data);
        Assert.Equal('\xEC', Tile(0, 2).Data);
        Transform full = Tile(-1, 2).transform.Find("full");
        Assert.Same(Resources.LoadAll<Sprite>("full")[14], (full.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite);
        Assert.Equal(270, full.eulerAngles.z);
        // At x -32 the window is x -64..-1, so the pipe at (-1, 2) stays loaded while its
        // neighbour (0, 2) is dropped, and the pipe's sprite goes from full 14 to full 16.
        Teleport(-16, 0.95f);
        Teleport(-32, 0.95f);
        Assert.Null(scene.map.getat(0, 2));
        Assert.Same(Resources.LoadAll<Sprite>("full")[16], (full.GetComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite);
    }

    [Fact]
    public void BuildingNeedsMoneyAndAnEmptyTileAndPowerNeedsConnectedPipes()
    {
        Frames(1, "2");
        Aim(0, 1);
        Frames(5, "mouse0");
        Assert.Equal('\0', Tile(0, 2).Data);
        Earn();
        Aim(0, -1);
        Frames(5, "mouse0");
        Assert.Equal('\x11', Tile(0, 0).Data);
        Assert.Equal("8000", scene.moneytext.text);
        Frames(1, "3");
        Aim(1, 1);
        // A lone compressor at (1, 2) reads 0xE0 and the pipe beside it 0xD0; only the pipe at
        // (-1, 2), above the 0xF0 tile at (-1, 1), turns the compressor to 0xEC.
        Frames(1, "mouse0");
        Frames(1, "2");
        Aim(0, 1);
        Frames(5, "mouse0");
        Assert.Equal('\xE0', Tile(1, 2).Data);
        Assert.Equal('\xD0', Tile(0, 2).Data);
        Aim(-1, 1);
        Frames(5, "mouse0");
        Assert.Equal('\xEC', Tile(1, 2).Data);
    }

    [Fact]
    public void TurningStepsTheBitsAndSetsTheDiagAngle()
    {
        landtype tile = Tile(0, 0);
        Transform diag = tile.transform.Find("diag");
        Aim(0, -1);
        // Half the turn bar after 40 frames means about 81 frames per turn: 41 more finish the
        // first, then 81 for each after.
        Frames(40, "mouse1");
        Assert.True(tile.transform.Find("pbarr").gameObject.activeSelf);
        Assert.InRange(Scene.Fill(tile.transform.Find("pbarr").GetComponent(typeof(progress)) as progress), 0.45f, 0.55f);
        int ticks = 41;
        // From 0x11 the low nibble steps 3, 7, B, F, 1, 3, that is bits 2, 6, A, E, 0, 2 with bit
        // 1 kept; 0xA, for example, gives 90 * (0xA >> 2) = 180.
        foreach (char bits in "\x2\x6\xA\xE\x0\x2")
        {
            Frames(ticks, "mouse1");
            ticks = 81;
            Assert.Equal(0x10 | 1 | bits, tile.Data);
            if (bits != 0)
                Assert.Equal(90 * (bits >> 2), diag.eulerAngles.z);
        }
    }
}

public class PlayerTests : Play
{
    [Fact]
    public void OxygenDrainsAwayFromAirWarnsAtEachMarkAndEndsTheGame()
    {
        Teleport(10, 0.95f);
        // 100 frames, about 3.3 s, leave oxygen near 0.8; 420 more bring three warnings and the
        // GameOver scene, while the unused battery stays full.
        Frames(100);
        Assert.InRange(Scene.Fill(scene.ox), 0.78f, 0.81f);
        Frames(420);
        Assert.Equal(3, Sounds("lowoxy"));
        Assert.Equal("GameOver", SceneManager.loadedScene);
        Assert.Equal(1, Scene.Fill(scene.bat));
    }

    [Fact]
    public void APoweredCompressorRefillsOxygenAndEachWarningSoundsOncePerFall()
    {
        Teleport(10, 0.95f);
        Frames(300);
        Assert.Equal(1, Sounds("lowoxy"));
        // A powered compressor beside the player at x 10 refills oxygen to 1 within 80 frames;
        // once it is removed, another 300 frames give one warning again.
        Tile(11, 2).setdata('\xEC');
        Frames(80);
        Assert.Equal(1, Scene.Fill(scene.ox));
        Tile(11, 2).setdata('\0');
        Frames(300);
        Assert.Equal(1, Sounds("lowoxy"));
    }

    [Fact]
    public void TheDrillOpensWithinThreeDigsUnderItAndLetsTheRiderOut()
    {
        Rigidbody2D body = scene.player.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
        // From x 0 "e" does not board; from x 2 it makes the player kinematic, disables its
        // collider and hides the marker.
        Frames(1, "e");
        Assert.False(body.isKinematic);
        Teleport(2, 0.95f);
        Frames(1, "e");
        Assert.True(body.isKinematic);
        Assert.False((scene.player.GetComponent(typeof(Collider2D)) as Collider2D).enabled);
        Assert.False(scene.action.gameObject.activeSelf);
        Frames(20, "mouse0");
        Assert.Equal('\0', Tile(3, 0).Data);
        Assert.Equal('\0', Tile(4, 0).Data);
        Assert.InRange(Scene.Fill(scene.bat), 0.95f, 0.97f);
        float full = Scene.Fill(scene.bat);
        // Thirty frames of 0.01 s are 0.3 s of game time; the 0.02 drop ties the battery's drain
        // to Time.deltaTime, not to the frame count.
        for (int i = 0; i < 30; i++)
            Engine.Frame(0.01f);
        Assert.Equal(full - 0.02f, Scene.Fill(scene.bat), 0.001f);
        Frames(30);
        UnityEngine.Vector3 drill = scene.drill.transform.position;
        Assert.True(drill.y < 2);
        Assert.Equal(drill.x, scene.player.transform.position.x);
        Frames(1, "e");
        Assert.False(body.isKinematic);
        Assert.Equal(drill.x - 1.8f, scene.player.transform.position.x, 0.01f);
    }

    [Fact]
    public void ToolKeysLightTheirIcon()
    {
        foreach (int key in new[] { 2, 3, 1 })
        {
            Frames(1, key.ToString());
            Assert.Equal(new[] { 1 == key, 2 == key, 3 == key }, scene.tools.Select(tool => tool.color.a == 1));
        }
    }

    [Fact]
    public void TheMarkerSitsOnTheNeighbourTheMousePointsAt()
    {
        for (int dx = -1; dx <= 1; dx++)
        {
            for (int dy = -1; dy <= 1; dy++)
            {
                if (dx == 0 && dy == 0)
                    continue;
                // Aiming three units out in each of the eight directions puts the marker on the
                // matching neighbour of the player's tile (0, 1), at (dx, 1 + dy).
                Aim(dx * 3, dy * 3);
                Frames(1);
                Assert.Equal(dx, scene.action.position.x);
                Assert.Equal(1 + dy, scene.action.position.y, 0.001f);
            }
        }
    }

    [Fact]
    public void WLiftsAndAAndDPushSideways()
    {
        plmove walker = scene.player.GetComponent(typeof(plmove)) as plmove;
        Frames(20, "w", "d");
        Frames(1);
        UnityEngine.Vector3 at = scene.player.transform.position;
        Assert.True(at.y > 1.5f && at.x > 0.5f);
        Assert.Equal((int)Math.Round(at.y), walker.y);
        Frames(40, "a");
        Assert.True(scene.player.transform.position.x < at.x - 1);
    }

    [Fact]
    public void TheDrillFreezesWholeFarFromThePlayer()
    {
        Rigidbody2D body = scene.drill.GetComponent(typeof(Rigidbody2D)) as Rigidbody2D;
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, body.constraints);
        Teleport(-30, 0.95f);
        Assert.Equal(RigidbodyConstraints2D.FreezeAll, body.constraints);
    }

    [Fact]
    public void TheBarScalesAndShiftsWithItsValueAndHides()
    {
        scene.ox.show(0.4f);
        Assert.Equal(0.4f, Scene.Fill(scene.ox));
        Assert.Equal(-0.171f, scene.ox.transform.Find("progress").localPosition.x, 0.0001f);
        scene.ox.stop();
        Assert.False(scene.ox.gameObject.activeSelf);
    }
}
