// Stand-in for the Unity engine (UnityEngine): sound, animation and devices - AudioClip, AudioSource, Animator, Microphone, WebCamTexture, ScreenCapture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        readonly float _length;

        /// <summary>
        /// Unity gives AudioClip no public constructor, since clips come from assets or
        /// AudioClip.Create; here a clip is made mono at 44100 Hz, so 2.5 seconds gives 110250
        /// samples.
        /// </summary>
        public AudioClip(string name, float length) : this(name, (int)Math.Round(length * 44100), 1, 44100)
        {
            _length = length;
        }

        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
            _length = frequency > 0 ? samples / (float)frequency : 0f;
        }

        public float length { get { return _length; } }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        // Every clip here is silent.
        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Clear(data, 0, data.Length);
            return true;
        }

        // A clip of a RIFF WAV's length (silent), or null when the bytes are not one.
        internal static AudioClip FromWav(string name, byte[] b)
        {
            if (b == null || b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Tag(b, p);
                int size = BitConverter.ToInt32(b, p + 4), body = p + 8;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits >= 8)
                {
                    return new AudioClip(name, size / (channels * bits / 8), channels, rate);
                }
                if (size < 0) break;
                p = body + size + (size & 1);
            }
            return null;
        }

        static string Tag(byte[] b, int at) { return at + 4 <= b.Length ? System.Text.Encoding.ASCII.GetString(b, at, 4) : ""; }
    }

    public class AudioSource : Behaviour
    {
        AudioClip _clip;
        bool _playing;
        float _start, _pos, _oneShotEnd = -1f;

        public bool loop;

        // Assigning a clip stops the source, as in Unity.
        public AudioClip clip { get { return _clip; } set { _clip = value; _playing = false; _pos = 0f; } }

        bool Running
        {
            get { return _playing && _clip != null && (loop || Time.time - _start < _clip.length); }
        }

        public bool isPlaying { get { return Running || Time.time < _oneShotEnd; } }

        public float time
        {
            get
            {
                if (!_playing) return _pos;
                float t = Time.time - _start;
                if (_clip != null && _clip.length > 0f) t = loop ? t % _clip.length : Math.Min(t, _clip.length);
                return t;
            }
            set { if (_playing) _start = Time.time - value; else _pos = value; }
        }

        public void Play()
        {
            if (_clip == null) return;
            float from = _playing ? 0f : _pos;
            _pos = 0f;
            _start = Time.time - from;
            _playing = true;
            Debug.Log("[audio] " + _clip.name);
        }

        public void Stop()
        {
            _playing = false;
            _pos = 0f;
            _oneShotEnd = -1f;
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            _oneShotEnd = Math.Max(_oneShotEnd, Time.time + clip.length);
            Debug.Log("[audio] " + clip.name);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime;
        /// <summary>
        /// Only the exact name given to Play matches, whereas Unity also accepts the
        /// layer-qualified name, such as Base Layer.Idle.
        /// </summary>
        public bool IsName(string name) { return name == state; }
    }

    // Each state lasts one second; normalizedTime keeps growing past 1 (not clamped).
    // There is no controller, so parameters set by SetBool move no state.
    public class Animator : Behaviour
    {
        string _state = "";
        float _start;

        public void Play(string stateName)
        {
            _state = stateName ?? "";
            _start = Time.time;
        }

        public void SetBool(string name, bool value) { }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = _state, normalizedTime = (Time.time - _start) / 1f };
        }
    }

    // Records silence of the asked length.
    public static class Microphone
    {
        static bool _recording, _loop;
        static float _end;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _recording = true;
            _loop = loop;
            _end = Time.time + lengthSec;
            return new AudioClip("Microphone", lengthSec * frequency, 1, frequency);
        }

        public static void End(string deviceName) { _recording = false; }

        public static bool IsRecording(string deviceName) { return _recording && (_loop || Time.time < _end); }
    }

    public struct WebCamDevice
    {
        public string name;
        public bool isFrontFacing;
    }

    // Shows the picture the phone's camera is given (WebCamTexture.Picture, an image file path).
    public class WebCamTexture : Texture
    {
        class Frame { public string Path; public int W, H; public Color32[] Pixels; }

        static readonly object _lock = new object();
        static Frame _frame;

        public static string Picture { get; set; }

        public static WebCamDevice[] devices { get { return new[] { new WebCamDevice { name = "Camera 0" } }; } }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            // Width and height come from the picture at once, whereas Unity reports a 16 by 16
            // placeholder until the camera delivers frames; the requested size is ignored.
            Refresh();
        }

        public string deviceName { get; private set; }
        /// <summary>
        /// These are fixed values, so the picture is never rotated or mirrored here, while Unity
        /// reports the camera's rotation and mirroring on a device.
        /// </summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public void Play() { Refresh(); }

        public void Stop() { }

        // Bottom row first, as Unity gives it. The array is shared between calls for the same picture.
        public Color32[] GetPixels32() { return Refresh().Pixels; }

        Frame Refresh()
        {
            Frame f = Current();
            width = f.W;
            height = f.H;
            return f;
        }

        static Frame Current()
        {
            string path = Picture ?? "";
            lock (_lock)
            {
                if (_frame == null || _frame.Path != path) _frame = Decode(path);
                return _frame;
            }
        }

        static Frame Decode(string path)
        {
            if (path != "" && File.Exists(path))
            {
                try
                {
                    using (var ms = new MemoryStream(File.ReadAllBytes(path)))
                    using (var bmp = new Bitmap(ms))
                    {
                        int w = bmp.Width, h = bmp.Height;
                        BitmapData d = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                        var row = new byte[w * 4];
                        var px = new Color32[w * h];
                        for (int y = 0; y < h; y++)
                        {
                            Marshal.Copy(d.Scan0 + (h - 1 - y) * d.Stride, row, 0, row.Length);
                            for (int x = 0; x < w; x++)
                                px[y * w + x] = new Color32(row[4 * x + 2], row[4 * x + 1], row[4 * x], row[4 * x + 3]);
                        }
                        bmp.UnlockBits(d);
                        return new Frame { Path = path, W = w, H = h, Pixels = px };
                    }
                }
                catch (Exception e) { Debug.Log("camera: cannot read " + path + ": " + e.Message); }
            }
            var blank = new Color32[640 * 480];
            for (int i = 0; i < blank.Length; i++) blank[i] = new Color32(0, 0, 0, 255);
            return new Frame { Path = path, W = 640, H = 480, Pixels = blank };
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// A blank texture of the screen's size is returned, whereas Unity copies what was rendered
        /// to the screen into it.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(Screen.width, Screen.height); }
    }
}
