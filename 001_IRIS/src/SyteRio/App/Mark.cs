namespace SyteRio.App {
    // The mark drawn on the app icon: the eye for the viewer and setup, the bead at the top for clean-up.
    public enum Mark { Eye, Clean }
}
