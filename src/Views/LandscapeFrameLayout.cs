/*
 * Frame layout whose height is derived from its width at a fixed ratio.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Nordador.Views
{
    public class LandscapeFrameLayout : FrameLayout
    {
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Height is the width divided by 1.2307693, rounded to the nearest integer, and keeps
            // the width's measure mode. For example, an exact width of 320 gives an exact height
            // of 260.
            heightMeasureSpec = MeasureSpec.MakeMeasureSpec(Convert.ToInt32(MeasureSpec.GetSize(widthMeasureSpec) / 1.2307693f), MeasureSpec.GetMode(widthMeasureSpec));

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        public LandscapeFrameLayout(Context context) : base(context)
        {
        }

        public LandscapeFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LandscapeFrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
    }
}
