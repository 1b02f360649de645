/*
 * Names two bullet kinds; an unset BulletType field reads as CircleBullet.
 */
namespace valdetor.AMCharts
{
    public enum BulletType
    {
        CircleBullet,
        LabelBullet
    }
}
