// Stand-in for the Unity engine's sounds, animations and particles (AudioClip, AudioSource,
// AnimationClip, AnimationEvent, AnimationState, Animation, ParticleSystem): a sound prints its name
// and plays for its clip's length; an animation advances its time and fires its clip's events.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        private float timeLeft;

        public bool isPlaying { get { return timeLeft > 0; } }

        public void Play()
        {
            timeLeft = clip.length;
            Debug.Log("sound: " + clip.name);
        }

        public void Stop()
        {
            timeLeft = 0;
        }

        internal override void Tick()
        {
            timeLeft -= Time.deltaTime;
        }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimationClip : Object
    {
        public float length;
        public bool isLooping;
        internal readonly List<AnimationEvent> events = new List<AnimationEvent>();

        public void AddEvent(AnimationEvent evt)
        {
            events.Add(evt);
        }
    }

    public class AnimationState
    {
        public string name;
        public float time;
        public float speed = 1;
        internal AnimationClip clip;
        internal bool playing;

        public float length { get { return clip.length; } }
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name]
        {
            get { return states.FirstOrDefault(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.Add(new AnimationState { clip = clip, name = newName });
        }

        /// <summary>
        /// Plays the default clip.
        /// </summary>
        public bool Play()
        {
            return Play(clip.name);
        }

        /// <summary>
        /// Stops the other states; a state already playing goes on from where it is.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            foreach (AnimationState other in states)
            {
                if (other != state && other.playing)
                {
                    other.playing = false;
                    other.time = 0;
                }
            }
            state.playing = true;
            return true;
        }

        public void Sample()
        {
        }

        /// <summary>
        /// Advances the playing states and sends the events that they pass to this object; a clip
        /// that does not loop stops at its end.
        /// </summary>
        internal override void Tick()
        {
            foreach (AnimationState state in states.Where(s => s.playing).ToList())
            {
                float from = state.time;
                state.time += Time.deltaTime * state.speed;
                foreach (AnimationEvent evt in state.clip.events)
                {
                    if (evt.time > from && evt.time <= state.time)
                    {
                        gameObject.SendMessage(evt.functionName);
                    }
                }
                if (state.time >= state.length)
                {
                    if (state.clip.isLooping)
                    {
                        state.time %= state.length;
                    }
                    else
                    {
                        state.playing = false;
                        state.time = 0;
                    }
                }
            }
        }

        internal override void Copied()
        {
            states = states.Select(s => new AnimationState { clip = s.clip, name = s.name }).ToList();
        }
    }

    public class ParticleSystem : Component
    {
        public float time;

        public void Clear()
        {
        }
    }
}
