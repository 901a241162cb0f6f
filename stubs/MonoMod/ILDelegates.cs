// Stand-in for MonoMod's delegate table behind ILCursor.EmitDelegate: holds the delegates IL edits call, by id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MonoMod.Cil
{
    internal static class ILDelegates
    {
        private static readonly List<Delegate> table = new List<Delegate>();
        private static readonly Type[] funcs = { typeof(Func<>), typeof(Func<,>), typeof(Func<,,>), typeof(Func<,,,>), typeof(Func<,,,,>) };
        private static readonly Type[] actions = { typeof(Action), typeof(Action<>), typeof(Action<,>), typeof(Action<,,>), typeof(Action<,,,>) };

        // Stores the delegate (as a Func/Action) and gives its id and the invoker that calls it.
        internal static int Add(Delegate del, out MethodInfo invoker)
        {
            MethodInfo invoke = del.GetType().GetMethod("Invoke");
            Type[] parameters = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
            bool isFunc = invoke.ReturnType != typeof(void);
            if (parameters.Length > 4 || parameters.Any(p => p.IsByRef))
                throw new NotSupportedException("EmitDelegate takes up to 4 parameters, none by reference");
            Type[] args = isFunc ? parameters.Append(invoke.ReturnType).ToArray() : parameters;
            Type plain = args.Length == 0 ? typeof(Action) : (isFunc ? funcs : actions)[parameters.Length].MakeGenericType(args);
            if (del.GetType() != plain)
                del = Delegate.CreateDelegate(plain, del, invoke);
            invoker = typeof(ILDelegates).GetMethod((isFunc ? "Func" : "Action") + parameters.Length, BindingFlags.NonPublic | BindingFlags.Static);
            if (args.Length > 0)
                invoker = invoker.MakeGenericMethod(args);
            lock (table)
            {
                table.Add(del);
                return table.Count - 1;
            }
        }

        private static Delegate Get(int id)
        {
            lock (table)
                return table[id];
        }

        internal static TR Func0<TR>(int id) => ((Func<TR>)Get(id))();

        internal static TR Func1<T1, TR>(T1 a, int id) => ((Func<T1, TR>)Get(id))(a);

        internal static TR Func2<T1, T2, TR>(T1 a, T2 b, int id) => ((Func<T1, T2, TR>)Get(id))(a, b);

        internal static TR Func3<T1, T2, T3, TR>(T1 a, T2 b, T3 c, int id) => ((Func<T1, T2, T3, TR>)Get(id))(a, b, c);

        internal static TR Func4<T1, T2, T3, T4, TR>(T1 a, T2 b, T3 c, T4 d, int id) => ((Func<T1, T2, T3, T4, TR>)Get(id))(a, b, c, d);

        internal static void Action0(int id) => ((Action)Get(id))();

        internal static void Action1<T1>(T1 a, int id) => ((Action<T1>)Get(id))(a);

        internal static void Action2<T1, T2>(T1 a, T2 b, int id) => ((Action<T1, T2>)Get(id))(a, b);

        internal static void Action3<T1, T2, T3>(T1 a, T2 b, T3 c, int id) => ((Action<T1, T2, T3>)Get(id))(a, b, c);

        internal static void Action4<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d, int id) => ((Action<T1, T2, T3, T4>)Get(id))(a, b, c, d);
    }
}
