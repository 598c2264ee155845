/*
 * Object that reacts to a secondary click intent and receives the HitResult.
 */
namespace Project.Source.PointClick {
    public interface ISecondaryInteractable {
        void OnSecondaryIntent(HitResult hit);
    }
}
