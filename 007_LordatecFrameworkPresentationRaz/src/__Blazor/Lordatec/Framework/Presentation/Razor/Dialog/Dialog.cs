namespace __Blazor.Lordatec.Framework.Presentation.Razor.Dialog
{
    #pragma warning disable 219
    internal static class TypeInference
    {
        public static void CreateCascadingValue_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, T __arg1, int __seq2, global::Microsoft.AspNetCore.Components.RenderFragment __arg2)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<T>>(seq);
            __builder.AddComponentParameter(__seq0, "IsFixed", __arg0);
            __builder.AddComponentParameter(__seq1, "Value", (T)__arg1);
            __builder.AddAttribute(__seq2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => __arg2(__builder2)));
            __builder.CloseComponent();
        }
    }
    #pragma warning restore 219
}
