using System;

namespace Project.Source.PointClick
{
    /// <summary>Routes each click to the interactable it hit.</summary>
    public sealed class IntentDispatcher
    {
        /// <summary>Raised for a primary click that reaches no <see cref="IPrimaryInteractable"/>.</summary>
        public event Action<HitResult> PrimaryFallback;
        /// <summary>
        /// Raised for every secondary click that hit something, after the hit object has handled
        /// it, so the services can turn it into a command for the selected unit.
        /// </summary>
        public event Action<HitResult> Secondary;

        public void Dispatch(MouseButtonType button, HitResult hit)
        {
            if (button == MouseButtonType.Primary)
                DispatchPrimary(hit);
            else
                DispatchSecondary(hit);
        }

        private void DispatchPrimary(HitResult hit)
        {
            // The collider may sit on a child of the unit or building, so parents are searched too.
            IPrimaryInteractable target = hit.Target != null
                ? hit.Target.GetComponentInParent<IPrimaryInteractable>()
                : null;

            if (target != null)
                target.OnPrimaryIntent(hit);
            else
                PrimaryFallback?.Invoke(hit);
        }

        private void DispatchSecondary(HitResult hit)
        {
            // A secondary click into empty space gives no order at all.
            if (hit.Target == null)
                return;

            ISecondaryInteractable target = hit.Target.GetComponentInParent<ISecondaryInteractable>();
            if (target != null)
                target.OnSecondaryIntent(hit);

            Secondary?.Invoke(hit);
        }
    }
}
