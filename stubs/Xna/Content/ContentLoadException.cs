// Stand-in for XNA Framework 3.1: thrown when an asset cannot be loaded as the type asked for.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }
}
