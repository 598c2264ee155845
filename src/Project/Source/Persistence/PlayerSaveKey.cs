/*
 * Names the stored player values: tutorial and intro flags and master volume.
 */
namespace Project.Source.Persistence {
    public enum PlayerSaveKey {
        TutorialCompleted,
        IntroSlideshowSeen,
        MasterVolume
    }
}
