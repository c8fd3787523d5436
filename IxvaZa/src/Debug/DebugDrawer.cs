using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxvaZa.Debug
{
    /// <summary>
    /// Collects the debug lines the code adds during a frame. Nothing is drawn: Draw ends the
    /// frame and lets its lines go.
    /// </summary>
    public class DebugDrawer
    {
        public struct Line
        {
            public Vector3 Start;
            public Vector3 End;
            public Color Color;
        }

        private static readonly DebugDrawer _instance = new DebugDrawer();

        public static DebugDrawer Instance
        {
            get { return _instance; }
        }

        public List<Line> Lines = new List<Line>();

        public void AddLine(Vector3 start, Vector3 end, Color color)
        {
            Line line;
            line.Start = start;
            line.End = end;
            line.Color = color;
            Lines.Add(line);
        }

        public void Draw(GameTime gameTime)
        {
            Lines.Clear();
        }
    }
}
