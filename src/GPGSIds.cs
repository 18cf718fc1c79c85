/*
 * Gathers string identifiers named for the game's achievements and its one leaderboard into
 * compile-time constants, so other code can refer to them by field name instead of repeating
 * literals. The class holds no state and no methods. Because every entry is a const, its value is
 * copied into calling code at compile time, so changing a value requires those callers to be
 * rebuilt.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public static class GPGSIds
{
    public const string achievement_page_8_complete = "ACHIEVEMENT_PAGE_8_COMPLETE_ID";
    public const string achievement_page_3_complete = "ACHIEVEMENT_PAGE_3_COMPLETE_ID";
    public const string achievement_page_1_complete = "ACHIEVEMENT_PAGE_1_COMPLETE_ID";
    public const string achievement_super_supporter = "ACHIEVEMENT_SUPER_SUPPORTER_ID";
    public const string achievement_page_9_complete = "ACHIEVEMENT_PAGE_9_COMPLETE_ID";
    public const string achievement_page_4_complete = "ACHIEVEMENT_PAGE_4_COMPLETE_ID";
    public const string achievement_big_hand = "ACHIEVEMENT_BIG_HAND_ID";
    public const string achievement_ending = "ACHIEVEMENT_ENDING_ID";
    public const string achievement_page_5_complete = "ACHIEVEMENT_PAGE_5_COMPLETE_ID";
    public const string achievement_im_supporter = "ACHIEVEMENT_IM_SUPPORTER_ID";
    public const string achievement_restarter = "ACHIEVEMENT_RESTARTER_ID";
    public const string achievement_page_6_complete = "ACHIEVEMENT_PAGE_6_COMPLETE_ID";
    public const string achievement_first_payment = "ACHIEVEMENT_FIRST_PAYMENT_ID";
    /// <summary>
    /// This is the only leaderboard entry. All the other constants are achievements, listed in no
    /// numeric order.
    /// </summary>
    public const string leaderboard_stage_ranking = "LEADERBOARD_STAGE_RANKING_ID";
    public const string achievement_page_7_complete = "ACHIEVEMENT_PAGE_7_COMPLETE_ID";
    public const string achievement_new_starter = "ACHIEVEMENT_NEW_STARTER_ID";
    public const string achievement_page_2_complete = "ACHIEVEMENT_PAGE_2_COMPLETE_ID";
}
