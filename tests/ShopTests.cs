/*
 * Drives a Game through scripted clicks, taps, key presses and waits, then checks what Look shows,
 * the main state, saved values after Start runs again, and the calls recorded by Advertisement,
 * StoreStandIn, PlayGamesPlatform and both analytics aliases. Kept seeds PlayerPrefs and then
 * calls Start, so each test begins at the title with the chosen saved values, and Play then enters
 * a stage. Every test ends by asserting that EngineHost.Errors is empty.
 */
using System.Reflection;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;
using Fb = Firebase.Analytics.FirebaseAnalytics;
using UA = UnityEngine.Analytics.Analytics;

public class ShopTests
{
    /// <summary>A game whose intro was seen, with the given kept prefs, started again; at the title.</summary>
    static Game Kept(params (string key, int value)[] prefs)
    {
        var game = new Game();
        // INTRO is set before the extra prefs, so a pref passed as INTRO overrides it; all of them
        // are in place before Start runs.
        PlayerPrefs.SetInt("INTRO", 1);
        foreach (var (key, value) in prefs) PlayerPrefs.SetInt(key, value);
        game.Start();
        // The three-second wait covers the logo shown at launch; after it the title menu is up, as
        // StartTests checks.
        game.Do("wait 3");
        return game;
    }

    /// <summary>From the title to the K-th stage of the first page, ready for taps.</summary>
    static void Play(Game game, int k = 1) => game.Do("click btn_start", "wait 3", "click stage_obj " + k, "wait 4");

