using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The calls other code makes, on small objects built here.</summary>
public class CallsTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each test its own folder, so a PlayerPrefs.json written by one
    /// test is not read by another.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "calls-tests-" + Guid.NewGuid().ToString("N"));

    public CallsTests()
    {
        EngineHost.Reset();
        EngineHost.SceneName = "Main"; // a Map scene test may have left it
        // PlayerPrefs compares the path it loaded from with the current file path on each access,
        // so this assignment alone makes it drop an earlier test's values and read or start the
        // file in this folder.
        Application.persistentDataPath = dir;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>
    /// Looks the field up on the object's own runtime type, public or not; a private field declared
    /// only on a base class is not found, and a wrong name makes GetField return null, so SetValue
    /// throws.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>
    /// The new GameObject gets its Transform and is registered with the host before AddComponent
    /// adds any required components and, since the object is active, hands the new one to
    /// EngineHost.AwakeComponent.
    /// </summary>
    static T Make<T>(string name = "obj") where T : Component => new GameObject(name).AddComponent<T>();

    [Fact]
    public void DataManager_reads_the_90_stages_looks_them_up_and_keeps_the_Map_file()
    {
        DataManager dm = DataManager.it;
        Assert.True(dm.LoadStageData());
        // The loaded list must hold stage numbers 1 to 90 in order, so GetStageIndex gives the
        // list position: stage 90 is at 89, and a number not in the list gives -1.
        Assert.Equal(Enumerable.Range(1, 90), dm.stageDatas.Select(s => s.stageNum));
        Assert.Equal(89, dm.GetStageIndex(90));
        Assert.Equal(-1, dm.GetStageIndex(91));
        Assert.Same(dm.stageDatas[4], dm.GetStageData(5));
        Assert.Equal(90, dm.GetLastStageNum());

        // Null entries are skipped by the look-ups; a null or missing last entry gives 1.
        dm.stageDatas = new List<StageData> { null, dm.stageDatas[6], null };
        // The result 1 is the position in the list, so the null entries are passed over in the
        // search but still counted.
        Assert.Equal(1, dm.GetStageIndex(7));
        Assert.Equal(7, dm.GetStageData(7).stageNum);
        Assert.Equal(1, dm.GetLastStageNum());
        dm.stageDatas.Clear();
        Assert.Equal(1, dm.GetLastStageNum());

        // In Map the list goes to "<working dir>\stageData.txt" (a file beside the folder on Linux).
        string cwd = Environment.CurrentDirectory, work = Path.Combine(dir, "work");
        Directory.CreateDirectory(work);
        try
        {
            Environment.CurrentDirectory = work;
            EngineHost.SceneName = "Map";
            // The fresh work folder has no stage file yet, so loading in Map reports failure.
            Assert.False(dm.LoadStageData());
            dm.stageDatas = new List<StageData> { new StageData { stageNum = 91, moveCount = 3, map_type = 2, data = "1,11," } };
            dm.SaveStageData();
            Assert.True(File.Exists(Path.Combine(dir, "work\\stageData.txt")));
            // Clearing the list first proves that the next load rebuilds it from the file just
            // written, not from memory.
            dm.stageDatas = null;
            Assert.True(dm.LoadStageData());
            StageData got = Assert.Single(dm.stageDatas);
            Assert.Equal((91, 3, 2, "1,11,"), (got.stageNum, got.moveCount, got.map_type, got.data));
        }
        finally
        {
            EngineHost.SceneName = "Main";
            Environment.CurrentDirectory = cwd;
        }
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_board_becomes_text_with_a_comma_after_each_value_and_back()
    {
        // These three types map to 3, 0 and 18, the values in the expected text, in list order.
        var blocks = new List<Block>();
        foreach (BlockType t in new[] { BlockType.D_RIGHT, BlockType.NONE, BlockType.N_CROSS })
        {
            Block b = Make<Block>();
            b.type = t;
            blocks.Add(b);
        }
        blocks.Insert(1, null); // a missing block is left out
        DataManager dm = DataManager.it;
        // The null entry adds nothing, so the four-entry list yields three values: "3,0,18,".
        string text = dm.MakeStageData(blocks);
        Assert.Equal("3,0,18,", text);
        Assert.Equal(new[] { 3, 0, 18 }, dm.LoadStageData(text));
        Assert.Equal(new[] { 3, 0 }, dm.LoadStageData("3,0,18")); // without the last comma the last value is lost
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void SoundManager_plays_music_effects_and_voice_by_name_and_pauses_stops_and_mutes_them()
    {
        SoundManager sm = SoundManager.it;
        // The three sources are private static fields, so they are read by reflection with no
        // instance.
        AudioSource Src(string f) => (AudioSource)typeof(SoundManager).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        AudioSource bgm = Src("_audioBGM"), sfx = Src("_audioSFX"), voice = Src("_audioVoice");
        Assert.Equal("(Singleton)SoundManager", sm.gameObject.name);
        // A distinct count of 3 means three separate AudioSource components, all on the
        // singleton's own object.
        Assert.Equal(3, new[] { bgm, sfx, voice }.Where(s => s.gameObject == sm.gameObject).Distinct().Count());

        // The title track restarts when called again; the in-game one keeps a track already set.
        sm.InTitleBGM();
        Assert.Equal(("bgm_title", true, true), (bgm.clip.name, bgm.loop, bgm.isPlaying));
        sm.PauseBGM();
        sm.InTitleBGM();
        Assert.True(bgm.isPlaying);
        sm.InGameBGM();
        Assert.Equal(("bgm_ingame", true, true), (bgm.clip.name, bgm.loop, bgm.isPlaying));
        sm.PauseBGM();
        sm.InGameBGM();
        Assert.False(bgm.isPlaying);
        sm.ResumeBGM();
        Assert.True(bgm.isPlaying);
        // The winner, failed and ending tracks each replace the clip and play once, with loop off.
        foreach (var (call, clip) in new (Action, string)[] { (sm.WinnerBGM, "bgm_winner"), (sm.FailedBGM, "bgm_failed"), (sm.EndingBGM, "bgm_title_endless") })
        {
            call();
            Assert.Equal((clip, false, true), (bgm.clip.name, bgm.loop, bgm.isPlaying));
        }

        // StopBGM drops the clip of a playing track; a paused one only with forceStop.
        sm.PauseBGM();
        sm.StopBGM();
        Assert.NotNull(bgm.clip);
        sm.StopBGM(true);
        Assert.Null(bgm.clip);
        // Starting the title track again gives a playing source, which a plain StopBGM then
        // clears.
        sm.InTitleBGM();
        sm.StopBGM();
        Assert.Equal((null, false), (bgm.clip, bgm.isPlaying));

        sm.PlaySFX("sfx_button_common");
        // A name with no clip adds no one-shot, so exactly one entry remains and the clip slot
        // stays empty.
        sm.PlaySFX("no_such_clip");
        Assert.Equal("sfx_button_common", Assert.Single(sfx.oneShots).name);
        Assert.Null(sfx.clip);
        // With the loop flag, the effect goes into the clip slot and plays on repeat instead of as
        // a one-shot.
        sm.PlaySFX("sfx_magictouch_loop", true);
        Assert.Equal(("sfx_magictouch_loop", true, true), (sfx.clip.name, sfx.loop, sfx.isPlaying));

        AudioClip line = Resources.Load<AudioClip>("sounds/sfx_pause");
        // VOICES is static and shared by every test, so the clip is removed in finally whether or
        // not the asserts pass.
        SoundManager.VOICES.Add(line);
        try
        {
            sm.PlayVoice("sfx_pause");
            Assert.Same(line, Assert.Single(voice.oneShots));
            sm.PlayVoice("sfx_pause", true);
            Assert.Equal((line, true, true), (voice.clip, voice.loop, voice.isPlaying));
        }
        finally { SoundManager.VOICES.Remove(line); }

        // Both the effects and the voice source hold a looping clip from above, so pausing and
        // resuming can be checked on both.
        sm.PauseAllSFX();
        Assert.False(sfx.isPlaying || voice.isPlaying);
        sm.ResumeAllSFX();
        Assert.True(sfx.isPlaying && voice.isPlaying);
        sm.StopSFX();
        Assert.Equal((null, false), (sfx.clip, sfx.isPlaying));

        // Music reads 0 after each of the three calls, while effects and voice both drop to 0 only
        // for (false, true).
        sm.SetMuteState(true, true);
        Assert.Equal((0f, 1f, 1f), (bgm.volume, sfx.volume, voice.volume));
        sm.SetMuteState(false, true);
        Assert.Equal((0f, 0f, 0f), (bgm.volume, sfx.volume, voice.volume));
        sm.SetMuteState(false, false);
        Assert.Equal((0f, 1f, 1f), (bgm.volume, sfx.volume, voice.volume));

        // SetVolumeBGM changes the playing sources, and nothing while music is muted.
        sm.SetMuteState(true, false);
        sm.InGameBGM();
        sm.SetVolumeBGM(0.5f);
        Assert.Equal((0.5f, 1f), (bgm.volume, sfx.volume));
        // Writing MuteBGM to PlayerPrefs alone, with no SetMuteState call, makes the next
        // SetVolumeBGM leave the music at 0.5, so the mute flag is read from PlayerPrefs.
        PlayerPrefs.SetInt("MuteBGM", 1);
        sm.SetVolumeBGM(0.2f);
        Assert.Equal(0.5f, bgm.volume);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Rotate_turns_about_Y_at_100_degrees_a_second_at_any_frame_rate()
    {
        Rotate r = Make<Rotate>();
        r.transform.eulerAngles = new Vector3(0f, 10f, 0f);
        // The default step is saved so that the finally block can restore it for later tests.
        float step = EngineHost.DeltaTime;
        try
        {
            // One second at the default step turns the object 100 degrees, from 10 to 110, checked
            // to one decimal place.
            EngineHost.Run(1f);
            Assert.Equal(110f, r.transform.eulerAngles.y, 1);
            EngineHost.DeltaTime = 1f / 20f;
            // One second at 20 frames a second must add the same 100 degrees, giving 210; the
            // getter keeps angles in 0 to 360, so this does not read as -150.
            EngineHost.Run(1f);
            Assert.Equal(210f, r.transform.eulerAngles.y, 1);
        }
        finally { EngineHost.DeltaTime = step; }
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ReporterGUI_shows_on_each_GUI_pass_the_log_lines_written_since_the_last()
    {
        Reporter reporter = Make<Reporter>("Reporter");
        reporter.gameObject.AddComponent<ReporterGUI>();
        Debug.Log("one");
        Debug.LogWarning("two");
        // One frame includes a GUI pass, which shows both lines logged before it; the warning gets
        // a "Warning: " prefix and the plain log none.
        EngineHost.Frame();
        Assert.Equal(new[] { "one", "Warning: two" }, reporter.Shown);
        // A second frame with nothing new logged shows an empty list, so lines are not carried
        // over to later passes.
        EngineHost.Frame();
        Assert.Empty(reporter.Shown);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Spine_helpers_find_an_animation_by_exact_name_and_read_its_duration()
    {
        var asset = new SkeletonDataAsset();
        var anims = asset.GetSkeletonData(true).Animations;
        // Two animations share the name "idle"; the expected 2 seconds shows that the first one
        // added is used.
        anims.Add(new Spine.Animation("idle", 2f));
        anims.Add(new Spine.Animation("run", 0.5f));
        anims.Add(new Spine.Animation("idle", 9f));
        SkeletonAnimation sk = Make<SkeletonAnimation>();
        sk.skeletonDataAsset = asset;
        SkeletonGraphic ui = Make<SkeletonGraphic>();
        ui.skeletonDataAsset = asset;

        Assert.True(sk.HasAnimationName("run"));
        // Matching is case sensitive, and an unknown name gives a duration of 0 rather than an
        // error.
        Assert.False(sk.HasAnimationName("Run"));
        Assert.Equal(2f, sk.GetAnimationDuration("idle"));
        Assert.Equal(0f, sk.GetAnimationDuration("walk"));
        Assert.Equal(0.5f, ui.GetGraphicAnimationDuration("run"));
        Assert.Equal(0f, ui.GetGraphicAnimationDuration("walk"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ShopItem_shows_the_amount_and_the_dollar_cost()
    {
        ShopItem item = Make<ShopItem>();
        Text amount = Make<Text>(), cost = Make<Text>();
        Set(item, "txt_amount", amount);
        Set(item, "txt_cost", cost);
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // The invariant culture fixes the decimal point, so 1.99 prints as "1.99" whatever the
            // machine's locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            item.SetAmount(30, 1.99f);
            Assert.Equal(("x30", "1.99 $"), (amount.text, cost.text));
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ButtonItem_hides_its_images_at_once_and_fades_them_in_and_out_over_half_a_second()
    {
        ButtonItem item = Make<ButtonItem>();
        Image[] images = { Make<Image>(), Make<Image>() };
        Set(item, "images", images);

        // ResetFade hides the images without waiting: both alphas are 0 before any frame runs.
        item.ResetFade();
        Assert.All(images, i => Assert.Equal(0f, i.color.a));
        item.ShowFade();
        EngineHost.Run(0.25f);
        // A quarter second into the half-second fade the alpha is between the ends, so the change
        // is gradual.
        Assert.All(images, i => Assert.InRange(i.color.a, 0.1f, 0.9f));
        EngineHost.Run(0.3f);
        // After 0.55 seconds in all, the alpha is exactly 1, so the fade ends on its target value
        // rather than near it.
        Assert.All(images, i => Assert.Equal(1f, i.color.a));
        item.HideFade();
        EngineHost.Run(0.55f);
        // HideFade takes the images from 1 back to exactly 0 in the same time.
        Assert.All(images, i => Assert.Equal(0f, i.color.a));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void PreviewItem_shows_the_day_or_night_block_and_the_arrow_of_each_type()
    {
        Sprite day = new Sprite(), night = new Sprite();
        // Six arrow sprites: slots 0 to 2 for day types and 3 to 5 for night ones.
        Sprite[] arrows = Enumerable.Range(0, 6).Select(_ => new Sprite()).ToArray();
        PreviewItem item = null;
        (Image, Image) Show(BlockType type)
        {
            // Each call builds a fresh item with its own images, so no state carries over between
            // cases.
            item = Make<PreviewItem>();
            Image block = Make<Image>(), arrow = Make<Image>();
            foreach (var (f, v) in new (string, object)[] { ("block_img", block), ("arrow_img", arrow), ("day_sprite", day), ("night_sprite", night), ("_arrow_sprites", arrows) })
                Set(item, f, v);
            item.SetImage(type);
            return (block, arrow);
        }
        // day type: arrow slot (-1 none; the night type is +10 and uses slot +3), x scale, z turn
        var cases = new (BlockType, int, float, float)[]
        {
            (BlockType.D_NORMAL, -1, 1, 0), (BlockType.D_LEFT, 0, -1, 0), (BlockType.D_RIGHT, 0, 1, 0), (BlockType.D_UP, 0, 1, 90),
            (BlockType.D_DOWN, 0, 1, 270), (BlockType.D_UP_DOWN, 1, 1, 90), (BlockType.D_LEFT_RIGHT, 1, 1, 0), (BlockType.D_CROSS, 2, 1, 0),
        };
        // For example, D_UP uses arrow slot 0 turned 90 degrees, and its night form D_UP + 10 uses
        // slot 3 with the same turn; D_LEFT shows slot 0, the D_RIGHT sprite, mirrored by an x
        // scale of -1.
        foreach (var (type, slot, scale, turn) in cases)
            foreach (bool isDay in new[] { true, false })
            {
                var (block, arrow) = Show(isDay ? type : type + 10);
                Assert.Same(isDay ? day : night, block.sprite);
                Assert.True(block.enabled);
                Assert.Equal(slot >= 0, arrow.enabled);
                if (slot >= 0) Assert.Same(arrows[isDay ? slot : slot + 3], arrow.sprite);
                // Rounding absorbs the float error of the Euler round trip through Quaternion, so
                // a 90-degree turn compares as 90.
                Assert.Equal((scale, turn), (arrow.transform.localScale.x, MathF.Round(arrow.transform.localEulerAngles.z)));
            }
        // For the lock types only the block sprite is checked.
        Assert.Same(day, Show(BlockType.D_LOCK).Item1.sprite);
        Assert.Same(night, Show(BlockType.N_LOCK).Item1.sprite);
        var (none, mark) = Show(BlockType.NONE);
        // NONE hides both the block and the arrow.
        Assert.False(none.enabled || mark.enabled);
        // A reused cell keeps nothing of its last type: the block shows again, the arrow turns back.
        item.SetImage(BlockType.N_UP);
        // item is still the NONE cell from the last Show call, so these calls reuse a cell with
        // both images hidden; N_UP leaves a 90-degree turn for N_RIGHT to undo.
        item.SetImage(BlockType.N_RIGHT);
        Assert.True(none.enabled && mark.enabled);
        Assert.Equal(0f, MathF.Round(mark.transform.localEulerAngles.z));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void CreateSingleton_reuses_an_active_one_in_the_scene_and_else_makes_a_named_object()
    {
        ShopItem there = Make<ShopItem>("there");
        // An active ShopItem already in the scene is returned as it is.
        Assert.Same(there, Common.CreateSingleton<ShopItem>("(Singleton)ShopItem"));

        there.gameObject.SetActive(false);
        // Once its object is inactive, the old one is not reused, and a new object named by the
        // argument is made.
        ShopItem made = Common.CreateSingleton<ShopItem>("(Singleton)ShopItem");
        Assert.NotSame(there, made);
        Assert.Equal("(Singleton)ShopItem", made.gameObject.name);
        // The name argument does not matter once an object is found: asking with "other" returns
        // the one made above.
        Assert.Same(made, Common.CreateSingleton<ShopItem>("other"));
        Assert.Empty(EngineHost.Errors);
    }
}
