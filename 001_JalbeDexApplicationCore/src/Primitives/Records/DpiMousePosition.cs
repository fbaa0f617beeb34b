/*
 * Carries a mouse position as raw X/Y and DPI X/Y floats in a mutable record struct that is
 * compared by value.
 */
#nullable disable

namespace JalbeDex.ApplicationCore.Primitives.Records
{
    public record struct DpiMousePosition(float RawX, float RawY, float DpiX, float DpiY)
    {
        public float RawX { readonly get; set; } = RawX;
        public float RawY { readonly get; set; } = RawY;
        public float DpiX { readonly get; set; } = DpiX;
        public float DpiY { readonly get; set; } = DpiY;
    }
}