    [Fact]
    public void Magic_touch_without_a_charge_opens_the_shop_whose_ad_adds_a_charge_kept_after_a_restart()
    {
        // With no prefs passed, MAGIC_TOUCH is unset, so the button has no charge and opens the
        // shop instead.
        using var game = Kept();
        Play(game);
        game.Do("click btn_magic_touch");
        Assert.Equal(CurrentState.SHOP, game.main.state);
        Assert.Contains("button item_ad", game.Look);

        game.Do("click item_ad");
        // This ad is recorded under State.PLACEMENT_ID, while the popup ad in a later test is
        // recorded as video.
        Assert.Equal(new[] { State.PLACEMENT_ID }, Advertisement.Recorded);
        Assert.Contains("button btn_magic_touch [1]", game.Look);

        game.Do("key escape");
        Assert.Equal(CurrentState.PLAY, game.main.state);
        Assert.DoesNotContain("item_ad", game.Look);

        // Calling Start again on the same game makes it load again from PlayerPrefs, so the checks
        // below show that the charge was saved and not only held in memory.
        game.Start();
        Assert.Equal(1, game.main.magic_touch_count);
        Assert.Equal("1", game.main.game_manager.txt_magic_touch.text);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Magic_touch_spends_a_charge_flips_only_the_tapped_tile_at_no_move_and_cancelling_gives_the_charge_back()
    {
        // Two charges let the test cancel once and still have one to spend.
        using var game = Kept(("MAGIC_TOUCH", 2));
        Play(game);
        game.Do("click btn_magic_touch", "wait 0.5");
        Assert.Contains("button btn_magic_touch [magic_touch_grow, 1]", game.Look);
        Assert.Contains("text txt_ment: MAGIC TOUCH ACTIVE", game.Look);
        // The one-shot that starts with the loop leaves it looping.
        var sfx = (AudioSource)typeof(SoundManager).GetField("_audioSFX", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.Equal(("sfx_magictouch_loop", true, true), (sfx.clip.name, sfx.loop, sfx.isPlaying));

        // A second click on the active button cancels it, and the shown count goes from 1 back to
        // 2.
        game.Do("click btn_magic_touch");
        Assert.Contains("button btn_magic_touch [2]", game.Look);
        Assert.DoesNotContain("MAGIC TOUCH ACTIVE", game.Look);

        // Stage 1's centre tile would flip its four neighbours and clear the board with the only move.
        game.Do("click btn_magic_touch", "tap 358 761", "wait 2");
        string look = game.Look;
        // Only the tapped centre tile changed to D_NORMAL, while its neighbours 8 and 14 stay
        // N_NORMAL.
        Assert.Contains("tile block_13 D_NORMAL", look);
        Assert.Contains("tile block_8 N_NORMAL", look);
        Assert.Contains("tile block_14 N_NORMAL", look);
        // The move counter still reads 1, so the magic touch did not use up the stage's only move.
        Assert.Contains("text txt_move_count: 1", look);
        Assert.Contains("button btn_magic_touch [1]", look);
        Assert.DoesNotContain("magic_touch_grow", look);
        // The state stays PLAY rather than CLEAR because the single flip does not clear the board.
        Assert.Equal(CurrentState.PLAY, game.main.state);

        game.Start();
        // After the restart the count is 2 minus the one charge spent, which is 1.
        Assert.Equal(1, game.main.magic_touch_count);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_shop_opened_from_the_title_or_pause_returns_on_close_or_back_key_to_where_it_came_from()
    {
        using var game = Kept();
        game.Do("click btn_shop");
        Assert.Equal(CurrentState.SHOP, game.main.state);
        // A shop opened from the title goes back to TITLE when the back key is pressed.
        game.Do("key escape");
        Assert.Equal(CurrentState.TITLE, game.main.state);
        Assert.DoesNotContain("item_ad", game.Look);
        Assert.Contains("button btn_start", game.Look);

        Play(game);
        game.Do("click btn_pause", "click btn_pause_shop");
        Assert.Equal(CurrentState.SHOP, game.main.state);
        // A shop opened from the pause menu goes back to PLAY on btn_close, and the stage is still
        // playable: the centre tap then clears it.
        game.Do("click btn_close");
        Assert.Equal(CurrentState.PLAY, game.main.state);
        Assert.DoesNotContain("item_ad", game.Look);
        game.Do("tap 358 761", "wait 5");
        Assert.Equal(CurrentState.CLEAR, game.main.state);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The_store_shows_the_cover_until_it_answers_grants_nothing_unpaid_and_each_products_due_when_paid()
    {
        using var game = Kept();
        // The dimmed cover shows while the store has not answered and is gone after a second.
        game.Do("click btn_no_ads");
        Assert.Contains("image dimmed", game.Look);
        game.Do("wait 1");
        Assert.DoesNotContain("image dimmed", game.Look);
        game.Do("click btn_shop", "click item_cash", "wait 1", "click item_cash2", "wait 1", "click item_support", "wait 1");
        // Without PayNext every purchase fails, so the no-ads tap plus the three item taps give
        // four OnPurchaseFailed records.
        Assert.Equal(4, StoreStandIn.Recorded.FindAll(r => r.StartsWith("OnPurchaseFailed")).Count);
        Assert.Equal(0, game.main.magic_touch_count);
        Assert.False(game.main.remove_ad);
        Assert.DoesNotContain(PlayGamesPlatform.Recorded, r => r.Contains(GPGSIds.achievement_im_supporter));

        foreach (var item in new[] { "item_cash", "item_cash2", "item_support" })
        {
            // PayNext is called before each purchase, as it is again for no-ads below, so each
            // click gets its own paid answer.
            StoreStandIn.PayNext();
            game.Do("click " + item, "wait 1");
        }
        // Only item_cash and item_cash2 add charges; item_support instead reports the supporter
        // achievement at 100.
        Assert.Equal(IAPManager.item_1_amount + IAPManager.item_2_amount, game.main.magic_touch_count);
        Assert.Contains("ReportProgress " + GPGSIds.achievement_im_supporter + " 100", PlayGamesPlatform.Recorded);
        game.Do("click btn_close");
        StoreStandIn.PayNext();
        game.Do("click btn_no_ads", "wait 1");
        Assert.DoesNotContain("image dimmed", game.Look);

        // After the restart, both the no-ads flag and the bought charges are still there.
        game.Start();
        Assert.True(game.main.remove_ad);
        Assert.Equal(IAPManager.item_1_amount + IAPManager.item_2_amount, game.main.magic_touch_count);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_popup_ad_shows_once_starts_and_replays_past_the_ad_stage_reach_the_count_then_counts_again_unless_no_ads()
    {
        // The stage select opens on stage 10: one move, (495, 761) clears it and (221, 898) fails it.
        using var game = Kept(("CLEAR_STAGE", State.AD_SHOW_STAGE));
        Play(game);
        // Entering the stage adds one to ad_show_score.
        Assert.Equal(1, game.main.ad_show_score);
        // A replay during play counts twice, in OnReplay and in the SetStage it runs.
        game.Do("click btn_replay", "wait 3");
        Assert.Empty(Advertisement.Recorded);
        // One from entering plus two from this replay reach State.AD_SHOW_COUNT, yet no ad shows
        // until the clear that follows.
        Assert.Equal(State.AD_SHOW_COUNT, game.main.ad_show_score);
        game.Do("tap 495 761", "wait 6");
        Assert.Equal(new[] { "video" }, Advertisement.Recorded);
        // Showing the ad resets the count to zero.
        Assert.Equal(0, game.main.ad_show_score);

        // Counted again from zero: a replay from the clear menu and two from the fail screen; the next fail shows it.
        game.Do("click btn_result_replay", "wait 3", "tap 221 898", "wait 5", "click btn_replay", "wait 3", "tap 221 898", "wait 5");
        Assert.Single(Advertisement.Recorded);
        game.Do("click btn_replay", "wait 3", "tap 221 898", "wait 5");
        Assert.Equal(2, Advertisement.Recorded.Count);
        // And a replay during play shows it when it reaches the count.
        game.Do("click btn_replay", "wait 3", "click btn_replay", "wait 3");
        Assert.Equal(2, Advertisement.Recorded.Count);
        game.Do("click btn_replay", "wait 3");
        Assert.Equal(new[] { "video", "video", "video" }, Advertisement.Recorded);
        Assert.Empty(EngineHost.Errors);

        // A second game with REMOVE_AD set runs the same replay and clear, shows no ad and keeps
        // the count at zero.
        using var no_ads = Kept(("CLEAR_STAGE", State.AD_SHOW_STAGE), ("REMOVE_AD", 1));
        Play(no_ads);
        no_ads.Do("click btn_replay", "wait 3", "tap 495 761", "wait 6");
        Assert.Equal(0, no_ads.main.ad_show_score);
        Assert.Empty(Advertisement.Recorded);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void Achievement_and_leaderboard_buttons_sign_in_when_needed_and_open_the_service_screens()
    {
        using var game = Kept();
        // The private signed_in flag is forced to false by reflection, and Recorded is cleared, so
        // index 0 must be the Authenticate call made before the achievements screen.
        typeof(PlayGamesPlatform).GetField("signed_in", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(PlayGamesPlatform.Instance, false);
        PlayGamesPlatform.Recorded.Clear();
        game.Do("click btn_achievement");
        Assert.Equal("Authenticate", PlayGamesPlatform.Recorded[0]);
        Assert.Contains("ShowAchievementsUI", PlayGamesPlatform.Recorded);
        PlayGamesPlatform.Recorded.Clear();
        game.Do("click btn_leaderboard");
        // The player is signed in by now, so the leaderboard button records only
        // ShowLeaderboardUI, with no second Authenticate.
        Assert.Equal(new[] { "ShowLeaderboardUI" }, PlayGamesPlatform.Recorded);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void A_replay_steps_the_achievement_and_sends_stage_failed_and_a_clear_reports_the_stage_its_page_and_stage_clear()
    {
        // With CLEAR_STAGE at 8, stage 9 can be played.
        using var game = Kept(("CLEAR_STAGE", 8));
        Play(game, 9);
        game.Do("click btn_replay", "wait 3");
        Assert.Contains("IncrementAchievement ACHIEVEMENT_ID_PLACEHOLDER 1", PlayGamesPlatform.Recorded);
        // The same failure event is sent to both Unity Analytics and Firebase.
        Assert.Equal(new[] { "stage_failed stage_num_9=1" }, UA.Recorded);
        Assert.Equal(new[] { "stage_failed stage_num_9=1" }, Fb.Recorded);

        // Two taps solve stage 9; clearing it reports a score of 9 to the ranking leaderboard and
        // page 1 complete, since stage 9 ends the first page.
        game.Do("tap 358 898", "wait 2", "tap 495 487", "wait 6");
        Assert.Equal(CurrentState.CLEAR, game.main.state);
        Assert.Contains("ReportScore 9 " + GPGSIds.leaderboard_stage_ranking, PlayGamesPlatform.Recorded);
        Assert.Contains("ReportProgress " + GPGSIds.achievement_page_1_complete + " 100", PlayGamesPlatform.Recorded);
        // Index 1 follows the stage_failed entry at index 0.
        Assert.Equal("stage_clear stage_num_9=1", UA.Recorded[1]);
        Assert.Equal("stage_clear stage_num_9=1", Fb.Recorded[1]);

        // A replay from the clear menu followed by two failing taps ends in FAILED and adds a
        // second increment.
        game.Do("click btn_result_replay", "wait 3", "tap 221 898", "wait 2", "tap 221 898", "wait 5");
        Assert.Equal(CurrentState.FAILED, game.main.state);
        Assert.Equal(2, PlayGamesPlatform.Recorded.FindAll(r => r.StartsWith("IncrementAchievement")).Count);
        Assert.Equal("stage_failed stage_num_9=1", UA.Recorded[2]);
        Assert.Equal("stage_failed stage_num_9=1", Fb.Recorded[2]);

        // Only the stage that ends a page reports a page achievement.
        PlayGamesPlatform.Recorded.Clear();
        game.main.ClearStage(10);
        game.main.ClearStage(18);
        game.main.ClearStage(90);
        // Of stages 10, 18 and 90, only 18 reports a page achievement, page 2, which fits nine
        // stages per page: 18 = 2 × 9.
        Assert.Equal(new[] { "ReportProgress " + GPGSIds.achievement_page_2_complete + " 100" }, PlayGamesPlatform.Recorded.FindAll(r => r.StartsWith("ReportProgress")));
        Assert.Empty(EngineHost.Errors);
    }
}
