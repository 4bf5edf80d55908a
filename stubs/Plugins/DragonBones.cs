// Stand-in for DragonBones (the skeletal animation runtime): a named animation lasts one second, then sends COMPLETE.
using System.Collections.Generic;
using UnityEngine;

namespace DragonBones
{
    public delegate void ListenerDelegate<T>(string type, T eventObject);

    public class AnimationState
    {
        public string name;
    }

    public class EventObject
    {
        public const string COMPLETE = "complete";
        public string type;
        public AnimationState animationState;
    }

    public class Animation
    {
        public const float Length = 1f;
        readonly UnityArmatureComponent armature;
        internal AnimationState playing;
        internal float startTime;

        internal Animation(UnityArmatureComponent armature) { this.armature = armature; }

        // The animation started last (still shown after it completes).
        public string lastAnimationName { get; private set; }

        // Replaces the running animation, which then sends no COMPLETE.
        public AnimationState Play(string name)
        {
            Debug.Log("[armature] " + armature.gameObject.name + ": " + name);
            lastAnimationName = name;
            startTime = Time.time;
            return playing = new AnimationState { name = name };
        }

        /// <summary>
        /// The fade time is ignored and the animation switches at once, whereas DragonBones
        /// cross-fades into it over fadeInTime seconds.
        /// </summary>
        public AnimationState FadeIn(string name, float fadeInTime)
        {
            return Play(name);
        }
    }

    public class UnityArmatureComponent : MonoBehaviour
    {
        Animation anim;
        readonly Dictionary<string, ListenerDelegate<EventObject>> listeners = new Dictionary<string, ListenerDelegate<EventObject>>();

        public Animation animation { get { return anim ?? (anim = new Animation(this)); } }

        public void AddDBEventListener(string type, ListenerDelegate<EventObject> listener)
        {
            ListenerDelegate<EventObject> had;
            listeners.TryGetValue(type, out had);
            listeners[type] = had + listener;
        }

        void Update()
        {
            var state = animation.playing;
            if (state == null || Time.time - animation.startTime < Animation.Length) return;
            animation.playing = null;
            ListenerDelegate<EventObject> listener;
            if (listeners.TryGetValue(EventObject.COMPLETE, out listener) && listener != null)
                listener(EventObject.COMPLETE, new EventObject { type = EventObject.COMPLETE, animationState = state });
        }
    }
}
