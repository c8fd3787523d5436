using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Privates.Tests
{
    /// <summary>
    /// The game's statics outlive a test; this puts back what a new process starts with.
    /// </summary>
    static class Fresh
    {
        static readonly string[] GameAssemblies = { "IxvaZa", "AGX", "PrivatesDLL", "Privates" };

        /// <summary>
        /// Every static field of the game's four assemblies goes back to its default, then each
        /// type's static initialiser runs again. An initialiser that reads a type not yet set up
        /// again fails, and runs again once the others have.
        /// </summary>
        public static void Engine()
        {
            ConsoleInput.Reset();
            typeof(ConsoleScreen).GetProperty("LastLine", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, string.Empty);
            List<Type> types = GameAssemblies.SelectMany(name => Assembly.Load(name).GetTypes())
                .Where(type => !type.ContainsGenericParameters).ToList();
            // A type not yet set up runs its initialiser first, as it would on its first use.
            foreach (Type type in types)
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (Type type in types)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            List<Type> pending = types.Where(type => type.TypeInitializer != null).ToList();
            while (pending.Count > 0)
            {
                List<Type> failed = pending.Where(type => !Initialise(type)).ToList();
                if (failed.Count == pending.Count)
                    throw new InvalidOperationException("No static initialiser of " + string.Join(", ", failed) + " runs");
                pending = failed;
            }
        }

        static bool Initialise(Type type)
        {
            try
            {
                type.TypeInitializer.Invoke(null, null);
                return true;
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }
    }
}
