namespace NntpApp.par
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native par2 calculations for Windows (par2calc.dll). The constructor calls the library, so it throws
    /// where the library is missing and PlatformSpecific falls back to the .NET implementation.
    /// </summary>
    public class Par2CalcImplWindows : Par2Calc
    {
        [DllImport("par2calc.dll")]
        private static extern void Par2Init();

        [DllImport("par2calc.dll")]
        private static extern void Par2Process(byte[] source, byte[] dest, int factor, int length);

        [DllImport("par2calc.dll")]
        private static extern void Par2SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value);

        [DllImport("par2calc.dll")]
        private static extern void Par2DivideRowBy(ushort[] row, int width, int value);

        public Par2CalcImplWindows()
        {
            Par2Init();
        }

        public override string Name
        {
            get { return "Windows"; }
        }

        public override void Process(byte[] source, byte[] dest, int factor, int length)
        {
            Par2Process(source, dest, factor, length);
        }

        public override void SubtractMultipleFromRow(ushort[] srcRow, ushort[] dstRow, int width, int value)
        {
            Par2SubtractMultipleFromRow(srcRow, dstRow, width, value);
        }

        public override void DivideRowBy(ushort[] row, int width, int value)
        {
            Par2DivideRowBy(row, width, value);
        }
    }
}
