/*
 * Checks that Lserv reads the host name, reports "???" for the missing disk serial, and derives a
 * stable eight-hex-digit lock code.
 */
using System.Net;
using Xunit;

namespace Wechoid2020.Tests
{
    public class LservTests
    {
        [Fact]
        public void reads_the_machine_identification()
        {
            Lserv.initialize();
            var hostname_selector = Lserv.to_vls(Lserv.Lock_Criteria_Type.Field_Hostname);
            Assert.Equal(Dns.GetHostName(), Lserv.to_string_machine_value(Lserv.Lock_Criteria_Type.Field_Hostname));
            // These machines have no disk serial.
            Assert.Equal("???", Lserv.to_string_machine_value(Lserv.Lock_Criteria_Type.Field_Hard_Disk_Serial));

            uint selector, again_selector;
            string code, again_code;
            // Asking for host name and disk serial yields a selector with only the host name bit,
            // since the serial has no value; a second call must match, and a zero selector gives
            // "???".
            var hostname_and_serial = hostname_selector | Lserv.to_vls(Lserv.Lock_Criteria_Type.Field_Hard_Disk_Serial);
            Lserv.machine_id_to_lock_code(hostname_and_serial, out selector, out code);
            Lserv.machine_id_to_lock_code(hostname_and_serial, out again_selector, out again_code);
            Assert.Matches("^[0-9A-F]{8}$", code);
            Assert.Equal(hostname_selector, selector);
            Assert.Equal(code, again_code);
            Assert.Equal(selector, again_selector);

            Lserv.machine_id_to_lock_code(0, out selector, out code);
            Assert.Equal("???", code);
        }
    }
}
