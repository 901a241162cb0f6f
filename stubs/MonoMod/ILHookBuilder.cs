// Stand-in for MonoMod's IL hook machinery (MonoMod.RuntimeDetour's ILHook): reads a method's IL with Mono.Cecil, runs
// the manipulators over it and gives the edited body as a delegate (a DynamicMethod, no native detour).
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace MonoMod.Cil
{
    public static class ILHookBuilder
    {
        // For an instance method the delegate's first parameter is `this` (an open instance delegate).
        public static TDelegate Build<TDelegate>(MethodInfo body, IReadOnlyList<ILContext.Manipulator> manipulators) where TDelegate : Delegate
        {
            if (manipulators == null || manipulators.Count == 0)
                return (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), body);
            string path = body.DeclaringType.Assembly.Location;
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException($"IL hook on {body.Name}: {body.DeclaringType.Assembly.GetName().Name} was not loaded from a file");
            // Read from a copy in memory, so the loaded file is not held open.
            var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)),
                new ReaderParameters(ReadingMode.Deferred) { ReadSymbols = false });
            var method = (MethodDefinition)module.LookupToken(body.MetadataToken);
            var context = new ILContext(method);
            var originalLocals = method.Body.Variables.ToList();
            foreach (var manipulator in manipulators)
                manipulator(context);
            return (TDelegate)new ILTranslator(body, context, originalLocals).Compile().CreateDelegate(typeof(TDelegate));
        }
    }
}
