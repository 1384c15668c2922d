/*
 * The connected device's name, IDs and the image file named after them.
 */
namespace Device.Models
{
    public class ProductItem
    {
        public string ProductName { get; set; } = "";
        public ushort VID { get; set; }
        public ushort PID { get; set; }
        public string ProductImageName { get; set; } = "";
    }
}
