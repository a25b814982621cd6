namespace Pritavo_Phone_Core
{
    public static class CusmSharpAdjust
    {
        /// <summary>锐化: the same unsharp mask as CDSP.UsmSharp (its callers pass radius and amount alike).</summary>
        public static void UsmSharp(int[] px, int w, int h, float radius, float amount)
        {
            CDSP.UsmSharp(px, w, h, radius, amount);
        }

        /// <summary>Frees what the routine holds between calls; this one holds nothing.</summary>
        public static void Destroy() { }
    }
}
