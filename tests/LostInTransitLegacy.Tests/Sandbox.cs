using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Host;

namespace LostInTransitLegacy.Tests
{
    /// <summary>
    /// Runs a test body inside a fresh load context holding its own copy of the stand-ins and the
    /// plugin, so each test starts a new game, as a new process of the game would.
    /// </summary>
    public static class Sandbox
    {
        private sealed class Context : AssemblyLoadContext
        {
            public Context() : base(true) { }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return name.Name.StartsWith("xunit") || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
            }
        }

        /// <summary>Lays out a new game folder, then runs the body in a new context with that folder.</summary>
        public static void Run(Action<string> body, bool withLookingGlass = true)
        {
            string gameDir = Path.Combine(Path.GetTempPath(), "lit-game-" + Guid.NewGuid().ToString("N"));
            GameHost.LayOut(gameDir, withLookingGlass);
            try
            {
                var context = new Context();
                Type type = context.LoadFromAssemblyPath(body.Method.DeclaringType.Assembly.Location)
                    .GetType(body.Method.DeclaringType.FullName, true);
                MethodInfo method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                object target = method.IsStatic ? null : Activator.CreateInstance(type, true);
                try
                {
                    method.Invoke(target, new object[] { gameDir });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                finally
                {
                    context.Unload();
                }
            }
            finally
            {
                Directory.Delete(gameDir, true);
            }
        }
    }
}
