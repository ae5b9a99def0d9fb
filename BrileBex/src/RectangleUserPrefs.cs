/*
 * Plain settings bag for a rounded, shadowed box: corner radius, shadow size, frame width, fill
 * colour, text font and brush, and margins.
 */
using System.Drawing;

namespace BrileBex
{
    internal class RectangleUserPrefs
    {
        public int radius;
        public int shadow;
        public float transparency;
        public int frame_width;
        public Color backcolor;
        public Pen frame_border;
        public Font txt_font;
        public SolidBrush txt_brush;
        public Rectangle margins;
        /// <summary>
        /// Defaults: radius 10, shadow 3 and frame width 2. The border pen is built from
        /// frame_width so its thickness matches.
        /// </summary>
        public RectangleUserPrefs()
        {
            radius = 10;
            shadow = 3;
            frame_width = 2;
            transparency = 0.5f;
            backcolor = Color.Bisque;
            txt_brush = new SolidBrush(Color.Black);
            txt_font = new Font("Arial", 10);
            frame_border = new Pen(Color.Brown, frame_width);
        }
    }
}
