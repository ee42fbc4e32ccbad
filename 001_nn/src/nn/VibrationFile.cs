/*
 * Exposes native plugin entry points for parsing a vibration file and reading values from it, plus
 * the error range its results fall in.
 */
using System;
using System.Runtime.InteropServices;
using HRESULT = System.Int32;

namespace nn
{
    namespace hid
    {
        public static class VibrationFile
        {
            /// <summary>
            /// Fills the caller's info and parser context from the file bytes. That same context is
            /// then passed by reference to RetrieveValue for each position.
            /// </summary>
            [DllImport("NintendoSDKPlugin", EntryPoint = "nn_hid_ParseVibrationFile", CallingConvention = CallingConvention.Cdecl)]
            public static extern Result Parse(ref VibrationFileInfo pOutInfo, ref VibrationFileParserContext pOutContext, Byte[] address, Int32 fileSize);

            [DllImport("NintendoSDKPlugin", EntryPoint = "nn_hid_RetrieveVibrationValue", CallingConvention = CallingConvention.Cdecl)]
            public static extern void RetrieveValue(ref VibrationValue pOutValue, Int32 position, ref VibrationFileParserContext pContext);

            /// <summary>
            /// Matches results from module 202 with descriptions 140 through 149, checked through
            /// ErrorRange.Includes.
            /// </summary>
            public static readonly ErrorRange ResultInvalid = new ErrorRange(202, 140, 150);
        }
    } // namespace hid
} // namespace nn
