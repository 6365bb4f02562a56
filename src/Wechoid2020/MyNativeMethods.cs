using System;
using System.Runtime.InteropServices;

namespace Wechoid2020
{
    // The vendor's native licensing library: rmsw.dll on Windows, librmsw.so under Mono.
    // Each function returns 0 on success and -1 on failure.
    internal static class MyNativeMethods
    {
        [DllImport("rmsw")]
        public static extern int initialize_machine_id();

        [DllImport("rmsw")]
        public static extern int is_virtual_machine(out int result);

        /// <summary>
        /// buffer must point to at least size bytes owned by the caller.
        /// </summary>
        [DllImport("rmsw")]
        public static extern int get_machine_lock_code(uint lock_selector_in, out uint lock_selector_out,
            IntPtr buffer, int size);

        [DllImport("rmsw")]
        public static extern int get_machine_id_value(uint lock_selector, IntPtr buffer, int size);
    }
}
