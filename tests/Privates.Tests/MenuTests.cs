/*
 * Tests SuperMenu and screen UI animations by driving them directly, frame by frame, with no game
 * loop. The shared TimerManager is always advanced before the menu or ScreenUIManager updates with
 * the same elapsed time. Presses go through control system 0, and each Press holds the button for
 * one update and then lets the lockout run out before any assertion. Each test starts from the
 * engine state that Fresh.Engine sets up.
 */
using System;
using System.Xml;
using IxvaZa.Control;
using IxvaZa.UI;
using IxvaZa.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Privates.Tests
{
    /// <summary>
    /// SuperMenu as the screens use it: items added after the font, Update once a frame, input
    /// from control systems 0 and 1, and the shared timer advanced by TimerManager. Also the
    /// screen elements that UI animations create and move.
    /// </summary>
    public class MenuTests
    {
        public MenuTests()
        {
            // xUnit builds a new instance for every test, so this reset runs before each one and
            // no menu, timer or element state carries over between tests.
            Fresh.Engine();
        }

        private static readonly SpriteFont Font = new ContentManager(null).Load<SpriteFont>("MainMenuFont5");
        private static readonly Color Purple = new Color(148, 17, 77);

        /// <summary>
        /// Builds a menu whose items all share the same four-argument colour set. DefaultFont is
        /// set before any Add, in the order the screens use.
        /// </summary>
        private static SuperMenu TextMenu(params string[] names)
        {
            SuperMenu menu = new SuperMenu();
            menu.DefaultFont = Font;
            foreach (string name in names)
            {
                menu.Add(new SuperMenuTextItem(name, Purple, Color.White, Color.Black, 0));
            }
            return menu;
        }

        private static void Frame(SuperMenu menu, int milliseconds)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(milliseconds);
            // Timers are advanced before the menu updates, so the menu reads times that already
            // include this step.
            TimerManager.Instance.Update(new GameTime(step, step, step, step));
            menu.Update(new GameTime(step, step, step, step));
        }

        /// <summary>
        /// One press of a button on control system 0, then enough frames for the menu's lockout
        /// timer to run out.
        /// </summary>
        private static void Press(SuperMenu menu, ControlSystemButtons button)
        {
            ControlSystem keys = Manager.Get().Systems[0];
            keys.SetPressed(button, true);
            // A GameTime with zero elapsed time makes the menu read the press without moving any
            // timer forward.
            menu.Update(new GameTime());
            keys.SetPressed(button, false);
            Frame(menu, 150);
            // This zero-length frame gives the menu one more update after the 150 ms step, with no
            // further time passing.
            Frame(menu, 0);
        }

        [Fact]
        public void DownAndUpMoveTheSelectionAndWrapAtTheEnds()
        {
            SuperMenu menu = TextMenu("Play", "Options", "Exit");
            // The first 150 ms lets the opening lockout expire, so the first press is not ignored.
            Frame(menu, 150);

            Press(menu, ControlSystemButtons.Down);
            Assert.Equal("Options", (menu.Selected as SuperMenuTextItem).Text);
            Press(menu, ControlSystemButtons.Down);
            // Trace: one Down takes index 0 to 1 ("Options"), the next to 2, and this one wraps to
            // 0. Up from 0 then wraps to 2 ("Exit").
            Press(menu, ControlSystemButtons.Down);
            Assert.Equal(0, menu.SelectedIndex);
            Press(menu, ControlSystemButtons.Up);
            Assert.Equal("Exit", (menu.Selected as SuperMenuTextItem).Text);
        }

        [Fact]
        public void TheSelectedItemGrowsThroughItsTimerAndTheOldOneShrinksBack()
        {
            SuperMenu menu = TextMenu("Play", "Exit");
            // Item 1 is not selected and has run no frames yet, so its width is the unscaled one.
            int plain = menu.Items[1].GetBounds().Width;

            // A 50 ms frame stops part-way through the selected item's growth, which gives the
            // middle value.
            Frame(menu, 50);
            int halfway = menu.Items[0].GetBounds().Width;
            Frame(menu, 100);
            Frame(menu, 0);
            int grown = menu.Items[0].GetBounds().Width;

            Assert.True(plain < halfway && halfway < grown, plain + " " + halfway + " " + grown);

            Press(menu, ControlSystemButtons.Down);
            // A single Press (150 ms plus a zero frame) is enough for item 0 to return fully to
            // plain and for item 1 to reach the full grown width.
            Assert.Equal(plain, menu.Items[0].GetBounds().Width);
            Assert.Equal(grown, menu.Items[1].GetBounds().Width);
        }

        [Fact]
        public void RightAndLeftStepTheOptionAndStopAtTheEnds()
        {
            SuperMenu menu = new SuperMenu();
            menu.DefaultFont = Font;
            SuperMenuOptionItem volume = new SuperMenuOptionItem(menu, "Music Volume", Purple, Color.White, Color.Black);
            menu.Add(volume);
            menu.Add(new SuperMenuTextItem("Save", Purple, Color.White, Color.Black));
            volume.Options.Add("0");
            volume.Options.Add("1");
            volume.Options.Add("2");
            // The option starts in the middle, so both ends can be reached. Right goes 1 to 2 and
            // stays at 2; three Lefts go 2, 1, 0, 0.
            volume.SelectedOption = 1;
            Frame(menu, 150);

            Press(menu, ControlSystemButtons.Right);
            Assert.Equal(2, volume.SelectedOption);
            Press(menu, ControlSystemButtons.Right);
            Assert.Equal(2, volume.SelectedOption);
            Press(menu, ControlSystemButtons.Left);
            Press(menu, ControlSystemButtons.Left);
            Press(menu, ControlSystemButtons.Left);
            Assert.Equal(0, volume.SelectedOption);

            // Left and right leave a text item and the selection alone.
            Press(menu, ControlSystemButtons.Down);
            Press(menu, ControlSystemButtons.Right);
            Assert.Equal(1, menu.SelectedIndex);
            Assert.Equal(0, volume.SelectedOption);
        }

        private static void UIFrame(int milliseconds)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(milliseconds);
            TimerManager.Instance.Update(new GameTime(step, step, step, step));
            ScreenUIManager.Update(new GameTime(step, step, step, step));
        }

        /// <summary>
        /// A child element on screen stands at its parent's position plus its own; a move starts
        /// from there, with the parent's position counted once, and ends at its target.
        /// </summary>
        [Fact]
        public void AMovedChildElementStartsWhereItStands()
        {
            ScreenUIManager.SetTexture("Blank", new ContentManager(null).Load<Texture2D>("Blank"));
            XmlDocument document = new XmlDocument();
            document.LoadXml("<Anim>"
                + "<Node><Action>CreateItem</Action><Element>Panel</Element><Texture>#Blank</Texture><X>100</X><Y>50</Y></Node>"
                + "<Node><Action>CreateItem</Action><Element>Label</Element><Texture>#Blank</Texture><Parent>Panel</Parent><X>10</X><Y>5</Y></Node>"
                + "<Node><Action>HoldFor</Action><Duration>0</Duration></Node>"
                + "<Node><Action>MoveTo</Action><Element>Label</Element><X>30</X><Y>5</Y><Duration>1</Duration></Node>"
                + "</Anim>");
            UIAnim anim = new UIAnim();
            anim.Load(document.DocumentElement);
            // The anim only advances while Playing is true. It is queued on ToAddAnimList rather
            // than run directly.
            anim.Playing = true;
            ScreenUIManager.ToAddAnimList.Add(anim);

            UIFrame(16);
            UIFrame(16);
            UIFrame(0);
            // The Label sits at the Panel's (100,50) plus its own (10,5), which gives (110,55).
            Assert.Equal(new Vector2(110, 55), ScreenUIManager.ElementMap["Label"].CurrentPos);
            UIFrame(1000);
            // The MoveTo target (30,5) is added to the parent's (100,50) once, which gives
            // (130,55) after a 1000 ms frame.
            Assert.Equal(new Vector2(130, 55), ScreenUIManager.ElementMap["Label"].CurrentPos);
        }
    }
}
