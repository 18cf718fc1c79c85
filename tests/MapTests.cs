/*
 * Drives the Map scene's stage editor through the Game harness, checking tiles as "type@x,y"
 * strings read from Look. The constructor creates a temp folder, makes it the working directory
 * and only then starts the Map scene, because the stage file is written relative to it. Dispose
 * shuts the game down before it restores the old directory and deletes the folder. The editor's
 * private state is read by reflection to check edit and play modes. DataManager.it shows what was
 * saved and loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The Map scene's editor, driven as a user does. The stage file lands beside the working directory
/// ("&lt;dir&gt;\stageData.txt"), so each test works in a fresh temp folder of its own.
/// </summary>
public sealed class MapTests : IDisposable
{
    /// <summary>
    /// The working directory is process-wide, so it is saved here and put back in Dispose.
    /// </summary>
    readonly string cwd = Environment.CurrentDirectory;
    readonly string root = Path.Combine(Path.GetTempPath(), "map-tests-" + Guid.NewGuid().ToString("N"));
    readonly Game game;

    public MapTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "wd"));
        Environment.CurrentDirectory = Path.Combine(root, "wd");
        game = new Game("Map");
    }

    public void Dispose()
    {
        game.Dispose();
        Environment.CurrentDirectory = cwd;
        Directory.Delete(root, true);
    }

    /// <summary>
    /// The editor is a private field of GameManager, read by name.
    /// </summary>
    MapEditor Editor => (MapEditor)typeof(GameManager).GetField("editor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.main.game_manager);

    /// <summary>The tiles the look shows, "type@x,y" in look order.</summary>
    string[] Tiles => Regex.Matches(game.Look, @"tile block_\d+ (\w+) at (\d+) (\d+)").Select(m => $"{m.Groups[1]}@{m.Groups[2]},{m.Groups[3]}").ToArray();

    /// <summary>
    /// Returns null where no tile stands, as after painting blank. Two tiles on one point would
    /// throw.
    /// </summary>
    string Tile(int x, int y) => Tiles.Where(t => t.EndsWith($"@{x},{y}")).Select(t => t.Split('@')[0]).SingleOrDefault();

    /// <summary>
    /// The fresh 3x3 board's tile points, row by row from the top, 137 pixels apart on each axis.
    /// </summary>
    static readonly string[] Night3x3 = { "221,898", "358,898", "495,898", "221,761", "358,761", "495,761", "221,624", "358,624", "495,624" };

    [Fact]
    public void Editor_paints_each_tile_kind_of_the_chosen_side_and_grid_buttons_lay_out_fresh_boards()
    {
        game.Do("wait 1");
        Assert.Equal(Night3x3.Select(p => "N_NORMAL@" + p), Tiles);
        Assert.DoesNotContain("(hidden)", game.Look);
        string[] kinds = { "normal", "left", "right", "up", "down", "up_down", "left_right", "cross", "lock" };
        foreach (var side in new[] { "day", "night" })
        {
            game.Do("click btn_" + side);
            foreach (var kind in kinds)
            {
                // 358,761 is the middle tile of the 3x3 board.
                game.Do("click btn_" + kind, "tap 358 761");
                Assert.Equal((side == "day" ? "D_" : "N_") + kind.ToUpper(), Tile(358, 761));
            }
        }
        game.Do("click btn_blank", "tap 358 761");
        Assert.Null(Tile(358, 761));
        // Painting blank removes the tile, leaving 8 of 9.
        Assert.Equal(8, Tiles.Length);

        // Each grid button lays out rows times columns tiles, all night normal. For example, "45"
        // gives 20.
        var shapes = new[] { ("33", 9), ("34", 12), ("43", 12), ("44", 16), ("45", 20), ("54", 20), ("55", 25) };
        foreach (var (shape, count) in shapes)
        {
            game.Do("click btn_" + shape);
            Assert.Equal(count, Tiles.Length);
            Assert.All(Tiles, t => Assert.StartsWith("N_NORMAL@", t));
        }
        // No stage start fades the editor's board in, so what is laid out and painted stays shown.
        game.Do("click btn_45", "click btn_day", "click btn_cross", "tap 358 761", "wait 1");
        Assert.Equal(20, Tiles.Length);
        Assert.Equal("D_CROSS", Tile(358, 761));
        Assert.DoesNotContain("(hidden)", game.Look);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Stages_switch_by_arrows_and_typing_and_a_saved_made_stage_comes_back_after_a_restart()
    {
        Assert.Contains("text stageText: Stage 1", game.Look);
        // Stage 3 gets a 3x4 board with a day cross top-left and a target of 4.
        game.Do("type stage_inputField 3", "click btn_34", "click btn_day", "click btn_cross", "tap 221 898", "type move_inputField 4");
        Assert.Contains("text targetText: Target : 4", game.Look);
        game.Do("click btn_save", "click btn_make_data");
        var saved = Tiles;
        Assert.Equal(12, saved.Length);
        Assert.Equal("D_CROSS", Tile(221, 898));

        // Unsaved stage 2 shows the default night 3x3 board with target 1.
        game.Do("click btn_stage_left");
        Assert.Contains("text stageText: Stage 2", game.Look);
        Assert.Contains("text targetText: Target : 1", game.Look);
        Assert.Equal(Night3x3.Select(p => "N_NORMAL@" + p), Tiles);
        game.Do("click btn_before");
        Assert.Contains("text stageText: Stage 1", game.Look);

        // The restart reads the saved file: it holds only stage 3, with its 3x4 map type.
        game.Start("Map");
        Assert.Contains("text stageText: Stage 1", game.Look);
        Assert.Equal(new[] { 3 }, DataManager.it.stageDatas.Select(s => s.stageNum));
        Assert.Equal((int)MapType.MAP_34, DataManager.it.stageDatas[0].map_type);
        game.Do("click btn_stage_right", "click btn_next");
        Assert.Contains("text stageText: Stage 3", game.Look);
        Assert.Contains("text targetText: Target : 4", game.Look);
        // The reloaded stage 3 matches the board as painted before saving.
        Assert.Equal(saved, Tiles);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Play_test_flips_tiles_and_a_board_all_day_returns_to_edit_mode_with_the_stage_reloaded()
    {
        // Day corners: a tap in the middle flips it and its four neighbours, so all turns day.
        game.Do("click btn_day", "click btn_normal", "tap 221 898", "tap 495 898", "tap 221 624", "tap 495 624", "click btn_play", "tap 358 761");
        // Pressing play left edit mode, and the tap flipped the middle tile and its four
        // neighbours.
        Assert.False(Editor.edit_mode);
        Assert.All(Tiles, t => Assert.StartsWith("D_NORMAL@", t));
        game.Do("wait 2");
        Assert.True(Editor.edit_mode);
        // The reloaded stage shows the plain night board, because the painted corners were never
        // saved.
        Assert.Equal(Night3x3.Select(p => "N_NORMAL@" + p), Tiles);
        Assert.DoesNotContain("(hidden)", game.Look);

        // Another play-test is not ended by the last one's clear and counts from zero against the
        // target shown: a corner tap flips three tiles and leaves two moves, with no fail.
        game.Do("type move_inputField 3", "click btn_play", "tap 221 898", "wait 2");
        Assert.False(Editor.edit_mode);
        Assert.Equal(new[] { "D_NORMAL", "D_NORMAL", "D_NORMAL" }, new[] { Tile(221, 898), Tile(358, 898), Tile(221, 761) });
        // Only the three tiles the corner tap reached turned day.
        Assert.Equal(6, Tiles.Count(t => t.StartsWith("N_")));
        Assert.Contains("text txt_move_count: 2", game.Look);
        Assert.DoesNotContain("No More Moves!", game.Look);
        // Play-testing records no analytics events.
        Assert.Empty(UnityEngine.Analytics.Analytics.Recorded);

        // The target used up fails as a game does; Play leaves no fail over the editor.
        game.Do("tap 221 898", "wait 2", "tap 221 898", "wait 4");
        Assert.Contains("text txt_failed: No More Moves!", game.Look);
        // Play during a fail returns to edit mode and reloads the stage.
        game.Do("click btn_play");
        Assert.True(Editor.edit_mode);
        Assert.Equal(Night3x3.Select(p => "N_NORMAL@" + p), Tiles);
        Assert.DoesNotContain("No More Moves!", game.Look);
        game.Do("click btn_play");
        // The count shown is 1, the reloaded stage's target, not the 3 typed earlier.
        Assert.Contains("text txt_move_count: 1", game.Look);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Save_inserts_new_stages_in_number_order_replaces_an_existing_one_and_refuses_numbers_below_1()
    {
        // Stage 5 is saved twice, so the second save with target 7 replaces the first.
        foreach (var (stage, target) in new[] { (5, "2"), (2, "3"), (9, "4"), (5, "7") })
            game.Do($"type stage_inputField {stage}", $"type move_inputField {target}", "click btn_save");
        Assert.Equal(new[] { 2, 5, 9 }, DataManager.it.stageDatas.Select(s => s.stageNum));
        Assert.Equal(7, DataManager.it.GetStageData(5).moveCount);

        // From stage 1, left and the typed numbers 0 and -3 all leave Stage 1 shown and save
        // nothing.
        game.Do("type stage_inputField 1", "click btn_stage_left", "type stage_inputField 0", "type stage_inputField -3");
        Assert.Contains("text stageText: Stage 1", game.Look);
        Assert.Equal(new[] { 2, 5, 9 }, DataManager.it.stageDatas.Select(s => s.stageNum));
        Assert.Empty(EngineHost.Errors);
    }
}
