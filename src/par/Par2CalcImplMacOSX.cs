/*
 * Passes the three Par2Calc operations unchanged to the native par2calc.dylib library through
 * P/Invoke. The constructor calls Par2Init before any other entry point is used, so creating an
 * instance fails if the library or that export cannot be loaded. These methods return nothing, so
 * results reach the caller only through the arrays passed in.
 */
namespace NntpApp.par
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Optimized par2 calcualtions implementation for Mac OS X, using a native library.
    /// </summary>
    public class Par2CalcImplMacOSX : Par2Calc
    {
        [DllImport("par2calc.dylib", EntryPoint = "Par2Init")]
        private static extern void Par2Init();

        [DllImport("par2calc.dylib", EntryPoint = "Par2Version")]
        private static extern int Par2Version();

        [DllImport("par2calc.dylib", EntryPoint = "Par2Process")]
        private static extern void Par2Process(byte[] source, byte[] dest, int factor, int length);

        [DllImport("par2calc.dylib", EntryPoint = "Par2SubtractMultipleFromRow")]
        private static extern void Par2SubtractMultipleFromRow (ushort[] srcRow, ushort[] dstRow, int width, int value );

        [DllImport("par2calc.dylib", EntryPoint = "Par2DivideRowBy")]
        private static extern void Par2DivideRowBy (ushort[] row, int width, int value );

        public Par2CalcImplMacOSX()
        {
            Par2Init();
        }
                   
        public override string Name
        {
            get { return "MacOSX"; }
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
