/*
 * Drives the Main scene through the Game harness with text commands such as click, tap, wait, key
 * and swipe, then checks the text Look returns, the state fields on MainManager and the stored
 * PlayerPrefs. The helpers read Look into a board keyed by row and column. The Ways table predicts
 * which tiles a tap should flip, and SoundManager's private audio sources are reached by
 * reflection. Kept writes prefs and then restarts, so the scene reads them as saved progress at
 * startup. Play finds a stage's page and slot from its number, so most tests start with Kept, then
 * ToSelect, then Play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Main scene's screens and rules, driven as a player drives the example.</summary>
public class MainSceneTests
{
    /// <summary>
    /// Looks the field up on the runtime type, public or not, and casts its value. A wrong name
    /// makes GetField return null, so GetValue throws a NullReferenceException.
    /// </summary>
    static T F<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);

    /// <summary>A game started once more after these prefs were kept, as on a device that played before.</summary>
    static Game Kept(int clear_stage)
    {
        var g = new Game();
        // These writes come after the first Start so they land in this game's own prefs folder.
        // The second Start keeps that folder and reads them as stored progress.
        PlayerPrefs.SetInt("INTRO", 1);
        PlayerPrefs.SetInt("CLEAR_STAGE", clear_stage);
        g.Start();
        return g;
    }

    /// <summary>
    /// Look is read once, so every part is checked against the same snapshot.
    /// </summary>
    static void Has(Game g, params string[] parts) { string look = g.Look; foreach (var p in parts) Assert.Contains(p, look); }
    static void Hasnt(Game g, params string[] parts) { string look = g.Look; foreach (var p in parts) Assert.DoesNotContain(p, look); }
    static void Is(Game g, CurrentState state) => Assert.Equal(state, g.main.state);

    /// <summary>
    /// The first wait lets the title come up, and the last lets stage select finish opening.
    /// </summary>
    static void ToSelect(Game g) => g.Do("wait 3", "click btn_start", "wait 3");

    /// <summary>From stage select: turns to stage n's page and starts it.</summary>
    static void Play(Game g, int n)
    {
        // A page holds nine stages, so stage n sits on page (n-1)/9 in slot (n-1)%9+1. For
        // example, stage 63 is page 6, slot 9, and stage 10 is page 1, slot 1. The loop below
        // turns one page at a time, back or forward, until the page matches.
        var sm = g.main.stage_manager;
        while (sm.current_page_num != (n - 1) / 9) g.Do(sm.current_page_num > (n - 1) / 9 ? "click btn_before" : "click btn_after", "wait 0.5");
        // Do drops null results, so an empty string means the click found an enabled stage button.
        // A locked stage answers "no button stage_obj".
        Assert.Empty(g.Do("click stage_obj " + ((n - 1) % 9 + 1), "wait 4"));
        Has(g, "text txt_stage: STAGE " + n);
    }

    static void PauseToSelect(Game g)
    {
        g.Do("click btn_pause", "click btn_pause_stage", "wait 3");
        Is(g, CurrentState.SELECT);
    }

    /// <summary>Each tile Look shows, by (row, column): its type and the point to tap it.</summary>
    static Dictionary<(int, int), (string type, string at)> Tiles(Game g) =>
        Regex.Matches(g.Look, @"tile block_(\d+) (\w+) at (\d+ \d+)").ToDictionary(
            m => ((int.Parse(m.Groups[1].Value) - 1) / 5, (int.Parse(m.Groups[1].Value) - 1) % 5), m => (m.Groups[2].Value, m.Groups[3].Value));

    /// <summary>The music, effect and voice sources SoundManager plays through.</summary>
    static AudioSource[] Sources()
    {
        // Reads the three private static fields by name. The next line checks that all three hang
        // on the single SoundManager object.
        var sources = new[] { "_audioBGM", "_audioSFX", "_audioVoice" }.Select(n => (AudioSource)typeof(SoundManager).GetField(n, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).ToArray();
        Assert.All(sources, a => Assert.Equal("(Singleton)SoundManager", a.gameObject.name));
        return sources;
    }

    /// <summary>
    /// Every source must carry the same volume, so muting is checked for music, effects and voice
    /// at once.
    /// </summary>
    static void Volume(float v) => Assert.All(Sources(), a => Assert.Equal(v, a.volume));

    /// <summary>
    /// Gathers the one-shot clips played on all three sources and keeps only those named block_.
    /// </summary>
    static List<string> BlockSounds() => Sources().SelectMany(a => a.oneShots).Select(c => c.name).Where(n => n.StartsWith("block_")).ToList();

    /// <summary>
    /// Muted is read off the sound button: its sprite equals the owner's img_sounds[0].
    /// </summary>
    static bool Muted(object owner) => F<Button>(owner, "btn_sound").GetComponent<Image>().sprite == F<Sprite[]>(owner, "img_sounds")[0];

    // The ways each kind reaches from the tapped tile: plain one step, the others up to the board's edge.
    static readonly Dictionary<string, string> Ways = new Dictionary<string, string>
    {
        ["NORMAL"] = "LRUD", ["LEFT"] = "L", ["RIGHT"] = "R", ["UP"] = "U", ["DOWN"] = "D", ["UP_DOWN"] = "UD", ["LEFT_RIGHT"] = "LR", ["CROSS"] = "LRUD", ["LOCK"] = "",
    };

    /// <summary>Taps (r, c) and checks that exactly the tapped tile and what its kind reaches on the board flipped.</summary>
    static string Tap(Game g, int r, int c)
    {
        // Tiles numbers blocks from 1, row by row across five columns, so block_7 is (1,1).
        var before = Tiles(g);
        // A type looks like "D_NORMAL". Substring(2) drops the side prefix, and type[0] is the
        // side letter compared further down.
        string kind = before[(r, c)].type.Substring(2);
        // The tapped tile always flips, so a LOCK with no ways flips only itself.
        var flips = new HashSet<(int, int)> { (r, c) };
        // NORMAL reaches one step, while the other kinds reach up to four, which crosses a
        // five-wide board from any tile. Points off the board fail ContainsKey and are skipped.
        // For example, UP at (3,2) adds (2,2), (1,2) and (0,2).
        foreach (char w in Ways[kind])
            for (int i = 1; i <= (kind == "NORMAL" ? 1 : 4); i++)
            {
                var p = (r + i * (w == 'U' ? -1 : w == 'D' ? 1 : 0), c + i * (w == 'L' ? -1 : w == 'R' ? 1 : 0));
                if (before.ContainsKey(p)) flips.Add(p);
            }
        g.Do("tap " + before[(r, c)].at, "wait 1.5");
        var after = Tiles(g);
        foreach (var p in before.Keys)
            Assert.True(flips.Contains(p) == (before[p].type[0] != after[p].type[0]), $"{kind} at {r},{c}: tile {p}");
        return kind;
    }

    [Fact]
    public void Sound_on_the_title_and_in_pause_mutes_music_and_effects_together_and_is_remembered()
    {
        using var g = new Game();
        g.Do("wait 3");
        Volume(1f);
        Assert.False(Muted(g.main.title_manager));
        g.Do("click btn_sound");
        Volume(0f);
        Assert.True(Muted(g.main.title_manager));

        // With INTRO set, the start button leads to stage select instead of the intro.
        PlayerPrefs.SetInt("INTRO", 1);
        g.Start();
        g.Do("wait 3");
        Volume(0f);
        Assert.True(Muted(g.main.title_manager));
        ToSelect(g);
        Play(g, 1);
        g.Do("click btn_pause");
        Assert.True(Muted(g.main.pause_manager));
        g.Do("click btn_sound");
        Volume(1f);
        Assert.False(Muted(g.main.pause_manager));
        // Unmuting from pause stores 0 under MuteBGM, so the choice outlives a restart.
        Assert.Equal(0, PlayerPrefs.GetInt("MuteBGM"));
    }

    [Fact]
    public void Credits_open_and_close_and_the_back_key_toggles_the_quit_prompt()
    {
        using var g = new Game();
        g.Do("wait 3", "click btn_credit");
        Has(g, "button btn_credit_close");
        g.Do("click btn_credit_close");
        Hasnt(g, "btn_credit_close");
        // Escape first closes the credits without opening the quit prompt. The next escape opens
        // the prompt, and the one after closes it.
        g.Do("click btn_credit", "key escape");
        Hasnt(g, "btn_credit_close", "txt_quit");
        g.Do("key escape");
        Has(g, "text txt_quit: QUIT GAME?");
        g.Do("key escape");
        Hasnt(g, "txt_quit");
        Has(g, "button btn_start");
    }

    [Fact]
    public void First_start_plays_the_intro_then_stage_1_whose_clear_is_kept_and_later_starts_open_stage_select()
    {
        using var g = new Game();
        g.Do("wait 3", "click btn_start", "wait 6");
        Has(g, "text txt_intros: There was a little girl who liked to travel.");
        g.Do("wait 13");
        Is(g, CurrentState.PLAY);
        Has(g, "text txt_stage: STAGE 1", "text txt_ment: Touch this tile");
        var gm = g.main.game_manager;
        // The tutorial hand must sit exactly on block 24's position.
        Assert.Equal(gm.GetBlock(24).transform.position, F<Component>(gm, "tutorial_touch").transform.position);

        Assert.Equal("NORMAL", Tap(g, 2, 2));
        g.Do("wait 2");
        Is(g, CurrentState.CLEAR);
        Has(g, "anim end_effect: clear_3x3");
        // The clear is stored at once and unlocks stage 2's button in the list.
        Assert.Equal(1, PlayerPrefs.GetInt("CLEAR_STAGE"));
        Assert.True(g.main.stage_manager.stage_item_list[0].img_clear.enabled);
        Assert.True(g.main.stage_manager.stage_item_list[1].button.enabled);
        // Escape on the clear screen neither leaves it nor hides its menu.
        g.Do("key escape");
        Is(g, CurrentState.CLEAR);
        Has(g, "button btn_result_replay", "button btn_result_stage");
        g.Do("click btn_result_next", "wait 3");
        Has(g, "text txt_stage: STAGE 2");

        // The restart keeps the prefs, so with stage 1 cleared the intro is skipped. Stage 2 shows
        // a preview and stage 3 stays locked.
        g.Start();
        ToSelect(g);
        Hasnt(g, "txt_intros");
        foreach (var s in new[] { "button stage_obj [1, img_clear,", "button stage_obj [2, preview", "locked stage_obj [3," }) Assert.Contains(s, g.Look);
    }

    [Fact]
    public void Stage_select_turns_10_pages_within_bounds_opens_only_unlocked_stages_and_goes_back_to_the_title()
    {
        using var g = Kept(0);
        ToSelect(g);
        var sm = g.main.stage_manager;
        Assert.Equal(90, sm.stage_item_list.Count);
        Has(g, "text txt_chapter_num: 1");
        Hasnt(g, "btn_before");
        Has(g, "button stage_obj [1, preview ...../.DND./.NNN./.DND./.....]", "locked stage_obj [2, dimmed,");
        // The locked stage has no clickable button. Pressing its button object directly still
        // leaves the game in SELECT after a wait.
        Assert.Equal("no button stage_obj", g.Do("click stage_obj 2"));
        sm.stage_item_list[1].button.Press();
        g.Do("wait 1");
        Is(g, CurrentState.SELECT);

        // A right swipe on the first page stays on page 0, and a left swipe on the last page stays
        // on page 9.
        g.Do("swipe right", "wait 0.5");
        Assert.Equal(0, sm.current_page_num);
        g.Do("click btn_after", "wait 0.5");
        Has(g, "text txt_chapter_num: 2", "locked stage_obj [10,");
        g.Do("swipe right", "wait 0.5");
        Has(g, "text txt_chapter_num: 1");
        for (int i = 0; i < 9; i++) g.Do("swipe left", "wait 0.5");
        Has(g, "text txt_chapter_num: 10", "locked stage_obj [90,");
        Hasnt(g, "btn_after");
        g.Do("swipe left", "wait 0.5");
        Assert.Equal(9, sm.current_page_num);

        g.Do("key escape", "wait 3");
        Is(g, CurrentState.TITLE);
        g.Do("click btn_start", "wait 3", "click btn_down", "wait 3");
        Is(g, CurrentState.TITLE);
        Has(g, "button btn_start");

        // A clear that moves the kept progress on to page 2 opens it with both arrows.
        PlayerPrefs.SetInt("CLEAR_STAGE", 8);
        g.Start();
        ToSelect(g);
        // Stage 9 is the last slot of page 1. Clearing it moves the kept progress to 9, so stage
        // select opens on stage 10's page.
        Play(g, 9);
        Tap(g, 1, 2);
        Tap(g, 4, 3);
        g.Do("wait 4", "click btn_result_stage", "wait 3");
        Has(g, "text txt_chapter_num: 2", "button btn_before", "button btn_after");
    }

    [Fact]
    public void Out_of_moves_fails_and_all_day_clears_each_with_its_menu()
    {
        using var g = Kept(1);
        ToSelect(g);
        Play(g, 2);
        var start = Tiles(g);
        // Stage 2 gives one move, and this tap spends it without clearing the board.
        Tap(g, 1, 1);
        g.Do("wait 2");
        Is(g, CurrentState.FAILED);
        Has(g, "text txt_failed: No More Moves!", "text txt_move_count: 0");
        g.Do("key escape");
        Is(g, CurrentState.FAILED);
        Hasnt(g, "btn_pause_replay");

        g.Do("click btn_replay", "wait 3");
        Is(g, CurrentState.PLAY);
        // Replay restores the starting board and the single move.
        Assert.Equal(start, Tiles(g));
        Has(g, "text txt_move_count: 1");
        Tap(g, 2, 2);
        g.Do("wait 2");
        Is(g, CurrentState.CLEAR);
        Assert.Equal(2, PlayerPrefs.GetInt("CLEAR_STAGE"));
        g.Do("click btn_result_replay", "wait 3");
        Assert.Equal(start, Tiles(g));
        // Both replays, from the fail and from the clear, are counted.
        Assert.Equal(2, g.main.continue_count);
        Tap(g, 2, 2);
        g.Do("wait 2", "click btn_result_stage", "wait 3");
        Is(g, CurrentState.SELECT);
        Has(g, "button stage_obj [2, img_clear,");
    }

    [Fact]
    public void Pause_by_button_or_back_key_closes_replays_opens_the_shop_and_stage_select()
    {
        using var g = Kept(0);
        ToSelect(g);
        Play(g, 1);
        g.Do("click btn_pause", "click btn_close");
        Hasnt(g, "btn_pause_replay");
        g.Do("key escape");
        Has(g, "button btn_pause_replay");
        g.Do("key escape");
        Hasnt(g, "btn_pause_replay");

        g.Do("key escape", "click btn_pause_replay", "wait 3");
        Is(g, CurrentState.PLAY);
        // A replay from pause is stored under CONTINUE_COUNT, which the restart at the end reads
        // back.
        Assert.Equal(1, PlayerPrefs.GetInt("CONTINUE_COUNT"));
        g.Do("click btn_pause", "click btn_pause_shop");
        Is(g, CurrentState.SHOP);
        Has(g, "button item_ad");
        g.Do("key escape");
        Is(g, CurrentState.PLAY);
        Hasnt(g, "item_ad");
        PauseToSelect(g);

        g.Start();
        Assert.Equal(1, g.main.continue_count);
    }

    [Fact]
    public void Tutorial_hint_points_at_tile_25_on_stage_10_and_24_on_stage_19()
    {
        // Progress 18 opens every stage up to 19.
        using var g = Kept(18);
        ToSelect(g);
        var gm = g.main.game_manager;
        foreach (var (stage, tile) in new[] { (10, 25), (19, 24) })
        {
            Play(g, stage);
            Has(g, "text txt_ment: Touch this tile");
            Assert.Equal(gm.GetBlock(tile).transform.position, F<Component>(gm, "tutorial_touch").transform.position);
            PauseToSelect(g);
        }
    }

    [Fact]
    public void Each_tile_kind_flips_its_reach_up_to_the_board_edge_moves_count_down_and_sounds_never_repeat()
    {
        // Progress 89 opens all 90 stages.
        using var g = Kept(89);
        ToSelect(g);
        Play(g, 63);
        Assert.Equal("NORMAL", Tap(g, 4, 4));
        // The turn's end plays the tile's idle once; the idle's own end starts nothing more.
        var art = F<SkeletonGraphic>(g.main.game_manager.block_list[24], "_animation");
        // If a new animation were queued, the track entry would change within the wait. Its
        // staying the same shows the idle started nothing more.
        var idle = art.AnimationState.GetCurrent(0);
        g.Do("wait 0.5");
        Assert.Same(idle, art.AnimationState.GetCurrent(0));
        Assert.Matches("^(day|night)_idle_25$", idle.Animation.Name);
        // (0,4) is block 5, whose kind is LOCK.
        Assert.Equal("LOCK", Tap(g, 0, 4));
        PauseToSelect(g);

        Play(g, 69);
        // The count taken before the taps keeps earlier sounds out of the seven checked.
        int sounds = BlockSounds().Count;
        var kinds = new List<string>();
        foreach (var (r, c) in new[] { (4, 1), (0, 3), (3, 4), (2, 4), (4, 0), (1, 1), (2, 2) })
        {
            kinds.Add(Tap(g, r, c));
            // The counter starts at 7 and drops by one with each tap.
            Has(g, "text txt_move_count: " + (7 - kinds.Count));
        }
        Assert.Equal(new[] { "LEFT", "RIGHT", "UP", "DOWN", "UP_DOWN", "LEFT_RIGHT", "CROSS" }, kinds);
        var played = BlockSounds().Skip(sounds).ToList();
        Assert.Equal(7, played.Count);
        // Each sound is compared with the next one, so no two taps in a row play the same clip.
        Assert.All(played.Zip(played.Skip(1)), p => Assert.NotEqual(p.First, p.Second));

        g.Do("wait 2");
        Has(g, "text txt_failed: No More Moves!");
        PauseToSelect(g);
    }

    [Fact]
    public void Clearing_stage_90_plays_the_ending_then_the_title()
    {
        using var g = Kept(89);
        ToSelect(g);
        Play(g, 90);
        // These seven taps clear stage 90.
        foreach (var (r, c) in new[] { (3, 1), (2, 2), (3, 3), (1, 0), (2, 3), (3, 2), (1, 2) }) Tap(g, r, c);
        g.Do("wait 6");
        Has(g, "text txt_endings: The little girl delighted and went on a trip.", "text txt_endings: Thank you for helping the girl travel.");
        Assert.Equal(90, PlayerPrefs.GetInt("CLEAR_STAGE"));
        g.Do("wait 15");
        Is(g, CurrentState.TITLE);
        Has(g, "button btn_start");
    }

    [Fact]
    public void Texts_are_in_the_machine_language()
    {
        // The old value is restored in the finally block. A null there removes the variable, as
        // before.
        string before = Environment.GetEnvironmentVariable("LC_ALL");
        try
        {
            Environment.SetEnvironmentVariable("LC_ALL", "ko_KR.UTF-8");
            // The game starts after the locale is set, so the scene picks its language from it.
            using var g = new Game();
            g.Do("wait 3", "key escape");
            Has(g, "text txt_quit: 게임 종료?");
            g.Do("key escape", "click btn_start", "wait 6");
            Has(g, "text txt_intros: 여행을 좋아하는 어린 소녀가 있었어요.");
            g.Do("wait 13");
            Has(g, "text txt_ment: 이 타일을 터치하세요");
        }
        finally { Environment.SetEnvironmentVariable("LC_ALL", before); }
    }
}
