// Stand-in for MonoMod's ILPatternMatchingExt (MonoMod.Cil): instruction predicates for ILCursor searches.
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;

namespace MonoMod.Cil
{
    public static class ILPatternMatchingExt
    {
        public static bool MatchLdloc(this Instruction instr, out int index) => MatchIndexed(instr, OpCodes.Ldloc, OpCodes.Ldloc_S, OpCodes.Ldloc_0, out index);

        public static bool MatchStloc(this Instruction instr, int index) => instr.MatchStloc(out int i) && i == index;

        public static bool MatchStloc(this Instruction instr, out int index) => MatchIndexed(instr, OpCodes.Stloc, OpCodes.Stloc_S, OpCodes.Stloc_0, out index);

        public static bool MatchLdarg(this Instruction instr, int index) => MatchIndexed(instr, OpCodes.Ldarg, OpCodes.Ldarg_S, OpCodes.Ldarg_0, out int i) && i == index;

        public static bool MatchLdfld<T>(this Instruction instr, string name) =>
            instr.OpCode == OpCodes.Ldfld && instr.Operand is FieldReference f && f.Name == name && Is(f.DeclaringType, typeof(T));

        public static bool MatchSub(this Instruction instr) => instr.OpCode == OpCodes.Sub;

        public static bool MatchLdcR4(this Instruction instr, float value) => instr.OpCode == OpCodes.Ldc_R4 && (float)instr.Operand == value;

        public static bool MatchCallOrCallvirt<T>(this Instruction instr, string name) =>
            (instr.OpCode == OpCodes.Call || instr.OpCode == OpCodes.Callvirt) && instr.Operand is MethodReference m && m.Name == name && Is(m.DeclaringType, typeof(T));

        // Long form, short form (operand) or one of the four macro forms (x.0 to x.3, consecutive opcodes).
        private static bool MatchIndexed(Instruction instr, OpCode longForm, OpCode shortForm, OpCode zero, out int index)
        {
            OpCode op = instr.OpCode;
            index = 0;
            if (op == longForm || op == shortForm)
                index = instr.Operand is VariableReference v ? v.Index : ((ParameterDefinition)instr.Operand).Sequence;
            else if (op.Size == 1 && op.Value >= zero.Value && op.Value < zero.Value + 4)
                index = op.Value - zero.Value;
            else
                return false;
            return true;
        }

        private static bool Is(TypeReference type, Type t) => type.FullName == t.FullName.Replace('+', '/');
    }
}
