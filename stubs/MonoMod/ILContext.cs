// Stand-in for MonoMod's ILContext (MonoMod.Cil, the IL hook library): the editable Cecil body of a hooked method.
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using System.Collections.Generic;

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }

        public MethodBody Body => Method.Body;

        public Collection<Instruction> Instrs => Body.Instructions;

        public ILProcessor IL { get; }

        // Cecil references the cursor emitted, mapped to the real members they stand for.
        internal readonly Dictionary<MemberReference, System.Reflection.MemberInfo> Refs = new Dictionary<MemberReference, System.Reflection.MemberInfo>();

        internal ILContext(MethodDefinition method)
        {
            Method = method;
            IL = method.Body.GetILProcessor();
        }
    }
}
