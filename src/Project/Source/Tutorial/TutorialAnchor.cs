/*
 * Four anchor positions for tutorial content: top left, top, center and bottom.
 */
namespace Project.Source.Tutorial {
    public enum TutorialAnchor {
        TopLeft,
        Top,
        Center,
        Bottom
    }
}
