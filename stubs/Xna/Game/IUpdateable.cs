// Stand-in for XNA Framework 3.1: a component the game updates each step.
using System;

namespace Microsoft.Xna.Framework
{
    public interface IUpdateable
    {
        bool Enabled { get; }

        int UpdateOrder { get; }

        event EventHandler EnabledChanged;

        event EventHandler UpdateOrderChanged;

        void Update(GameTime gameTime);
    }
}
