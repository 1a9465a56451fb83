namespace WindowsFormsApp1.entity
{
    /// <summary>
    /// One game of the store catalog; Launcher is the game's start file relative to the game folder.
    /// </summary>
    public class GameDetail
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Key { get; set; }
        public string Launcher { get; set; }
    }
}
