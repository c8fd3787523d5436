using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace IxvaZa.States
{
    public class State
    {
        //Enter, During, and Exit. use these to initialize, update and exit the state respectively. 
        //Each returns a StateAction: Continue moves the StateMachine on to the next stage,
        //None keeps this stage for the next Update.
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
        //overriding OverrideGetNext makes its return, if not null, the next state to run instead of the next state in the list.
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
