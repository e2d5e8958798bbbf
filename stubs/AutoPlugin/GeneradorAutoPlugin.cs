// Stand-in del generador de codigo BepInEx.AutoPlugin: a la clase parcial marcada con
// [BepInAutoPlugin(id, name, version)] le agrega las constantes Id, Name y Version, y el
// atributo [BepInPlugin] con ellas.
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public class GeneradorAutoPlugin : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext contexto)
    {
        var clases = contexto.SyntaxProvider.ForAttributeWithMetadataName(
            "BepInEx.BepInAutoPluginAttribute", (nodo, _) => nodo is ClassDeclarationSyntax, (c, _) => c);

        contexto.RegisterSourceOutput(clases, (salida, c) =>
        {
            var clase = (INamedTypeSymbol)c.TargetSymbol;
            // All three arguments are required here, while the real generator defaults omitted
            // ones.
            var valores = c.Attributes[0].ConstructorArguments;
            string Literal(int i) => SymbolDisplay.FormatLiteral((string)valores[i].Value, true);
            string espacio = clase.ContainingNamespace.IsGlobalNamespace ? "" : $"namespace {clase.ContainingNamespace.ToDisplayString()};";

            salida.AddSource(clase.Name + ".AutoPlugin.g.cs", $@"{espacio}
[BepInEx.BepInPlugin(Id, Name, Version)]
partial class {clase.Name}
{{
    public const string Id = {Literal(0)};
    public const string Name = {Literal(1)};
    public const string Version = {Literal(2)};
}}
");
        });
    }
}
