/*
 * Holds the data for one scanned enemy shown on screen, and adds Scale extensions that resize a
 * rectangle by separate X and Y ratios.
 */
using IxvaZa.Maths;
using Microsoft.Xna.Framework;

namespace Privates
{
    public class EnemyOnScreen
    {
        public ScannerEnemyType Type;
        public int Score;
        public RectangleF Rect = RectangleF.Empty;
        public RectangleF TextRect;
        public string Name;
        public string Anim;
        public Vector3 AmbientBonus = Vector3.Zero;
        public Vector3 Position;
        public Vector3 Scale;
        public Vector3 PreRotateTrans;
        public string ActualName;

    }
    public static class Ext
    {
        /// <summary>
        /// X and Width use XRatio, Y and Height use YRatio, so position and size scale together.
        /// </summary>
        public static RectangleF Scale(this RectangleF rect, float XRatio, float YRatio)
        {
            rect.X = rect.X * XRatio;
            rect.Y = rect.Y * YRatio;
            rect.Width = rect.Width * XRatio;
            rect.Height = rect.Height * YRatio;
            return rect;
        }
        public static Rectangle Scale(this Rectangle rect, float XRatio, float YRatio)
        {
            // Each value is cast to int, which truncates toward zero: X 5 with ratio 1.5 gives
            // 7.5, stored as 7.
            rect.X = (int)(rect.X * XRatio);
            rect.Y = (int)(rect.Y * YRatio);
            rect.Width = (int)(rect.Width * XRatio);
            rect.Height = (int)(rect.Height * YRatio);
            return rect;
        }
    }
}
