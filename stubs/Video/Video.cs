// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip): nothing is decoded or shown; a clip plays for its length on the
// frame loop's unscaled clock (from Play, or from waking with playOnAwake), then reaches its loop point and ends unless looping.
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        static readonly List<VideoPlayer> s_Players = new List<VideoPlayer>();
        bool m_Woken;

        static VideoPlayer() => EngineLoop.OnUpdate += Tick;
        VideoPlayer() => s_Players.Add(this);

        public VideoClip clip { get; set; }
        public Camera targetCamera { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;
        public void Stop() { isPlaying = false; time = 0; }

        static void Tick()
        {
            foreach (var player in s_Players.ToArray())
            {
                if (!player) { s_Players.Remove(player); continue; }
                if (!player.isActiveAndEnabled) continue;
                if (!player.m_Woken) { player.m_Woken = true; if (player.playOnAwake) player.Play(); }
                if (!player.isPlaying) continue;
                player.time += Time.unscaledDeltaTime;
                if (player.time < player.clip.length) continue;
                if (player.isLooping) player.time -= player.clip.length;
                else player.Stop();
                player.loopPointReached?.Invoke(player);
            }
        }
    }
}
