// Stand-in for the Xceed.Wpf.Toolkit package, which the package registry here does not serve:
// only the members that Machinations uses, written from its callers.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class ShortUpDown : UpDownBase<short?>
    {
        public ShortUpDown() : base(short.MaxValue)
        {
        }

        protected override short? Parse(string text)
        {
            short value;
            return short.TryParse(text, out value) ? value : (short?) null;
        }

        protected override short? Add(short? value, int step)
        {
            return (short) System.Math.Max(short.MinValue, System.Math.Min(short.MaxValue, (value ?? 0) + step));
        }
    }
}
