using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IxvaZa.States
{
    public class State
    {
        //Enter, During, and Exit. use these to initialize, update and exit the state respectively. 
        //Any of these three can return a new state to add to the stack (like a finite state machine)
        //Or can signal the Stack to Pop() the state 
        public virtual StateAction Enter(GameTime gameTime)
        {
            // All base stages return Continue, so a subclass only overrides the stages it uses.
            return StateAction.Continue;
        }
        public virtual StateAction During(GameTime gameTime)
        {
            return StateAction.Continue;
        }
        public virtual StateAction Exit(GameTime gameTime)
        {
            return StateAction.Continue;
        }
        public virtual void Draw(SpriteBatch batch, GameTime gameTime, Stage stage)
        {

        }
        //overriding GetNext makes it so that the next state in the stack is the return of this function if it's not null.
        public virtual State OverrideGetNext()
        {
            return null;
        }
        /// <summary>
        /// The default keeps this same instance. An override may return a different State to use in
        /// its place.
        /// </summary>
        public virtual State Reset()
        {
            return this;
        }
        /// <summary>
        /// Routes one tick to Enter, During or Exit by stage. Any other Stage value runs nothing
        /// and returns Continue, the same result as the base stage methods.
        /// </summary>
        public StateAction Update(GameTime gameTime, Stage stage)
        {
            switch (stage)
            {
                case Stage.Enter:
                    return Enter(gameTime);
                case Stage.During:
                    return During(gameTime);
                case Stage.Exit:
                    return Exit(gameTime);
            }
            return StateAction.Continue;
        }
    };
}
