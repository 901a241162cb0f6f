// Stand-in for MonoMod's DynamicMethod generator (MonoMod.Utils' DMD): compiles an edited Cecil body into a DynamicMethod.
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SRE = System.Reflection.Emit;

namespace MonoMod.Cil
{
    internal class ILTranslator
    {
        private static readonly Dictionary<string, SRE.OpCode> opcodes = typeof(SRE.OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (SRE.OpCode)f.GetValue(null))
            .ToDictionary(o => o.Name);

        private readonly MethodInfo original;
        private readonly ILContext context;
        private readonly List<VariableDefinition> originalLocals;
        private readonly Type[] typeArgs;
        private readonly Type[] methodArgs;
        private readonly Dictionary<Instruction, SRE.Label> labels = new Dictionary<Instruction, SRE.Label>();
        private readonly Dictionary<VariableDefinition, SRE.LocalBuilder> locals = new Dictionary<VariableDefinition, SRE.LocalBuilder>();
        private SRE.ILGenerator il;

        internal ILTranslator(MethodInfo original, ILContext context, List<VariableDefinition> originalLocals)
        {
            this.original = original;
            this.context = context;
            this.originalLocals = originalLocals;
            typeArgs = original.DeclaringType.IsGenericType ? original.DeclaringType.GetGenericArguments() : null;
            methodArgs = original.IsGenericMethod ? original.GetGenericArguments() : null;
        }

        internal SRE.DynamicMethod Compile()
        {
            var parameters = original.GetParameters().Select(p => p.ParameterType).ToList();
            Type owner = original.DeclaringType;
            if (!original.IsStatic)
                parameters.Insert(0, owner.IsValueType ? owner.MakeByRefType() : owner);
            var dm = new SRE.DynamicMethod(original.Name, original.ReturnType, parameters.ToArray(), owner, true);
            il = dm.GetILGenerator();
            var body = context.Body;

            // Original locals keep their real types; locals added by an edit get theirs resolved.
            var realLocals = original.GetMethodBody().LocalVariables;
            foreach (var v in body.Variables)
            {
                int i = originalLocals.IndexOf(v);
                locals[v] = i >= 0
                    ? il.DeclareLocal(realLocals[i].LocalType, realLocals[i].IsPinned)
                    : il.DeclareLocal(ResolveType(v.VariableType is PinnedType p ? p.ElementType : v.VariableType), v.IsPinned);
            }

            var instrs = body.Instructions;
            foreach (var instr in instrs)
            {
                var targets = instr.Operand is Instruction t ? new[] { t } : instr.Operand as Instruction[] ?? Array.Empty<Instruction>();
                foreach (var target in targets)
                    if (!labels.ContainsKey(target))
                        labels[target] = il.DefineLabel();
            }

            // Handlers sharing one try region form one exception block; End is where the block's last handler ends.
            var position = new Dictionary<Instruction, int>();
            for (int i = 0; i < instrs.Count; i++)
                position[instrs[i]] = i;
            int Pos(Instruction instr) => instr == null ? instrs.Count : position[instr];
            var blocks = body.ExceptionHandlers
                .GroupBy(h => (h.TryStart, h.TryEnd))
                .Select(g => (Start: Pos(g.Key.TryStart), End: g.Max(h => Pos(h.HandlerEnd))))
                .ToList();

            for (int i = 0; i <= instrs.Count; i++)
            {
                foreach (var block in blocks.Where(b => b.End == i).OrderByDescending(b => b.Start))
                    il.EndExceptionBlock();
                if (i == instrs.Count)
                    break;
                var instr = instrs[i];
                foreach (var h in body.ExceptionHandlers)
                {
                    if (h.FilterStart == instr)
                        il.BeginExceptFilterBlock();
                    if (h.HandlerStart != instr)
                        continue;
                    switch (h.HandlerType)
                    {
                        case ExceptionHandlerType.Catch: il.BeginCatchBlock(ResolveType(h.CatchType)); break;
                        case ExceptionHandlerType.Filter: il.BeginCatchBlock(null); break;
                        case ExceptionHandlerType.Finally: il.BeginFinallyBlock(); break;
                        case ExceptionHandlerType.Fault: il.BeginFaultBlock(); break;
                    }
                }
                foreach (var block in blocks.Where(b => b.Start == i).OrderByDescending(b => b.End))
                    il.BeginExceptionBlock();
                if (labels.TryGetValue(instr, out var label))
                    il.MarkLabel(label);
                // ILGenerator emits the endfilter itself when the filter's handler begins.
                if (instr.OpCode.Code != Code.Endfilter)
                    Emit(instr);
            }
            return dm;
        }

