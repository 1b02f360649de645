/*
 * Plain settings holder for a chart bullet: an on/off flag plus optional position offsets and font
 * size.
 */
namespace valdetor.SuperCharts
{
    public class SuperBulletSettings
    {
        public bool Enabled { get; set; }
        public double? LocationX { get; set; }
        public double? LocationY { get; set; }
        public double? DX { get; set; }
        public double? DY { get; set; }
        public int? FontSize { get; set; }
    }
}
