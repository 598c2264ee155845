// Stand-in for Unity (UnityEngine, UnityEngine.UI, UnityEngine.Video, UnityEngine.EventSystems,
// TMPro): canvases, images, text and video players. Nothing is drawn; their state is kept.
namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
    }

    public enum RenderTextureFormat { ARGB32 }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// In this stub the constructor ignores its width, height, depth and format. Unity's
        /// RenderTexture keeps them as the texture's settings.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }

        /// <summary>
        /// Release does nothing here. In Unity it frees the texture's hardware resources.
        /// </summary>
        public void Release() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;

        public Camera worldCamera { get; set; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Graphic
    {
    }

    public sealed class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        [UnityEngine.SerializeField] string m_text = string.Empty;

        public string text { get => m_text; set => m_text = value ?? string.Empty; }

        public float alpha
        {
            get => color.a;
            set
            {
                UnityEngine.Color c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Present so the namespace exists; nothing here routes UI events.</summary>
    public sealed class EventSystem : Behaviour
    {
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    /// <summary>A placeholder clip asset.</summary>
    public sealed class VideoClip : Object
    {
    }

    /// <summary>Prepare finishes on a later frame; play and stop keep state only.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        [SerializeField] VideoClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] bool m_IsLooping;

        int m_PrepareFrame = -1;
        readonly System.Collections.Generic.Dictionary<ushort, (bool enabled, bool mute, float volume)> m_Tracks =
            new System.Collections.Generic.Dictionary<ushort, (bool, bool, float)>();

        public VideoClip clip { get => m_Clip; set => m_Clip = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isLooping { get => m_IsLooping; set => m_IsLooping = value; }
        public bool skipOnDrop { get; set; }
        public bool waitForFirstFrame { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPrepared => m_PrepareFrame >= 0 && Time.frameCount > m_PrepareFrame;

        public void EnableAudioTrack(ushort trackIndex, bool enabled) => m_Tracks[trackIndex] = Track(trackIndex) with { enabled = enabled };
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => m_Tracks[trackIndex] = Track(trackIndex) with { mute = mute };
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_Tracks[trackIndex] = Track(trackIndex) with { volume = volume };
        public bool GetDirectAudioMute(ushort trackIndex) => Track(trackIndex).mute;

        (bool enabled, bool mute, float volume) Track(ushort index) => m_Tracks.TryGetValue(index, out var t) ? t : (false, false, 1f);

        public void Prepare()
        {
            if (m_PrepareFrame < 0)
                m_PrepareFrame = Time.frameCount;
        }

        public void Play()
        {
            Prepare();
            isPlaying = true;
        }

        /// <summary>Stopping rewinds and releases what was prepared.</summary>
        public void Stop()
        {
            isPlaying = false;
            m_PrepareFrame = -1;
        }
    }
}
