using Spine.Unity;

/// <summary>
/// Starts and stops a UI skeleton's animation. Both work on track 0 only.
/// </summary>
public static class AnimationMethods
{
    /// <summary>
    /// Replaces whatever plays on track 0 with the named animation.
    /// </summary>
    public static void Play(SkeletonGraphic sk, string name, bool loop = false)
    {
        sk.AnimationState.SetAnimation(0, name, loop);
    }

    /// <summary>
    /// Clears track 0, so nothing plays there until the next Play.
    /// </summary>
    public static void Stop(SkeletonGraphic sk)
    {
        sk.AnimationState.ClearTrack(0);
    }
}