        private void Emit(Instruction instr)
        {
            // Short forms become long ones, as inserted code may push branch targets out of short range.
            string name = instr.OpCode.Name;
            bool shortForm = name.EndsWith(".s") && opcodes.ContainsKey(name.Substring(0, name.Length - 2));
            var op = opcodes[shortForm ? name.Substring(0, name.Length - 2) : name];
            object x = instr.Operand;
            switch (instr.OpCode.OperandType)
            {
                case OperandType.InlineNone: il.Emit(op); break;
                case OperandType.InlineBrTarget:
                case OperandType.ShortInlineBrTarget: il.Emit(op, labels[(Instruction)x]); break;
                case OperandType.InlineSwitch: il.Emit(op, ((Instruction[])x).Select(t => labels[t]).ToArray()); break;
                case OperandType.InlineVar:
                case OperandType.ShortInlineVar: il.Emit(op, locals[(VariableDefinition)x]); break;
                case OperandType.InlineArg:
                case OperandType.ShortInlineArg: il.Emit(op, (short)((ParameterDefinition)x).Sequence); break;
                case OperandType.ShortInlineI:
                    if (shortForm)
                        il.Emit(op, Convert.ToInt32(x));
                    else
                        il.Emit(op, Convert.ToByte(x));
                    break;
                case OperandType.InlineI: il.Emit(op, Convert.ToInt32(x)); break;
                case OperandType.InlineI8: il.Emit(op, Convert.ToInt64(x)); break;
                case OperandType.ShortInlineR: il.Emit(op, Convert.ToSingle(x)); break;
                case OperandType.InlineR: il.Emit(op, Convert.ToDouble(x)); break;
                case OperandType.InlineString: il.Emit(op, (string)x); break;
                // In this stub a calli stops compilation with NotSupportedException. MonoMod's own
                // DynamicMethod generator emits calli call sites.
                case OperandType.InlineSig: throw new NotSupportedException($"IL hook on {original.Name}: calli is not supported");
                default:
                    switch (Resolve((MemberReference)x))
                    {
                        case FieldInfo f: il.Emit(op, f); break;
                        case ConstructorInfo c: il.Emit(op, c); break;
                        case MethodInfo m: il.Emit(op, m); break;
                        case Type t: il.Emit(op, t); break;
                    }
                    break;
            }
        }

        // Original references resolve by their metadata token; emitted ones through the cursor's map.
        private MemberInfo Resolve(MemberReference reference)
        {
            if (context.Refs.TryGetValue(reference, out var member))
                return member;
            if (reference is TypeReference type)
                return ResolveType(type);
            if (reference.MetadataToken.RID != 0)
                return original.Module.ResolveMember(reference.MetadataToken.ToInt32(), typeArgs, methodArgs);
            throw new NotSupportedException($"IL hook on {original.Name}: cannot resolve {reference}");
        }

        private Type ResolveType(TypeReference type)
        {
            switch (type)
            {
                case GenericParameter g: return (g.Type == GenericParameterType.Type ? typeArgs : methodArgs)[g.Position];
                case TypeReference t when t.MetadataToken.RID != 0:
                    return original.Module.ResolveType(t.MetadataToken.ToInt32(), typeArgs, methodArgs);
                case ByReferenceType r: return ResolveType(r.ElementType).MakeByRefType();
                case ArrayType a: return a.IsVector ? ResolveType(a.ElementType).MakeArrayType() : ResolveType(a.ElementType).MakeArrayType(a.Rank);
                case GenericInstanceType gi: return ResolveType(gi.ElementType).MakeGenericType(gi.GenericArguments.Select(ResolveType).ToArray());
                default:
                    string scope = type.Scope is ModuleDefinition m ? m.Assembly.Name.Name : type.Scope.Name;
                    return Type.GetType(type.FullName.Replace('/', '+') + ", " + scope, true);
            }
        }
    }
}
