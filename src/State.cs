/*
 * Shared definitions: the CurrentState values that the managers compare to gate input, the
 * BlockType codes, fixed board and ad settings, and extension methods on Spine skeleton components
 * that look up an animation by name. The lookups scan the skeleton data's animation list in order
 * and compare names exactly, case included.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
public enum CurrentState
{
    TITLE,
    SELECT,
    PLAY,
    PAUSE,
    SHOP,
    CLEAR,
    FAILED,
    NEXT,
    REPLAY,
    ENDING
}

/// <summary>
/// Each N_ value is its D_ counterpart plus 10, from NORMAL at 1 and 11 to LOCK at 9 and 19. The
/// value 10 is not used.
/// </summary>
public enum BlockType
{
    NONE = 0,
    D_NORMAL = 1,
    D_LEFT = 2,
    D_RIGHT = 3,
    D_UP = 4,
    D_DOWN = 5,
    D_UP_DOWN = 6,
    D_LEFT_RIGHT = 7,
    D_CROSS = 8,
    D_LOCK = 9,
    N_NORMAL = 11,
    N_LEFT = 12,
    N_RIGHT = 13,
    N_UP = 14,
    N_DOWN = 15,
    N_UP_DOWN = 16,
    N_LEFT_RIGHT = 17,
    N_CROSS = 18,
    N_LOCK = 19
}

public static class State
{
    public static string GAME_ID = "YOUR_UNITY_ADS_GAME_ID";
    public static string PLACEMENT_ID = "rewardedVideo";

    public static bool TEST_MODE = false;

    /// <summary>
    /// The board is seven cells by seven.
    /// </summary>
    public static int BOARD_WIDTH = 7;
    public static int BOARD_HEIGHT = 7;

    public static int START_X = 84;
    public static int START_Y = 1035;

    public static int BLOCK_GAP = 137;

    // 광고 보여주는 스테이지
    public static int AD_SHOW_STAGE = 9;

    // 광고 보여주는 횟수
    public static int AD_SHOW_COUNT = 3;

    /// <summary>
    /// Searches every animation in order and returns true on the first exact name match.
    /// </summary>
    public static bool HasAnimationName(this SkeletonAnimation sk, string animationName)
    {
        foreach (Spine.Animation a in sk.skeleton.Data.Animations)
        {
            if (a.Name.Equals(animationName))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first matching animation's length in seconds, or 0 when no name matches, so a
    /// missing name and a zero-length animation look the same.
    /// </summary>
    public static float GetAnimationDuration(this SkeletonAnimation sk, string animationName)
    {
        float duration = 0f;

        foreach (Spine.Animation a in sk.skeleton.Data.Animations)
        {
            if (a.Name.Equals(animationName))
            {
                duration = a.Duration;
                break;
            }
        }

        return duration;
    }

    /// <summary>
    /// Same lookup for the UI SkeletonGraphic, which exposes its skeleton through the Skeleton
    /// property.
    /// </summary>
    public static float GetGraphicAnimationDuration(this SkeletonGraphic sk, string animationName)
    {
        float duration = 0f;

        foreach (Spine.Animation a in sk.Skeleton.Data.Animations)     
        {
            if (a.Name.Equals(animationName))
            {
                duration = a.Duration;
                break;
            }
        }

        return duration;
    }

    public static void OnVibration()
    {

    }
}
