// Stand-in for the Xceed.Wpf.Toolkit package, which the package registry here does not serve:
// only the members that Machinations uses, written from its callers.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?>
    {
        public IntegerUpDown() : base(int.MaxValue)
        {
        }

        protected override int? Parse(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : (int?) null;
        }

        protected override int? Add(int? value, int step)
        {
            return (int) System.Math.Max(int.MinValue, System.Math.Min(int.MaxValue, (long) (value ?? 0) + step));
        }
    }
}
