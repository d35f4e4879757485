namespace BatAudit.SDK.DragAndDrop
{
    /// <summary>
    /// How a drag starts: only after a long click, or as soon as the finger moves.
    /// </summary>
    public enum DragMode
    {
        LongClickOnly,
        Direct
    }

    public static class DragAndDrop
    {
        /// <summary>
        /// What is being dragged, for the drop target to read.
        /// </summary>
        public static object CurrentDragContext { get; set; }
    }
}
