/*
 * Runs a list of menu items with one selected entry, laid out and drawn each frame. Update moves
 * the selection from the first two control systems, and one shared Timer both blocks further
 * navigation and drives the items' select and deselect animations; pressing A on the menu system
 * sets HasSelected. Draw calls Paginate first, which stacks items from a given point and shifts
 * them for an alignment, then draws each item as selected or unselected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvaZa.Assets;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxvaZa.Control;
using IxvaZa.Utility;
using IxvaZa.Graphics;

namespace IxvaZa.UI
{
    public class SuperMenu
    {
        public SpriteFont DefaultFont;
        public bool AllowInput = true;

        public int SelectedIndex;
        /// <summary>
        /// Null when SelectedIndex is outside the list, including when the list is empty.
        /// </summary>
        public SuperMenuItem Selected
        {
            get
            {
                if (SelectedIndex >= Items.Count ||
                    SelectedIndex < 0)
                    return null;

                return Items[SelectedIndex];
            }
        }


        MouseState MouseLastState;


        public List<SuperMenuItem> Items = new List<SuperMenuItem>();
        /// <summary>
        /// Shared by the menu and every item it is handed to, so restarting it restarts the
        /// transition of any item still holding it.
        /// </summary>
        public IxvaZa.Utility.Timer timer = new IxvaZa.Utility.Timer();

        public int PixelPaddingBetweenItems;
        public SuperMenuFlowDirection FlowDirection;

        public bool HasSelected;

        private bool bDirty = true;

        public SuperMenu()
        {
            MouseLastState = Mouse.GetState();
        }

        /// <summary>
        /// DefaultFont is copied onto text items as they are added, so it must be set before Add to
        /// take effect. The first item added is selected at once with a 100 ms transition.
        /// </summary>
        public void Add(SuperMenuItem Item)
        {
            if (Item is ISupportsText)
            {
                (Item as ISupportsText).Font = DefaultFont;
            }
            Items.Add(Item);

            if (Items.Count == 1)
            {
                timer.MillisecondsUntilExpire = 100;
                timer.Start();

                Item.OnSelect(timer);
            }

            bDirty = true;

        }

        public void Draw(SpriteBatch Batch, Point Pos, AlignedTo Align)
        {
            Paginate(Pos, Align);
            int i = 0;

            foreach (SuperMenuItem item in Items)
            {
                if (i == SelectedIndex)
                {
                    item.DrawSelected(Batch);
                }
                else
                {
                    item.DrawUnselected(Batch);
                }
                i++;
            }
        }

        public void Update(GameTime gameTime)
        {
            foreach (SuperMenuItem item in Items)
            {
                item.Update(gameTime);
            }

            // Needs at least two control systems; either one can navigate.
            ControlSystem cs = IxvaZa.Control.Manager.Get().Systems[0];
            ControlSystem cs2 = IxvaZa.Control.Manager.Get().Systems[1];

            bDirty = true;

            // A new move is accepted only once the previous 100 ms transition, or 30 ms after left
            // or right, has expired; navigating needs a non-empty list.
            if(!timer.Running && AllowInput)
            {
                // The outgoing and incoming items get the same timer, so one shrinks back while
                // the other grows in step. With three items, moving down from index 2 wraps to 0
                // and moving up from 0 wraps to 2.
                if (cs.PressedLeftThumbDown() || cs2.PressedLeftThumbDown() )
                {
                    timer.MillisecondsUntilExpire = 100;
                    Items[SelectedIndex].OnDeselect(timer);
                    SelectedIndex++;
                    if (SelectedIndex >= Items.Count)
                        SelectedIndex = 0;
                    Items[SelectedIndex].OnSelect(timer);
                    timer.Start();
                }

                if (cs.PressedLeftThumbUp() || cs2.PressedLeftThumbUp())
                {
                    timer.MillisecondsUntilExpire = 100;
                    Items[SelectedIndex].OnDeselect(timer);
                    SelectedIndex--;
                    if (SelectedIndex < 0)
                        SelectedIndex = Items.Count - 1;
                    Items[SelectedIndex].OnSelect(timer);
                    timer.Start();
                }

                // Left and right are passed only to SuperMenuOptionItem entries; for any other
                // item just the 30 ms lockout starts.
                if (cs.PressedLeftThumbRight() || cs2.PressedLeftThumbRight())
                {
                    timer.MillisecondsUntilExpire = 30;

                    if (Items[SelectedIndex] is SuperMenuOptionItem)
                        (Items[SelectedIndex] as SuperMenuOptionItem).OnRight();

                    timer.Start();
                }

                if (cs.PressedLeftThumbLeft() || cs2.PressedLeftThumbLeft())
                {
                    timer.MillisecondsUntilExpire = 30;

                    if (Items[SelectedIndex] is SuperMenuOptionItem)
                        (Items[SelectedIndex] as SuperMenuOptionItem).OnLeft();

                    timer.Start();
                }
            }

            // Confirming is not held back by the timer, and HasSelected stays true until other
            // code clears it.
            if (AllowInput && IxvaZa.Control.Manager.GetSystem(ControlSystems.Menus).Pressed(ControlSystemButtons.A))
            {
                HasSelected = true; 
            }

            MouseLastState = Mouse.GetState();
  

            
        }

        /// <summary>
        /// Items are first stacked from Pos, each placed below the previous by its height plus
        /// PixelPaddingBetweenItems; with any flow other than Down they all share Pos.
        /// AtLeastAsBigAs then supplies the block's size for the alignment shifts that follow.
        /// </summary>
        public void Paginate(Point Pos, AlignedTo Align)
        {
            Rectangle AtLeastAsBigAs = Rectangle.Empty;
            if (this.Items.Count > 0)
            {
                AtLeastAsBigAs = this.Items[0].GetBounds();
            }
            
            AtLeastAsBigAs.X += Pos.X;
            AtLeastAsBigAs.Y += Pos.Y;

            foreach (SuperMenuItem item in this.Items)
            {
                item.LastPaginatedPositionTopLeft = new Vector2(Pos.X, Pos.Y);

                // Reads the position just assigned, so that assignment must come first.
                AtLeastAsBigAs = AtLeastAsBigAs.Add(item.GetLastPaginatedBounds());

                switch (FlowDirection)
                {
                    case SuperMenuFlowDirection.Down:
                        Pos.Y += item.GetBounds().Height;
                        Pos.Y += PixelPaddingBetweenItems;
                        break;
                }
            }

            switch (Align)
            {
                case AlignedTo.TopCenter:
                case AlignedTo.BottomCenter:
                case AlignedTo.CenterCenter:
                    // The net effect centres each item on Pos.X: for a block 200 wide and an item
                    // 120 wide, X moves +40 then -100, ending 60 left of Pos.X, half the item's
                    // width.
                    foreach (SuperMenuItem item in Items)
                    {
                        int width = AtLeastAsBigAs.Width - item.GetBounds().Width;
                        item.LastPaginatedPositionTopLeft.X += width / 2;
                        item.LastPaginatedPositionTopLeft.X -= AtLeastAsBigAs.Width / 2;
                    }
                    break;

            }

            switch (Align)
            {
                case AlignedTo.BottomLeft:
                case AlignedTo.BottomRight:
                case AlignedTo.BottomCenter:
                    foreach (SuperMenuItem item in Items)
                    {
                        // Bottom alignments move the whole block up by its height, so Pos marks
                        // its bottom edge; the centre cases below move it up by half.
                        item.LastPaginatedPositionTopLeft.Y -= AtLeastAsBigAs.Height;
                    }
                    break;
            }

            switch (Align)
            {
                case AlignedTo.LeftCenter:
                case AlignedTo.RightCenter:
                case AlignedTo.CenterCenter:
                    foreach (SuperMenuItem item in Items)
                    {
                        item.LastPaginatedPositionTopLeft.Y -= AtLeastAsBigAs.Height / 2;
                    }
                    break;
            }

            bDirty = false;
        }
    }
}
