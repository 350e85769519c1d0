using System;
using System.Runtime.InteropServices;

namespace Zalrerel
{
    /// <summary>
    ///  ResoDots GUI custom algo for EQ.
    /// </summary>
    public static class CmResoDots
    {
        /// <summary>
        /// EQ parameters arrary length.
        /// </summary>
        public const int CmEqBandParamLength = 10;
        /// <summary>
        /// EQ curve vector length.
        /// </summary>
        public const int CmEqCurveLength = 500;
        /// <summary>
        /// Path of the CmresoDots DLL.
        /// </summary>
        public const string DllPath = "DLLs/cmresodots.dll";

        /// <summary>
        /// EQ parameters struct.
        /// </summary>
        public struct CmEqBandParam
        {
            /// <summary>
            /// Frequency.
            /// </summary>
            public int Frequency;

            /// <summary>
            /// Gain.
            /// </summary>
            public int Gain; 

            /// <summary>
            /// Quality factor.
            /// </summary>
            public int QualityFactor;

            /// <summary>
            /// Filter type.
            /// </summary>
            public int FilterType;
        }
        /// <summary>
        /// EQ curve struct.
        /// </summary>
        public struct CmEqCurve
        {
            /// <summary>
            /// Frequency. 
            /// </summary>
            public float Frequency; 

            /// <summary>
            /// Decibel. 
            /// </summary>
            public float Decibel; 
        }

        /// <summary>
        /// The calling convention has to match how the native function is exported.
        /// </summary>
        [DllImport(DllPath, EntryPoint = "CmCalculateEQCurve", CallingConvention = CallingConvention.StdCall)]
        static extern void CmCalculateEQCurve(int samplingRate, IntPtr inArrDat, IntPtr outArrDat);

        /// <summary>
        /// Calaculate EQ curve.
        /// </summary>
        /// <param name="samplingRate">Sampling rate.</param>
        /// <param name="eqBandParams">EQ parameters. Input.</param>
        /// <param name="eqCurves">EQ curve. Output.</param>
        public static void CalculateEQCurve(int samplingRate, CmEqBandParam[] eqBandParams, ref CmEqCurve[] eqCurves)
        {
            // On a wrong-sized input or output array nothing is computed and eqCurves keeps its
            // old contents.
            if (eqBandParams.Length != CmEqBandParamLength || eqCurves.Length != CmEqCurveLength)
            {
                return;
            }
            IntPtr inPtr = ToIntPtr(eqBandParams);
            // The curve array is copied out too, so the output buffer holds exactly 500 entries
            // for the native code to write into.
            IntPtr outPtr = ToIntPtr(eqCurves);
            CmCalculateEQCurve(samplingRate, inPtr, outPtr);
            // The native call fills the unmanaged output buffer, so the caller's array is replaced
            // by a new one read back from it; this is why eqCurves is passed by ref.
            eqCurves = ToManagedArray<CmEqCurve>(eqCurves.Length, outPtr);
            // Freeing comes only after the read-back, because ToManagedArray reads from outPtr.
            Marshal.FreeHGlobal(outPtr);
            Marshal.FreeHGlobal(inPtr);
        }

        //////////////////////////////////////////////////////////////private util functions///////////////////////////////////////////
        static IntPtr ToIntPtr<T>(T[] arrDat)
        {
            // Need to convert the array to unmanaged code
            int elemSize = Marshal.SizeOf(typeof(T));
            // Buffer size is count times marshalled size; ten four-int bands take 10 × 16 = 160
            // bytes, and 500 two-float points take 500 × 8 = 4000 bytes.
            IntPtr unmanagedArrDat = Marshal.AllocHGlobal(arrDat.Length * elemSize);
            // Offsets are added as a 64-bit address so the arithmetic holds in both 32-bit and
            // 64-bit processes.
            long ptArrDat = unmanagedArrDat.ToInt64();
            for (int i = 0; i < arrDat.Length; i++)
            {
                Marshal.StructureToPtr(arrDat[i], new IntPtr(ptArrDat + (i * elemSize)), true);
            }
            return unmanagedArrDat;
        }

        static T[] ToManagedArray<T>(int arrLen, IntPtr arrDat)
        {
            // Declare the array we need to return
            T[] managedArrDat = new T[arrLen];
            int elemSize = Marshal.SizeOf(typeof(T));

            long curArrDatPtr = arrDat.ToInt64();
            for (int i = 0; i < arrLen; ++i)
            {
                // Element i starts i × size bytes past the base, for example byte 80 for curve
                // point 10.
                managedArrDat[i] = Marshal.PtrToStructure<T>(new IntPtr(curArrDatPtr + i * elemSize));
            }
            return managedArrDat;
        }
    }
}
