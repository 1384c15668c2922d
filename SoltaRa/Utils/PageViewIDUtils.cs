namespace SoltaRa.Utils
{
    public static class PageViewIDUtils
    {
        /// <summary>
        /// The log tag of a page or view.
        /// </summary>
        public static string PageViewTag(string name)
        {
            return "PageView." + name;
        }
    }
}
