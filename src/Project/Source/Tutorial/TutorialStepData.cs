/*
 * One tutorial message: its text, its screen anchor, and the seconds before it hides itself, where
 * zero or less means it stays until hidden.
 */
namespace Project.Source.Tutorial
{
    public struct TutorialStepData
    {
        public string Message;
        public TutorialAnchor Anchor;
        public float AutoHideAfterSeconds;

        public TutorialStepData(string message, TutorialAnchor anchor = TutorialAnchor.TopLeft, float autoHideAfterSeconds = 0f)
        {
            Message = message;
            Anchor = anchor;
            AutoHideAfterSeconds = autoHideAfterSeconds;
        }
    }
}
