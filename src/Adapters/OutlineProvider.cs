/*
 * Gives views a rounded-rectangle outline with 10 dp corners, converted to pixels through the
 * Context field, which must be set before GetOutline runs.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Nordador.Adapters
{
    public class OutlineProvider : ViewOutlineProvider
    {

        public Context Context;

        public override void GetOutline(View view, Outline outline)
        {
            outline.SetRoundRect(0, 0, view.Width, view.Height, DpToPixels(10));
        }

        private float DpToPixels(float dp)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Context.Resources.DisplayMetrics);
        }
    }
}
