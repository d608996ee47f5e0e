/*
 * Builds, once on first use of the class, a 32768-entry table by passing each exponent below 65536
 * that passes IsValidConstant to GaloisMath.G16.InverseLog, and Get reads it by index.
 */
namespace NntpApp.par
{
    public class Par2SliceConstants
    {
        private static int[] Constants;
        
        private Par2SliceConstants()
        {
        }

        static Par2SliceConstants()
        {
            SetupConstantTable();
        }

        public static int Get(int n)
        {
            return Constants[n];
        }

        private static void SetupConstantTable()
        {
            Constants = new int[32768];
            int index = 0;
            GaloisMath gm = GaloisMath.G16;
            for (int i = 0; i < 65536; i++)
            {
                if (Par2SliceConstants.IsValidConstant(i))
                {
                    Constants[index++] = gm.InverseLog(i);
                }
            }
        }

        private static bool IsValidConstant(int n)
        {
            // 3, 5, 17 and 257 are the prime factors of 65535, so exactly 32768 values below 65536
            // pass, which fills the table exactly.
            return n % 3 != 0 && n % 5 != 0 && n % 17 != 0 && n % 257 != 0;
        }
    }
}
