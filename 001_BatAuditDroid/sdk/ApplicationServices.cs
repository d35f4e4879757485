namespace BatAudit.Skeleton
{
    public static class ApplicationServices
    {
        /// <summary>
        /// True while a finger scrolls a view, so taps are not taken for choices.
        /// </summary>
        public static bool IsScrolling { get; set; }
    }
}
