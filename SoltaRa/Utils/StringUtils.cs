namespace SoltaRa.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Four upper-case hex digits, as the update server names VID and PID: 0x483 gives "0483".
        /// </summary>
        public static string UShortToHexStrFill(ushort value)
        {
            return value.ToString("X4");
        }
    }
}
