/*
 * Exposes a native license library to callers that pass a dynamic object with path, key or xml
 * members. Each public method creates a native instance from input.path, makes one native call,
 * disposes the instance and returns the result boxed as object. No instance is kept between calls.
 * Strings come back as a null-terminated UTF-8 pointer, which PtrToStringUtf8 decodes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace LibLicenseManager
{
    public class Startup
    {
        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateInstance(string path);

        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DisposeInstance(IntPtr instance);

        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VerifyLicenseKey(IntPtr instance, string key, out int count);

        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int VerifyLicenseXML(IntPtr instance, string xml);

        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool AddLicense(IntPtr instance, string xml);

        [DllImport("liblicense.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetLicenseXML(IntPtr instance);

        /// <summary>
        /// Finds the length by scanning bytes up to the first zero, then copies that many bytes and
        /// decodes them as UTF-8. For example, bytes 61 62 00 give a length of 2 and the result
        /// "ab". A null pointer or a leading zero byte gives an empty string.
        /// </summary>
        private static string PtrToStringUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero) return string.Empty;

            int len = 0;
            while (Marshal.ReadByte(ptr, len) != 0)
                len++;

            if (len == 0) return string.Empty;

            byte[] buffer = new byte[len];
            Marshal.Copy(ptr, buffer, 0, len);
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// The result is the count that the native call writes to its out parameter, boxed as an
        /// int.
        /// </summary>
        public async Task<object> VerifyLicenseKey(dynamic input)
        {
            IntPtr inst = CreateInstance(input.path);
            int count = 0;
            VerifyLicenseKey(inst, input.key, out count);
            DisposeInstance(inst);
            return count;
        }

        public async Task<object> VerifyLicenseXML(dynamic input)
        {
            IntPtr inst = CreateInstance(input.path);
            var res = VerifyLicenseXML(inst, input.xml);
            Console.WriteLine("VerifyLicenseXML result: {0}", res);
            DisposeInstance(inst);
            // Yields true only when the native result is exactly 0.
            return res == 0;
        }

        public async Task<object> AddLicense(dynamic input)
        {
            IntPtr inst = CreateInstance(input.path);
            var res = AddLicense(inst, input.xml);
            DisposeInstance(inst);
            return res;
        }

        public async Task<object> GetLicenseXML(dynamic input)
        {
            IntPtr inst = CreateInstance(input.path);
            var ptr = GetLicenseXML(inst);

            // Convert char* -> managed string
            string xml = PtrToStringUtf8(ptr);

            // The text is already copied into a managed string, so the native pointer is not
            // needed after disposal.
            DisposeInstance(inst);
            return xml;
        }
    }
}
