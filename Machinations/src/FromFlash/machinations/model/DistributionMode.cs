/*
 * Three distribution modes; None is zero and so the default value.
 */
namespace Machinations.FromFlash.machinations.model

{
    public enum DistributionMode
    {
        None, Instantaneous, FixedSpeed
    }
}
