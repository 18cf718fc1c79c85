// Stand-in for the Spine runtime (Spine) and its Unity components (Spine.Unity). Skeleton art is
// not here: skeleton data is a blank placeholder that a host or test may fill with named
// animations and their durations. Animations only keep time; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine
{
    public class Animation
    {
        public string Name { get; }
        public float Duration { get; set; }

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }
    }

    public class SkeletonData
    {
        public List<Animation> Animations { get; } = new List<Animation>();
    }

    public class Skeleton
    {
        public SkeletonData Data { get; }

        public Skeleton(SkeletonData data) { Data = data; }
    }

    public class TrackEntry
    {
        public Animation Animation { get; }
        public bool Loop { get; set; }
        public event AnimationState.TrackEntryDelegate Complete;
        internal float time;
        internal bool completed;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        internal void OnComplete() { Complete?.Invoke(this); }
    }

    /// <summary>
    /// Plays animations on numbered tracks. A name the data lacks plays as a zero-length
    /// animation. An entry's Complete fires once when a non-looping animation reaches its end.
    /// </summary>
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        readonly SkeletonData data;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public AnimationState(SkeletonData data) { this.data = data; }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            Animation animation = data.Animations.Find(a => a.Name == animationName) ?? new Animation(animationName, 0f);
            return tracks[trackIndex] = new TrackEntry(animation, loop);
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return tracks.TryGetValue(trackIndex, out TrackEntry entry) ? entry : null;
        }

        public void ClearTrack(int trackIndex) { tracks.Remove(trackIndex); }

        public void Update(float delta)
        {
            foreach (TrackEntry entry in new List<TrackEntry>(tracks.Values))
            {
                entry.time += delta;
                if (entry.Loop || entry.completed || entry.time < entry.Animation.Duration) continue;
                entry.completed = true;
                entry.OnComplete();
            }
        }
    }
}

namespace Spine.Unity
{
    /// <summary>The skeleton art, which we lack: a blank placeholder holding animation names and durations.</summary>
    public class SkeletonDataAsset : UnityEngine.Object
    {
        readonly SkeletonData data = new SkeletonData();

        public SkeletonData GetSkeletonData(bool quiet) => data;
    }

    /// <summary>
    /// A skeleton drawn as UI. While active and enabled its AnimationState advances each frame by
    /// deltaTime * timeScale. The engine's Graphic is no MonoBehaviour, so a hidden "[Spine]"
    /// object does the stepping.
    /// </summary>
    public class SkeletonGraphic : Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public float timeScale = 1f;
        Skeleton skeleton;
        AnimationState state;

        public Skeleton Skeleton => skeleton ??= new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : new SkeletonData());

        public AnimationState AnimationState
        {
            get
            {
                if (state == null)
                {
                    state = new AnimationState(Skeleton.Data);
                    SpineRunner.Add(this);
                }
                return state;
            }
        }

        internal void Step() { state.Update(Time.deltaTime * timeScale); }
    }

    internal class SpineRunner : MonoBehaviour
    {
        static readonly List<SkeletonGraphic> graphics = new List<SkeletonGraphic>();
        static SpineRunner runner;

        static SpineRunner()
        {
            EngineHost.OnReset += () => { graphics.Clear(); runner = null; };
        }

        internal static void Add(SkeletonGraphic g)
        {
            if (runner == null) runner = new GameObject("[Spine]").AddComponent<SpineRunner>();
            graphics.Add(g);
        }

        void Update()
        {
            graphics.RemoveAll(g => g == null);
            foreach (SkeletonGraphic g in graphics.ToArray())
            {
                if (g.isActiveAndEnabled) g.Step();
            }
        }
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton _skeleton;

        public Skeleton skeleton => _skeleton ??= new Skeleton(skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : new SkeletonData());
    }
}
