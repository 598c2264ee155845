/*
 * Plays a looping, muted background video on the main menu's UI. The static entry point finds the
 * video object under the menu's background root and attaches this component if it is absent. It
 * then moves that object and its scrim overlay in the draw order, sets their alpha and starts
 * playback. On each start the player renders into a newly created RenderTexture that a RawImage on
 * the same object shows, and a coroutine waits for the player to be prepared before playing.
 * Disabling stops the coroutine and the player, and destruction also detaches and frees the
 * texture.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

[DisallowMultipleComponent]
public sealed class MenuBackgroundVideo : MonoBehaviour
{
    private const string VideoObjectName = "background_Video";
    private const string BackgroundRootName = "background";
    private const string ScrimObjectName = "background_Image_fill_color";

    /// <summary>
    /// Only the RawImage's alpha is replaced with this value; its RGB stays as authored.
    /// </summary>
    [SerializeField] private float _videoAlpha = 0.85f;
    [SerializeField] private float _scrimAlpha = 0.5f;
    /// <summary>
    /// Size of the texture allocated on each playback start; the default gives a 1920x1080 target
    /// with no depth buffer.
    /// </summary>
    [SerializeField] private Vector2Int _renderSize = new Vector2Int(1920, 1080);

    private RenderTexture _renderTexture;
    /// <summary>
    /// Handle to the running PrepareAndPlay, kept so a restart or a disable can stop it.
    /// </summary>
    private Coroutine _playRoutine;

    public static void EnsureOnMenu(Transform menuTransform)
    {
        if (menuTransform == null)
            return;

        Transform backgroundRoot = menuTransform.Find(BackgroundRootName);
        // The video object is looked up as a child of the background root, or else by path from
        // the menu.
        Transform videoTransform = backgroundRoot != null
            ? backgroundRoot.Find(VideoObjectName)
            : menuTransform.Find($"{BackgroundRootName}/{VideoObjectName}");

        if (videoTransform == null)
        {
            Debug.LogWarning($"[{nameof(MenuBackgroundVideo)}] {VideoObjectName} object not found on Main menu.");
            return;
        }

        // Reuses an existing component so that repeated calls do not stack duplicates.
        var component = videoTransform.GetComponent<MenuBackgroundVideo>();
        if (component == null)
            component = videoTransform.gameObject.AddComponent<MenuBackgroundVideo>();

        // Layout is applied before playback is attempted, so it still takes effect when playback
        // returns early with a warning.
        component.ApplyLayout();
        component.StartPlayback();
    }

    /// <summary>
    /// Only EnsureOnMenu restarts playback, so re-enabling this object does not start the video
    /// again.
    /// </summary>
    private void OnDisable()
    {
        StopPlayback();
    }

    private void OnDestroy()
    {
        StopPlayback();
        ReleaseRenderTexture();
    }

    private void ApplyLayout()
    {
        // UI draws siblings in order, so the first sibling renders behind everything else under
        // the same parent.
        transform.SetAsFirstSibling();

        ConfigureScrimOverlay();

        var rawImage = GetComponent<RawImage>();
        if (rawImage != null)
        {
            rawImage.raycastTarget = false;
            Color color = rawImage.color;
            color.a = _videoAlpha;
            rawImage.color = color;
        }
    }

    private void ConfigureScrimOverlay()
    {
        Transform backgroundRoot = transform.parent;
        if (backgroundRoot == null)
            return;

        Transform scrim = backgroundRoot.Find(ScrimObjectName);
        if (scrim == null)
            return;

        // Puts the scrim directly after the video, so it draws over the video and under the
        // remaining UI; with the video at index 0, the scrim moves to index 1.
        scrim.SetSiblingIndex(transform.GetSiblingIndex() + 1);

        if (scrim.TryGetComponent(out Image scrimImage))
        {
            scrimImage.raycastTarget = false;
            // Black at _scrimAlpha; the default 0.5 darkens the video by half.
            scrimImage.color = new Color(0f, 0f, 0f, _scrimAlpha);
        }
    }

    private void StartPlayback()
    {
        VideoPlayer videoPlayer = GetComponent<VideoPlayer>();
        RawImage rawImage = GetComponent<RawImage>();

        if (videoPlayer == null || rawImage == null)
        {
            Debug.LogWarning($"[{nameof(MenuBackgroundVideo)}] {nameof(VideoPlayer)} or {nameof(RawImage)} is missing.");
            return;
        }

        if (videoPlayer.clip == null)
        {
            Debug.LogWarning($"[{nameof(MenuBackgroundVideo)}] No {nameof(VideoClip)} assigned on {nameof(VideoPlayer)}.");
            return;
        }

        // Runs only after both checks pass, so no texture is allocated when a component or the
        // clip is missing.
        ConfigureVideoOutput(videoPlayer, rawImage);

        // A second start cancels the earlier prepare loop before a new one begins.
        if (_playRoutine != null)
            StopCoroutine(_playRoutine);

        _playRoutine = StartCoroutine(PrepareAndPlay(videoPlayer));
    }

    private void StopPlayback()
    {
        if (_playRoutine != null)
        {
            StopCoroutine(_playRoutine);
            _playRoutine = null;
        }

        if (TryGetComponent(out VideoPlayer videoPlayer) && videoPlayer.isPlaying)
            videoPlayer.Stop();
    }

    private void ConfigureVideoOutput(VideoPlayer videoPlayer, RawImage rawImage)
    {
        // Frees the texture from any earlier start, so repeated calls do not leak GPU memory.
        ReleaseRenderTexture();

        _renderTexture = new RenderTexture(_renderSize.x, _renderSize.y, 0, RenderTextureFormat.ARGB32)
        {
            name = "MenuBackgroundRT_Runtime"
        };

        videoPlayer.playOnAwake = false;
        videoPlayer.isLooping = true;
        videoPlayer.skipOnDrop = true;
        videoPlayer.waitForFirstFrame = true;

        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        videoPlayer.aspectRatio = VideoAspectRatio.Stretch;
        videoPlayer.targetTexture = _renderTexture;

        // Route the first audio track directly and keep it muted
        videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
        videoPlayer.controlledAudioTrackCount = 1;
        videoPlayer.EnableAudioTrack(0, true);
        videoPlayer.SetDirectAudioMute(0, true);
        videoPlayer.SetDirectAudioVolume(0, 0f);

        rawImage.texture = _renderTexture;
    }

    private static IEnumerator PrepareAndPlay(VideoPlayer videoPlayer)
    {
        // Stopping first resets the player so Prepare starts from a clean state.
        videoPlayer.Stop();
        videoPlayer.Prepare();

        // Polls once per frame; if preparation never completes, the loop runs until StopPlayback
        // stops it.
        while (!videoPlayer.isPrepared)
            yield return null;

        videoPlayer.Play();
    }

    private void ReleaseRenderTexture()
    {
        if (_renderTexture == null)
            return;

        // The player and the image are detached first, so neither keeps a reference to the texture
        // destroyed below.
        if (TryGetComponent(out VideoPlayer videoPlayer) && videoPlayer.targetTexture == _renderTexture)
            videoPlayer.targetTexture = null;

        if (TryGetComponent(out RawImage rawImage) && rawImage.texture == _renderTexture)
            rawImage.texture = null;

        // Release frees the GPU memory, and Destroy removes the texture object itself.
        _renderTexture.Release();
        Destroy(_renderTexture);
        _renderTexture = null;
    }
}
