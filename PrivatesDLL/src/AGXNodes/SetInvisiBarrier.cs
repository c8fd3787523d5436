/*
 * Confines the captain horizontally by writing the constructor's bounds into Captain's MinX and
 * MaxX when run or quick-run, then returns the base Process result.
 */
using System;
using System.Xml;
using AGX;

namespace Privates.AGXNodes
{
    public class SetInvisiBarrier : BaseNode
    {
        private float minx;
        private float maxx;

        public SetInvisiBarrier (float minX, float maxX)
            : base()
        {
            minx = minX;
            maxx = maxX;
        }

        /// <summary>
        /// The bounds are not serialized: the loop reads nothing and the Xml property adds nothing,
        /// so they come only from the constructor.
        /// </summary>
        public override void LoadFromXml(XmlNode node)
        {
            foreach (XmlNode n in node)
            {
            }

            base.LoadFromXml(node);
        }

        public override string Xml
        {
            get
            {
                return base.Xml;
            }
        }

        public override void DoQuickRun()
        {
            Process();
        }

        public override NodeActionData Process()
        {
            Captain.Get().MinX = minx;
            Captain.Get().MaxX = maxx;

            return base.Process();
        }
    }
}
