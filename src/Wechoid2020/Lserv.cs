/*
 * Wraps native machine-identification routines in static helpers. to_vls maps each
 * Lock_Criteria_Type onto a single-bit selector flag. The lookup helpers pass a 100-byte unmanaged
 * buffer to the native call, copy its ANSI text out and free the buffer. They substitute "???"
 * whenever the returned status is not zero.
 */
using System;
using System.Runtime.InteropServices;

namespace Wechoid2020
{
    public static class Lserv
    {
        /// <summary>
        /// Status the native routines return on success; every status check here compares against
        /// it.
        /// </summary>
        private const int c_rmsw_success = 0;
        private const int c_rmsw_fail = -1;
        private const int c_buffer_size = 100;

        /// <summary>
        /// Each selector is a distinct bit, so an OR of several stays decodable, e.g. hostname 0x8
        /// | ethernet 0x10 = 0x18.
        /// </summary>
        private const int vls_lock_id_prom = 0x1;
        private const int vls_lock_ip_addr = 0x2;
        private const int vls_lock_disk_id = 0x4;
        private const int vls_lock_hostname = 0x8;
        private const int vls_lock_ethernet = 0x10;
        private const int vls_lock_nw_ipx = 0x20;
        private const int vls_lock_nw_serial = 0x40;
        private const int vls_lock_portable_serv = 0x80;
        private const int vls_lock_custom = 0x100;
        private const int vls_lock_cpu = 0x200;
        private const int vls_lock_customex = 0x400;
        private const int vls_lock_hd_serial = 0x800;
        private const int vls_lock_cpu_info = 0x1000;
        private const int vls_lock_uuid = 0x2000;

        public enum Lock_Criteria_Type
        {
            Field_Disk_Id = 0,
            Field_Hostname = 1,
            Field_Eternet_Adress = 2,
            Field_Hard_Disk_Serial = 3,
            Field_Cpu_Info = 4,
            Field_Uuid = 5,
        }

        /// <summary>
        /// Values outside the six enum members, which casts can produce, fall to default and throw
        /// a plain Exception.
        /// </summary>
        public static uint to_vls(Lock_Criteria_Type criteria)
        {
            switch (criteria)
            {
                case Lock_Criteria_Type.Field_Disk_Id: return vls_lock_disk_id;
                case Lock_Criteria_Type.Field_Hostname:
                    return vls_lock_hostname;
                case Lock_Criteria_Type.Field_Eternet_Adress:
                    return vls_lock_ethernet;
                case Lock_Criteria_Type.Field_Hard_Disk_Serial:
                    return vls_lock_hd_serial;
                case Lock_Criteria_Type.Field_Cpu_Info: return vls_lock_cpu_info;
                case Lock_Criteria_Type.Field_Uuid: return vls_lock_uuid;
                default: throw new Exception();
            }
        }

        /// <summary>
        /// Uppercase hex with a 0x prefix and no padding, e.g. 24 becomes 0x18 and 8192 becomes
        /// 0x2000.
        /// </summary>
        public static string ulong_to_string(uint p_long)
        {
            return "0x" + p_long.ToString("X");
        }

        public static void initialize()
        {
            MyNativeMethods.initialize_machine_id();
        }

        public static bool is_virtual_machine()
        {
            int result;

            // True only when the call succeeds and reports exactly 1; any failure status reads as
            // not virtual.
            return MyNativeMethods.is_virtual_machine(out result) ==
                   c_rmsw_success && result == 1;
        }

        public static void machine_id_to_lock_code(uint lock_selector_in, out uint lock_selector_out,
            out string lock_id)
        {
            // The text is copied out before the buffer is freed. On a non-success status that text
            // is discarded and lock_id becomes "???", while lock_selector_out keeps whatever the
            // native call wrote.
            var ptr = Marshal.AllocHGlobal(c_buffer_size);
            var status = MyNativeMethods.get_machine_lock_code(
                lock_selector_in,
                out lock_selector_out,
                ptr,
                c_buffer_size
            );
            var result = Marshal.PtrToStringAnsi(ptr);
            Marshal.FreeHGlobal(ptr);

            lock_id = status == c_rmsw_success ? result : "???";
        }

        public static string to_string_machine_value(Lock_Criteria_Type criteria)
        {
            // Requests one criterion per call through its to_vls bit, with the same allocate, read
            // and free sequence as machine_id_to_lock_code.
            var ptr = Marshal.AllocHGlobal(c_buffer_size);
            var status = MyNativeMethods.get_machine_id_value(
                to_vls(criteria),
                ptr,
                c_buffer_size
            );
            var result = Marshal.PtrToStringAnsi(ptr);
            Marshal.FreeHGlobal(ptr);

            return status != c_rmsw_success ? "???" : result;
        }
    }
}
