namespace Project.Source.PointClick {
    /// <summary>
    /// Identifies which mouse button was clicked.
    /// </summary>
    public enum MouseButtonType {
        /// <summary>
        /// Primary is the first member, so it is the default value.
        /// </summary>
        Primary,   // Left mouse button
        Secondary  // Right mouse button
    }
}
