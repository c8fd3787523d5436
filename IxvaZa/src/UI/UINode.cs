/*
 * Base for steps of a UI script read from XML. Create picks a subclass from the text of the
 * element's first child, and Load then walks every child: Action elements set the Action enum and
 * all others go to the DoParam override. Subclasses override PerformAction for their work and
 * ShouldContinue to report whether to move on; the base does nothing and returns true.
 */
using System;
using System.Xml;

namespace IxvaZa.UI
{
    public class UINode
    {
        public UIActions Action;
        public UIAnim Anim;
        public int nID;

        /// <summary>
        /// Relies on the step type being the first child, whatever that child's name; unknown text
        /// returns null, and the new node holds no parameters until Load is called.
        /// </summary>
        public static UINode Create(XmlNode Node)
        {
            switch (Node.FirstChild.InnerText)
            {
                case "ColorTo":
                    return new IxvaZa.UI.Nodes.ColorToNode();

                case "SetColor":
                    return new IxvaZa.UI.Nodes.SetColorNode();

                case "CreateItem":
                    return new IxvaZa.UI.Nodes.CreateItemNode();

                case "DeleteItem":
                    return new IxvaZa.UI.Nodes.DeleteItemNode();

                case "HoldUntil":
                    return new IxvaZa.UI.Nodes.HoldUntilNode();

                case "MoveTo":
                    return new IxvaZa.UI.Nodes.MoveToNode();

                case "SetPosition":
                    return new IxvaZa.UI.Nodes.SetPositionNode();

                case "SetSize":
                    return new IxvaZa.UI.Nodes.SetSizeNode();

                case "SizeTo":
                    return new IxvaZa.UI.Nodes.SizeToNode();

                case "SetValue":
                    return new IxvaZa.UI.Nodes.SetValueNode();

                case "HoldFor":
                    return new IxvaZa.UI.Nodes.HoldForNode();

                case "Goto":
                    return new IxvaZa.UI.Nodes.GotoNode();

                case "GotoAnim":
                    return new IxvaZa.UI.Nodes.GotoAnimNode();
                default:
                    return default(UINode);
            }
        }

        /// <summary>
        /// Text not in the list leaves Action unchanged.
        /// </summary>
        private void SetAction(XmlNode Node)
        {
            switch (Node.InnerText)
            {
                case "ColorTo":
                    this.Action = UIActions.ColorTo;
                    return;
                case "SetColor":
                    this.Action = UIActions.SetColor;
                    return;
                case "CreateItem":
                    this.Action = UIActions.CreateItem;
                    return;
                case "DeleteItem":
                    this.Action = UIActions.DeleteItem;
                    return;
                case "HoldUntil":
                    this.Action = UIActions.HoldUntil;
                    return;
                case "MoveTo":
                    this.Action = UIActions.MoveTo;
                    return;
                case "HoldFor":
                    this.Action = UIActions.HoldFor;
                    return;
                case "SetPosition":
                    this.Action = UIActions.SetPosition;
                    return;
                case "SetValue":
                    this.Action = UIActions.SetValue;
                    return;
                case "SetSize":
                    this.Action = UIActions.SetSize;
                    return;
                case "SizeTo":
                    this.Action = UIActions.SizeTo;
                    return;
                case "Goto":
                    this.Action = UIActions.Goto;
                    return;
                case "GotoAnim":
                    this.Action = UIActions.GotoAnim;
                    return;
            }
        }

        public virtual void DoParam(XmlNode Node)
        {
        }

        /// <summary>
        /// Children are handled in document order, so a parameter repeated later overwrites an
        /// earlier one in subclasses that simply assign, such as HoldUntilNode.
        /// </summary>
        public void Load(XmlNode Node)
        {
            for (XmlNode node = Node.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.Name == "Action")
                    SetAction(node);
                else
                    DoParam(node);
            }
        }

        public virtual void PerformAction()
        {
        }

        public virtual bool ShouldContinue()
        {
            return true;
        }

        /// <summary>
        /// A name containing '{' is treated as '{key}': the first and last characters are removed
        /// and the key is looked up in ScreenUIManager.ValueMap. '{Score}' returns the stored value
        /// for 'Score', or 'Score' itself when none exists; names without '{' come back unchanged.
        /// </summary>
        protected string ParseNodeName(string Name)
        {
            if (Name.IndexOf("{") != -1)
            {
                Name = Name.Substring(1, Name.Length - 2);
                if (ScreenUIManager.ValueMap.ContainsKey(Name))
                    return ScreenUIManager.ValueMap[Name];
                else
                    return Name;
            }
            return Name;
        }
    }
}
