namespace Project.Source.Tutorial
{
    /// <summary>
    /// Handed to each step on Enter; the steps reach the hint only through it, never through the
    /// presenter or the view.
    /// </summary>
    public sealed class TutorialStepContext
    {
        readonly TutorialServices _services;

        public TutorialStepContext(TutorialServices services)
        {
            _services = services;
        }

        /// <summary>
        /// Replaces any hint on screen. A duration of zero or less keeps the hint until the next
        /// ShowHint or HideHint.
        /// </summary>
        public void ShowHint(string message, TutorialAnchor anchor = TutorialAnchor.TopLeft, float duration = 0f)
        {
            _services.Show(new TutorialStepData(message, anchor, duration));
        }

        public void HideHint()
        {
            _services.Hide();
        }
    }
}
