/*
 * Object that reacts to a primary click intent and receives the HitResult.
 */
namespace Project.Source.PointClick {
    public interface IPrimaryInteractable {
        void OnPrimaryIntent(HitResult hit);
    }
}
