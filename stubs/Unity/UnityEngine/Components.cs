// Stand-in for UnityEngine's built-in components and animation types as plain holders of their values (engine stand-in; no rendering, physics or sound).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        private bool orthographic { get; set; }
        private float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public RenderTexture targetTexture { get; set; }
        /// <summary>
        /// Setting aspect is ignored, so it always follows the screen size and rect; Unity keeps an
        /// aspect that was set until ResetAspect is called.
        /// </summary>
        public float aspect { get { return pixelWidth / (float)pixelHeight; } set { } }
        private int pixelWidth { get { return (int)(Screen.width * rect.width); } }
        private int pixelHeight { get { return (int)(Screen.height * rect.height); } }
        // Orthographic-style mapping around the camera (enough for UI code; no rendering).
        float HalfH { get { return orthographic ? orthographicSize : 1f; } }
        public Vector3 ViewportToWorldPoint(Vector3 p) { float h = HalfH, w = h * aspect; return transform.TransformPoint(new Vector3((p.x * 2f - 1f) * w, (p.y * 2f - 1f) * h, p.z)); }
        public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 l = transform.InverseTransformPoint(p); float h = HalfH, w = h * aspect; return new Vector3((l.x / w + 1f) / 2f, (l.y / h + 1f) / 2f, l.z); }
        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z)); }
    }

    public class Renderer : Component
    {
        Material m_Material;
        public Material material { get { return m_Material ?? (m_Material = new Material()); } set { m_Material = value; } }
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class AudioListener : Behaviour
    {
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        /// <summary>
        /// The delay is ignored and isPlaying turns true at once. In Unity isPlaying stays true
        /// only while the clip plays, but here it stays true until Stop or Pause.
        /// </summary>
        public void PlayDelayed(float delay) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
    }
    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        public float length { get; set; } = 1f;
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
    public class Animator : Experimental.Director.DirectorPlayer
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        internal string m_State;
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        private void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; }
        public void Rebind() { m_Params.Clear(); m_State = null; }
    }

    public static class GUI
    {
        /// <summary>Host/tests: the label of a button to press; the next GUI.Button with that label reports the click, once.</summary>
        public static string Press;
        public static bool Button(Rect position, string text) { if (text == null || text != Press) return false; Press = null; return true; }
    }
}
