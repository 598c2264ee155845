/*
 * These tests check what a start brings: the scene's services and units, the intro slideshow and
 * its fade on a first start, the saved volume, the menu's background video set-up, a building's
 * navmesh obstacle, and markers that turn toward the camera. Each test begins with Play.Start, and
 * Play.Restart plays a later start on the same save file.
 */
using System.Linq;
using Project.Source.Persistence;
using Project.Source.PointClick;
using Project.Source.Slideshow;
using Project.Source.Tutorial;
using Project.Source.Visual;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class StartAndIntroTests
{
    [Fact]
    public void Start_InstallsEveryBridge_AndPutsGolemAndThreeVillagersOnTheNavMesh()
    {
        Play.Start();

        Assert.NotNull(PointClickServices.Instance);
        Assert.Single(Play.All<PointClickInput>());
        Assert.NotNull(TutorialServices.Instance);
        Assert.Single(Play.All<TutorialPresenter>());
        Assert.NotNull(SlideshowPresenter.Current);
        Assert.NotNull(WaveSystem.Current);
        Assert.NotNull(GameDirector.Current);
        Assert.Single(Play.All<WaveHud>());
        Assert.NotNull(Camera.main);
        Assert.Equal(3, Play.Villagers.Length);
        Assert.All(Play.Villagers.Select(v => (Component)v).Append(Play.Golem),
            unit => Assert.True(unit.GetComponent<NavMeshAgent>().isOnNavMesh));
        // The golem starts at the origin; ExampleMoveHandler relies on this to check it did not
        // move.
        Assert.Equal(Vector3.zero, Play.Golem.transform.position);
    }

    [Fact]
    public void Intro_FirstStartBlocksBehindSlidesThenFadesIn_LaterStartSkipsSlides()
    {
        // Without the seen flag in the save, the slideshow plays, and Play.Start skips its own 0.6
        // s run.
        Play.Start(introSeen: false);
        Assert.True(SlideshowPresenter.IsBlocking);
        Assert.True(AudioListener.pause);
        Play.Run(1f);
        Assert.True(SlideshowPresenter.Current.transform.Find("Canvas/Slide1").gameObject.activeSelf);
        // Clicks select nothing while the slideshow blocks.
        Play.Click(0, Play.Golem);
        Assert.Null(PointClickServices.Instance.Selection.Selected);

        // At 9.2 s in, the slideshow still blocks and the fade still covers the screen. Another
        // 0.6 s ends the fade, unpauses audio and saves the seen flag.
        Play.Run(8.2f);
        Assert.True(SlideshowPresenter.IsBlocking);
        Assert.True(ScreenFadeTransition.Service.Alpha > 0f);
        Play.Run(0.6f);
        Assert.False(SlideshowPresenter.IsBlocking);
        Assert.False(AudioListener.pause);
        Assert.Equal(0f, ScreenFadeTransition.Service.Alpha);
        Assert.True(PlayerPrefsStorage.GetBool(PlayerSaveKey.IntroSlideshowSeen));

        // A later start on the same save skips the slides: no Image under the presenter is active.
        Play.Restart();
        Play.Run(0.6f);
        Assert.False(SlideshowPresenter.IsBlocking);
        Assert.DoesNotContain(SlideshowPresenter.Current.GetComponentsInChildren<Image>(true), i => i.gameObject.activeSelf);
    }

    [Fact]
    public void Volume_IsClampedAppliedSaved_AndAppliedAtTheNextStart()
    {
        Play.Start();
        // Values outside 0 to 1 are clamped: 1.5 gives 1 and -2 gives 0.
        AudioVolumeController.SetVolume(1.5f);
        Assert.Equal(1f, AudioListener.volume);
        AudioVolumeController.SetVolume(-2f);
        Assert.Equal(0f, AudioVolumeController.GetVolume());
        AudioVolumeController.SetVolume(0.3f);
        Assert.Equal(0.3f, AudioListener.volume);

        // Restart applies the saved 0.3 to AudioListener without another SetVolume.
        Play.Restart();
        Assert.Equal(0.3f, AudioListener.volume);
    }

    [Fact]
    public void MenuVideo_OrdersLayersAndPlaysLoopingMuted_OrOnlyWarnsWithoutTheVideo()
    {
        Play.Start();
        // Builds the menu hierarchy by name; the warning below shows that background_Video is
        // looked up by its name.
        var menu = new GameObject("Menu");
        var background = new GameObject("background");
        background.transform.SetParent(menu.transform);
        var scrim = new GameObject("background_Image_fill_color");
        scrim.transform.SetParent(background.transform);
        scrim.AddComponent<Image>();
        new GameObject("logo").transform.SetParent(background.transform);
        var video = new GameObject("background_Video");
        video.transform.SetParent(background.transform);
        var image = video.AddComponent<RawImage>();
        var player = video.AddComponent<VideoPlayer>();
        player.clip = new VideoClip();

        MenuBackgroundVideo.EnsureOnMenu(menu.transform);
        Play.Run(0.1f);

        // After 0.1 s the video is the first child and the scrim the second, with the scrim at
        // alpha 0.5 and the image at 0.85. The RawImage shows the player's render texture, and the
        // player loops, plays and mutes track 0.
        Assert.Equal(0, video.transform.GetSiblingIndex());
        Assert.Equal(1, scrim.transform.GetSiblingIndex());
        Assert.Equal(0.5f, scrim.GetComponent<Image>().color.a);
        Assert.Equal(0.85f, image.color.a);
        Assert.Same(player.targetTexture, image.texture);
        Assert.True(player.isLooping && player.isPlaying && player.GetDirectAudioMute(0));

        var bare = new GameObject("Bare");
        // Without background_Video it only logs a warning and adds no second MenuBackgroundVideo.
        string log = Play.Log(() => MenuBackgroundVideo.EnsureOnMenu(bare.transform));
        Assert.Contains("Warning: [MenuBackgroundVideo] background_Video object not found", log);
        Assert.Single(Play.All<MenuBackgroundVideo>());
    }

    [Fact]
    public void BuildingBlocker_ShapesObstacleLikeTheBox_AndSwitchesBlocking()
    {
        Play.Start();
        GameObject barn = Play.Scene("Barn");
        var obstacle = barn.GetComponent<NavMeshObstacle>();
        // A box 5 by 4 by 5 centred at height 2, so it spans from the ground up to 4.
        Assert.Equal(NavMeshObstacleShape.Box, obstacle.shape);
        Assert.Equal(new Vector3(0, 2, 0), obstacle.center);
        Assert.Equal(new Vector3(5, 4, 5), obstacle.size);
        Assert.True(obstacle.enabled);

        // SetBlockNavigation switches the obstacle's enabled flag off and on.
        barn.GetComponent<BuildingNavMeshBlocker>().SetBlockNavigation(false);
        Assert.False(obstacle.enabled);
        barn.GetComponent<BuildingNavMeshBlocker>().SetBlockNavigation(true);
        Assert.True(obstacle.enabled);
    }

    [Fact]
    public void TopMarkerAndHouseLabel_TurnTowardTheCamera()
    {
        Play.Start();
        var villager = Play.Villagers[0];
        Play.Escort(villager);
        Play.Run(1f);

        Transform marker = villager.transform.Find("unit_selection_top_object");
        Transform camera = Camera.main.transform;
        Assert.True(marker.gameObject.activeInHierarchy);
        // The marker's up axis must point at the camera (dot above 0.999), while the label's
        // forward axis must point away from it (dot below -0.999).
        Assert.True(Vector3.Dot(marker.up, (camera.position - marker.position).normalized) > 0.999f);

        Transform label = Play.Scene("BreedingHouse").transform.Find("Canvas");
        Assert.True(Vector3.Dot(label.forward, (camera.position - label.position).normalized) < -0.999f);
    }
}
