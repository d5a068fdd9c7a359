/*
 * Frame layout whose height is measured with the same constraint as its width.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Nordador.Views
{
    public class SquareFrameLayout : FrameLayout
    {
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The width spec is passed for both dimensions, so an exact width of 300 gives a 300
            // by 300 layout, whatever the parent asked for the height.
            base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
        }

        public SquareFrameLayout(Context context) : base(context)
        {
        }

        public SquareFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public SquareFrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
    }
}
