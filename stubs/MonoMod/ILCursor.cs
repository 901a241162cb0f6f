// Stand-in for MonoMod's ILCursor and MoveType (MonoMod.Cil): finds instruction patterns in an ILContext and inserts code.
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Reflection;

namespace MonoMod.Cil
{
    public enum MoveType
    {
        Before,
        After,
        // Like After, and branches to the next instruction are moved to the first emitted one.
        AfterLabel
    }

    public class ILCursor
    {
        private readonly ILContext context;
        private int index;
        private bool skipNext;
        private Instruction labelTarget;

        public ILCursor(ILContext context)
        {
            this.context = context;
        }

        public int Index
        {
            get => index;
            set
            {
                if (value < 0 || value > context.Instrs.Count)
                    throw new ArgumentOutOfRangeException(nameof(value));
                index = value;
                skipNext = false;
                labelTarget = null;
            }
        }

        public Instruction Next => index < context.Instrs.Count ? context.Instrs[index] : null;

        // Searches from the cursor on; after a Before match the next search starts past the matched instruction.
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            var instrs = context.Instrs;
            for (int i = index + (skipNext ? 1 : 0); i + predicates.Length <= instrs.Count; i++)
            {
                int k = 0;
                while (k < predicates.Length && predicates[k](instrs[i + k]))
                    k++;
                if (k < predicates.Length)
                    continue;
                Index = moveType == MoveType.Before ? i : i + predicates.Length;
                skipNext = moveType == MoveType.Before;
                if (moveType == MoveType.AfterLabel)
                    labelTarget = Next;
                return true;
            }
            return false;
        }

        public ILCursor Emit(OpCode opcode) => Insert(opcode, null);

        // For local and argument opcodes the number is the local's or parameter's index (ldarg 0 is `this`).
        public ILCursor Emit(OpCode opcode, int value)
        {
            switch (opcode.OperandType)
            {
                case OperandType.InlineVar:
                case OperandType.ShortInlineVar:
                    return Insert(opcode, context.Body.Variables[value]);
                case OperandType.InlineArg:
                case OperandType.ShortInlineArg:
                    var method = context.Method;
                    return Insert(opcode, !method.HasThis ? method.Parameters[value] : value == 0 ? context.Body.ThisParameter : method.Parameters[value - 1]);
                case OperandType.ShortInlineI:
                    return Insert(opcode, opcode == OpCodes.Ldc_I4_S ? (object)(sbyte)value : (byte)value);
                default:
                    return Insert(opcode, value);
            }
        }

        // Emits a call to the delegate, taking its arguments from the stack and leaving its result there.
        public ILCursor EmitDelegate<T>(T del) where T : Delegate
        {
            int id = ILDelegates.Add(del, out MethodInfo invoker);
            Insert(OpCodes.Ldc_I4, id);
            MethodReference reference = context.Method.Module.ImportReference(invoker);
            context.Refs[reference] = invoker;
            return Insert(OpCodes.Call, reference);
        }

        private ILCursor Insert(OpCode opcode, object operand)
        {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand;
            if (labelTarget != null)
            {
                foreach (var other in context.Instrs)
                {
                    if (other.Operand == labelTarget)
                        other.Operand = instr;
                    else if (other.Operand is Instruction[] targets)
                        for (int i = 0; i < targets.Length; i++)
                            if (targets[i] == labelTarget)
                                targets[i] = instr;
                }
                labelTarget = null;
            }
            context.Instrs.Insert(index, instr);
            index++;
            return this;
        }
    }
}
