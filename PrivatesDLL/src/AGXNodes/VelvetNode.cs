/*
 * Node that looks up a velvet rope by name and either tips it or sets its Active flag, only while
 * not yet Processed, then continues.
 */
namespace Privates.AGXNodes {
    using AGX;

    public class VelvetNode : BaseNode {
        private string Name;
        public bool Enable;
        public bool Drop = true;

        public VelvetNode(string name) {
            Name = name;
        }

        /// <summary>
        /// This constructor turns Drop off, so Process sets Active to Enable instead of tipping the
        /// rope.
        /// </summary>
        public VelvetNode(string name, bool Enable) {
            Name = name;
            this.Enable = Enable;
            this.Drop = false;
        }

        public override void DoQuickRun() {
            this.Process();
        }

        public override NodeActionData Process() {
            if (!Processed) {
                VelvetRopes rope = null;
                // There is no break, so with duplicate names the last match wins; no match leaves
                // every rope as it was.
                foreach (var velvet in VelvetRopes.VelvetRopeList) {
                    if (velvet.Name == Name) {
                        rope = velvet;
                    }
                }
                if (rope != null) {
                    if (Drop) {
                        rope.Tip();
                    }
                    else {
                        rope.Active = Enable;
                    }
                }
            }
            return new NodeActionData(NodeAction.Continue);
        }
    }
}
