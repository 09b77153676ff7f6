using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.Text;

namespace QUAREFEN.Common.Tool;

/// <summary>
/// C#编译工具类
/// </summary>
public static class AuthCsharp
{
    /// <summary>
    /// 编译字符串类型是C#
    /// </summary>
    public static MemoryStream BuildAssembly(this string code)
    {
        //添加引用  以及我们要进行编译的程序集  后续用来加载程序集 调用方法 传入相应的参数
        List<MetadataReference> references = new() {
            MetadataReference.CreateFromFile (typeof(object).Assembly.Location),
            MetadataReference.CreateFromFile (typeof(List<>).Assembly.Location),
            MetadataReference.CreateFromFile (typeof(ASCIIEncoding).Assembly.Location),
            MetadataReference.CreateFromFile (typeof(PipelineLink).Assembly.Location)
        };

        // The assembly name is a fresh GUID on every call, so compiling the same source twice
        // gives two distinct assemblies.
        var compilation = CSharpCompilation.Create(Guid.NewGuid().ToString() + ".dll")
        .WithOptions(
        new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary) //输出类型 算是 运行库 Library
        ).AddReferences(references)
        ;
        // The compiled library is emitted into this in-memory stream and nothing is written to
        // disk; a failed compile throws with the compiler's diagnostics.
        MemoryStream stream = new MemoryStream();
        //添加要编译的代码类               编译到内存流中
        var result = compilation.AddSyntaxTrees(CSharpSyntaxTree.ParseText(code)).Emit(stream);
        if (!result.Success) throw new Exception("编译失败！" + string.Join(Environment.NewLine, result.Diagnostics));
        return stream;
    }
}
