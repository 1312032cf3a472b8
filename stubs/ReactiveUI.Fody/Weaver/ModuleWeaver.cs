// Stand-in for the ReactiveUI.Fody weaver, which is not served: a Fody weaver that rewrites the
// setter of each [Reactive] auto-property into ReactiveUI's RaiseAndSetIfChanged, so that setting
// it notifies WhenAnyValue and bindings.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    public override bool ShouldCleanReference => false;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var raiseAndSetIfChanged = ModuleDefinition.ImportReference(
            FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods
                .Single(m => m.Name == "RaiseAndSetIfChanged"));

        foreach (var type in ModuleDefinition.GetTypes())
        foreach (var property in type.Properties.Where(p => p.CustomAttributes
                     .Any(a => a.AttributeType.FullName == "ReactiveUI.Fody.Helpers.ReactiveAttribute")))
        {
            var backingField = type.Fields.Single(f => f.Name == $"<{property.Name}>k__BackingField");
            var raise = new GenericInstanceMethod(raiseAndSetIfChanged);
            raise.GenericArguments.Add(type);
            raise.GenericArguments.Add(property.PropertyType);

            // set => this.RaiseAndSetIfChanged(ref backingField, value, "Name");
            var body = property.SetMethod.Body;
            body.Instructions.Clear();
            var il = body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldflda, backingField);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldstr, property.Name);
            il.Emit(OpCodes.Call, raise);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
        }
    }
}
